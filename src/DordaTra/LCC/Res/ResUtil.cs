using System;
using System.IO;
using System.Threading.Tasks;
using TriLibCore.SFB;
using UnityEngine;

namespace DordaTra.LCC.Res
{
    /// <summary>
    /// File helpers: the OS file dialogs (an empty string when cancelled), the sandbox folder,
    /// '/' path splitting, file sizes and folder copies.
    /// </summary>
    public static class ResUtil
    {
        /// <summary>
        /// Asks for one file to open, filtered by extensions such as "lcc" (no dot).
        /// </summary>
        public static async Task<string> BrowserSelectFile(string title, string[] extensions)
        {
            var items = StandaloneFileBrowser.OpenFilePanel(title, string.Empty, Filters(extensions), false);
            // The answer comes back after the dialog, as an OS dialog's does.
            await Task.Yield();
            return items != null && items.Count > 0 ? items[0].Name : string.Empty;
        }

        /// <summary>
        /// Asks for a path to save to, suggesting the name; the first extension is the file type.
        /// </summary>
        public static async Task<string> BrowserSaveAsFile(string name, string title, params string[] extensions)
        {
            var item = StandaloneFileBrowser.SaveFilePanel(title, string.Empty, name, Filters(extensions));
            await Task.Yield();
            return item?.Name ?? string.Empty;
        }

        /// <summary>
        /// Asks for a folder.
        /// </summary>
        public static async Task<string> BrowserSelectDirectory()
        {
            var items = StandaloneFileBrowser.OpenFolderPanel("Select Folder", string.Empty, false);
            await Task.Yield();
            return items != null && items.Count > 0 ? items[0].Name : string.Empty;
        }

        private static ExtensionFilter[] Filters(string[] extensions)
        {
            return extensions == null || extensions.Length == 0
                ? new[] { new ExtensionFilter("All Files", "*") }
                : new[] { new ExtensionFilter("Files", extensions), new ExtensionFilter("All Files", "*") };
        }

        /// <summary>
        /// The folder under the application's persistent data path, e.g. "videos".
        /// </summary>
        public static string GetSandBoxPath(string subPath)
        {
            return Application.persistentDataPath.Replace("\\", "/").TrimEnd('/') + "/" + subPath;
        }

        /// <summary>
        /// The part before the last '/', e.g. "D:/a/room.ply" gives "D:/a"; empty without a '/'.
        /// </summary>
        public static string GetDirectoryByPath(this string path)
        {
            int index = path.LastIndexOf('/');
            return index < 0 ? string.Empty : path.Substring(0, index);
        }

        /// <summary>
        /// The part after the last '/', e.g. "D:/a/room.ply" gives "room.ply".
        /// </summary>
        public static string GetFileNameByPath(this string path)
        {
            return path.Substring(path.LastIndexOf('/') + 1);
        }

        /// <summary>
        /// The size in bytes; 0 for a missing file.
        /// </summary>
        public static long GetFileSize(string path)
        {
            return File.Exists(path) ? new FileInfo(path).Length : 0;
        }

        public static bool ExceedMaxSize(string path, float maxSize)
        {
            return GetFileSize(path) > (double)maxSize;
        }

        /// <summary>
        /// Copies the matching files under src to the same relative paths under dest, overwriting,
        /// and reports the fraction copied (0..1) after each file. False when src is missing or a
        /// copy fails.
        /// </summary>
        public static async Task<bool> CopyFilesAsync(string src, string dest, string pattern, SearchOption searchOption, Action<float> progress)
        {
            try
            {
                if (!Directory.Exists(src))
                {
                    Debugger.LogError($"copy files: {src} not exist!");
                    return false;
                }
                var files = Directory.GetFiles(src, pattern, searchOption);
                Directory.CreateDirectory(dest);
                for (int i = 0; i < files.Length; i++)
                {
                    var target = Path.Combine(dest, Path.GetRelativePath(src, files[i]));
                    var file = files[i];
                    await Task.Run(() =>
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(file, target, true);
                    });
                    progress?.Invoke((i + 1f) / files.Length);
                }
                if (files.Length == 0)
                {
                    progress?.Invoke(1f);
                }
                return true;
            }
            catch (Exception e)
            {
                Debugger.LogError($"copy files from {src} to {dest} fail!");
                Debugger.LogException(e);
                return false;
            }
        }
    }
}
