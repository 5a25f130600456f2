// Unity engine stand-in: SceneManagement. Scenes are built by code the host registers for each scene name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }

        public int buildIndex { get; internal set; }

        /// <summary>
        /// Always true in this stub, whatever the scene's state.
        /// </summary>
        public bool isLoaded => true;

        public bool IsValid() => name != null;
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        private static Scene s_Active = new Scene { name = "" };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Host: the code that builds the scene of this name.</summary>
        public static void RegisterScene(string name, Action build) => s_Builders[name] = build;

        public static Scene GetActiveScene() => s_Active;

        /// <summary>
        /// Unlike Unity, which finishes the load in the next frame, this builds the scene at once,
        /// and an unregistered name throws KeyNotFoundException instead of logging an error.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Activate(sceneName, mode);

        /// <summary>Loading "finishes" at progress 0.9; the scene is built once allowSceneActivation is true.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (!s_Builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            // Progress jumps straight to 0.9 instead of rising; with allowSceneActivation left
            // true, the scene is built in the loader's first Update.
            var op = new AsyncOperation { progress = 0.9f };
            new GameObject("~SceneLoader").AddComponent<SceneLoader>().Begin(op, sceneName, mode);
            return op;
        }

        internal static void Activate(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) Engine.UnloadScene();
            s_Active = new Scene { name = sceneName };
            s_Builders[sceneName]();
            sceneLoaded?.Invoke(s_Active, mode);
        }

        private sealed class SceneLoader : MonoBehaviour
        {
            private AsyncOperation m_Op;
            private string m_Scene;
            private LoadSceneMode m_Mode;

            public void Begin(AsyncOperation op, string scene, LoadSceneMode mode)
            {
                m_Op = op;
                m_Scene = scene;
                m_Mode = mode;
                DontDestroyOnLoad(gameObject);
            }

            private void Update()
            {
                if (!m_Op.allowSceneActivation) return;
                Destroy(gameObject);
                Activate(m_Scene, m_Mode);
                m_Op.Complete();
            }
        }
    }
}
