// TriLib replacement: array and file name helpers, and the Dispatcher that runs actions on the frame loop.
using System;
using System.IO;
using UnityEngine;

namespace TriLibCore.Utils
{
    public static class ArrayUtils
    {
        public static bool ContainsType<T>(object[] array) => array != null && Array.Exists(array, x => x is T);

        public static void Add<T>(ref T[] array, T item)
        {
            Array.Resize(ref array, (array?.Length ?? 0) + 1);
            array[array.Length - 1] = item;
        }
    }

    public static class FileUtils
    {
        /// <summary>The extension in lower case, e.g. "obj" (".obj" with includeDot); empty when there is none.</summary>
        public static string GetFileExtension(string path, bool includeDot = true)
        {
            var ext = Path.GetExtension(path ?? "").ToLowerInvariant();
            return includeDot || ext.Length == 0 ? ext : ext.Substring(1);
        }
    }

    public static class Dispatcher
    {
        /// <summary>Runs the action on the frame loop: in this frame's pump when posted before it, else on the next frame.</summary>
        public static void InvokeAsync(Action action) => Engine.SyncContext.Post(_ => action(), null);
    }
}
