// The start: does the host's part and nothing more. It opens the splash scene, whose load of "main" builds the
// main scene (MainScene), then runs the frame loop, reading its input lines from standard input.
using System;
using DordaTra.LCC.App;
using DordaTra.LCC.Splash;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DordaTra.Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Start();
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (!Host.Execute(line, Console.Out)) break;
            }
            return 0;
        }

        /// <summary>Opens the splash scene and runs its first frame.</summary>
        public static void Start()
        {
            SceneManager.RegisterScene("main", MainScene.Build);
            Engine.RunInitializeOnLoadMethods(typeof(AppEntry).Assembly);
            new GameObject("Splash").AddComponent<SplashInit>();
            Engine.RunFrames(1);
        }
    }
}
