using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace DordaTra.Tests
{
    /// <summary>Runs the player (the program's start) with the launcher's argument and input lines.</summary>
    public static class PlayerRun
    {
        public static string Bin => AppContext.BaseDirectory;

        /// <summary>A fresh folder whose path holds a colon, as CheckFilePath wants of a drive path.</summary>
        public static string NewRoot(string name)
        {
            var root = Path.Combine(Path.GetTempPath(), "dordatra-tests", name, "C:");
            if (Directory.Exists(Path.GetDirectoryName(root))) Directory.Delete(Path.GetDirectoryName(root), true);
            Directory.CreateDirectory(root);
            return root;
        }

        /// <summary>Output of one start, from the first log line to exit; config.ini and saved prefs start fresh unless kept.</summary>
        public static string Run(string argument, string[] lines, string persist = null, bool keepConfig = false, int timeoutSeconds = 120)
        {
            if (!keepConfig) File.Delete(Path.Combine(Bin, "config.ini"));
            var psi = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = Bin,
            };
            psi.ArgumentList.Add(Path.Combine(Bin, "Player.dll"));
            if (argument != null) psi.ArgumentList.Add(argument);
            psi.Environment["DORDATRA_PERSISTENT_DATA_PATH"] = persist ?? Path.Combine(Path.GetTempPath(), "dordatra-tests", "persist-" + Guid.NewGuid().ToString("N"));
            using var p = Process.Start(psi);
            var output = new StringBuilder();
            p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            try
            {
                foreach (var line in lines) p.StandardInput.WriteLine(line);
                p.StandardInput.Close();
            }
            catch (IOException)
            {
                // The program quit before reading all its input.
            }
            if (!p.WaitForExit(timeoutSeconds * 1000))
            {
                p.Kill(true);
                throw new TimeoutException("player did not end:\n" + output);
            }
            p.WaitForExit();
            lock (output)
            {
                // No run may reach the fixed address the code names; apiUrl points at this machine.
                if (output.ToString().Contains("127.0.0.1:12999")) throw new InvalidOperationException("the run called the fixed API address:\n" + output);
                return output.ToString();
            }
        }

        /// <summary>The lines of the last dump in the output.</summary>
        public static string[] LastDump(string output)
        {
            var lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            int start = Array.FindLastIndex(lines, l => l.StartsWith("== dump"));
            int end = Array.FindIndex(lines, Math.Max(start, 0), l => l == "== end");
            return start < 0 ? new string[0] : lines.Skip(start).Take(end - start + 1).ToArray();
        }

        /// <summary>A small .lcc scene folder: meta.lcc with its bounds and data.bin with the corner points.</summary>
        public static string MakeLcc(string root, string name = "scene", string attrs = null)
        {
            var dir = Path.Combine(root, name);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "meta.lcc"), "{\"splats\":[8],\"boundingBox\":{\"min\":[-5,-1,-5],\"max\":[5,3,5]}}");
            using (var w = new BinaryWriter(File.Create(Path.Combine(dir, "data.bin"))))
            {
                foreach (var x in new[] { -5f, 5f }) foreach (var y in new[] { -1f, 3f }) foreach (var z in new[] { -5f, 5f })
                {
                    w.Write(x); w.Write(y); w.Write(z);
                }
            }
            if (attrs != null) File.WriteAllText(Path.Combine(dir, "attrs.lcp"), attrs);
            return Path.Combine(dir, "meta.lcc");
        }
    }
}
