// TriLib SFB replacement: the OS file dialogs answer from the host's input (queued answers; none or empty = cancel).
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TriLibCore.SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    /// <summary>A picked file or folder: its path (Name) and, when the picker gives one, its open stream.</summary>
    public class ItemWithStream
    {
        public string Name { get; set; }

        public Stream Stream { get; set; }

        public bool HasData => !string.IsNullOrEmpty(Name) || Stream != null;

        /// <summary>The item's stream, else the file named by Name opened for reading, else null.</summary>
        public Stream OpenStream() => Stream ?? (File.Exists(Name) ? File.OpenRead(Name) : null);
    }

    public static class StandaloneFileBrowser
    {
        private static readonly ConcurrentQueue<string> s_Answers = new ConcurrentQueue<string>();

        /// <summary>The player's `answer` line: the next dialog's answer (a path; empty = cancel).</summary>
        public static void EnqueueAnswer(string pathOrEmpty) => s_Answers.Enqueue(pathOrEmpty ?? string.Empty);

        private static string Answer(string dialog, string title)
        {
            if (!s_Answers.TryDequeue(out var answer)) answer = string.Empty;
            Debug.Log($"[SFB] {dialog} \"{title}\": {(answer.Length == 0 ? "(cancelled)" : answer)}");
            return answer;
        }

        private static IList<ItemWithStream> Items(string answer) => answer.Length == 0 ? new List<ItemWithStream>() : new List<ItemWithStream> { new ItemWithStream { Name = answer } };

        public static IList<ItemWithStream> OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect) => Items(Answer("Open file", title));

        public static IList<ItemWithStream> OpenFolderPanel(string title, string directory, bool multiselect) => Items(Answer("Open folder", title));

        /// <summary>The answered path, with the first filter's extension added when it has none (as the OS dialog does); null when cancelled.</summary>
        public static ItemWithStream SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            var answer = Answer("Save file", title);
            if (answer.Length == 0) return null;
            var ext = extensions != null && extensions.Length > 0 && extensions[0].Extensions?.Length > 0 ? extensions[0].Extensions[0] : null;
            if (Path.GetExtension(answer).Length == 0 && !string.IsNullOrEmpty(ext) && ext != "*") answer += "." + ext;
            return new ItemWithStream { Name = answer };
        }
    }
}
