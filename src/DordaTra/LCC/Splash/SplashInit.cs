/*
 * Shows the splash screen for a fixed time while the next scene loads in the background. Start
 * begins the asynchronous load with activation held back. GotoMainAsync then waits
 * splashMilliseconds and allows the switch once loading reaches 0.9.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;

namespace DordaTra.LCC.Splash {
    public class SplashInit : MonoBehaviour {
        [SerializeField] VideoPlayer player;
        [SerializeField] int splashMilliseconds;
        [SerializeField] string nextSceneName = "main";

        // Start is called before the first frame update
        void Start() {
            var operation = LoadMain();
            // With activation disabled, Unity holds progress at 0.9 and isDone stays false, so the
            // next scene cannot replace the splash before the delay ends.
            operation.allowSceneActivation = false;

            GotoMainAsync(operation);
        }

        private AsyncOperation LoadMain() {
            return SceneManager.LoadSceneAsync(nextSceneName);
        }

        /// <summary>
        /// Await continuations resume on Unity's main-thread context, so the loop can touch the
        /// operation safely after each await.
        /// </summary>
        private async void GotoMainAsync(AsyncOperation operation) {
            await Task.Delay(splashMilliseconds);

            while (!operation.isDone) {
                Debugger.Log(string.Format("operation.progress {0}", operation.progress));
                if (operation.progress >= 0.9f) {
                    operation.allowSceneActivation = true;
                }
                // Yielding lets the loop poll each pass without blocking the main thread.
                await Task.Yield();
            }
        }
    }
}
