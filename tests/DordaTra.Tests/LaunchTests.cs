/*
 * Starts the built player through PlayerRun with different launcher arguments and a script of
 * commands, then checks the echoed output and the view dumps it prints. The tests cover the full
 * edit argument, a missing type, the language choice, the title bar buttons, and debug mode with
 * its log file. Each test makes its own scene with MakeLcc under a fresh root, so runs don't share
 * scene data.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace DordaTra.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void FullArgumentOpensTheToolBarWithTheScene()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("launch"));
            // Pieces are joined by '|', and each must be a single type=value pair. The 40 frames
            // give the scene time to load before the dump.
            var output = PlayerRun.Run($"type=edit|lccUrl={meta}|language=English|apiUrl=http://127.0.0.1:9", new[] { "frames 40", "dump" });
            var dump = PlayerRun.LastDump(output);
            Assert.Contains("view ToolBarView", dump);
            Assert.Contains(dump, l => l.EndsWith("m_FullPathTmp: " + meta));
            Assert.Contains(dump, l => l.EndsWith("m_RelocateHintTmp: Spawn point"));
            Assert.Contains("param:[apiUrl:http://127.0.0.1:9]", output);
        }

        [Fact]
        public void WithoutTypeTheIllegalLaunchBoxQuits()
        {
            // With no argument the player shows StartupView and then a message box. Its OK button
            // quits, so the script's later "frames 5" is never echoed.
            var output = PlayerRun.Run(null, new[] { "frames 2", "dump", "frames 20", "dump", "click MessageBoxView/m_OKbtn", "frames 5", "dump" });
            Assert.Contains("view StartupView", PlayerRun.LastDump(output));
            Assert.Single(output.Split('\n').Where(l => l.StartsWith("camera (")).Distinct());   // no input, no camera move
            Assert.Contains("Please start this program from the main application.", output);
            Assert.Contains("application quit !", output);
            Assert.DoesNotContain("> frames 5", output);
        }

        [Fact]
        public void LanguageArgumentPicksTheTexts()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("japanese"));
            var output = PlayerRun.Run($"type=edit|lccUrl={meta}|language=Japanese", new[] { "frames 40", "dump" });
            Assert.DoesNotContain(PlayerRun.LastDump(output), l => l.EndsWith("m_RelocateHintTmp: Spawn point"));
            // A character above U+3000, where Japanese script lies, shows the hint came from the
            // Japanese texts.
            Assert.Contains(PlayerRun.LastDump(output), l => l.Contains("m_RelocateHintTmp: ") && l.Any(c => c > 0x3000));
        }

        [Fact]
        public void TitleBarMaximisesRestoresDragsAndQuits()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("window"));
            var output = PlayerRun.Run($"type=edit|lccUrl={meta}", new[]
            {
                "frames 40", "click TitleBarView/m_MaximizeBtn", "dump", "click TitleBarView/m_MaximizeBtn", "dump",
                "click TitleBarView/m_MaximizeBtn", "mouse 300 1060 down", "mouse 340 1060", "mouse 380 1060 up", "dump",
                "click TitleBarView/m_MinimizeBtn", "click TitleBarView/m_ExitBtn", "frames 5", "dump",
            });
            var windows = output.Split('\n').Where(l => l.StartsWith("window ")).Select(l => l.Trim()).ToArray();
            // There is one window line per dump that ran. The first maximise click gives a height
            // of 1040, the second gives 1080, and after the third click and the drag the window
            // reads 1080 again. The fourth dump never runs because the exit button quits first.
            Assert.Equal(new[] { "window 0 0 1920 1040", "window 0 0 1920 1080", "window 0 0 1920 1080" }, windows);
            Assert.DoesNotContain("> frames 5", output);
        }

        [Fact]
        public void DebugModeShowsTheFrameRateAndKeepsALogFile()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("debug"));
            // The persist folder sits beside the scene folder inside this test's own root, so the
            // single log file checked below belongs to this run.
            var persist = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(meta)), "persist");
            // The config.ini beside the player turns debug on for this run and is deleted right
            // after it, so later runs start without debug.
            File.WriteAllText(Path.Combine(PlayerRun.Bin, "config.ini"), "{\"debug\":true}");
            var output = PlayerRun.Run($"type=edit|lccUrl={meta}", new[] { "frames 60", "dump" }, persist, keepConfig: true);
            File.Delete(Path.Combine(PlayerRun.Bin, "config.ini"));
            var dump = PlayerRun.LastDump(output);
            // The fps value is parsed with the invariant culture so the check doesn't depend on
            // the machine's culture.
            Assert.Contains(dump, l => l.StartsWith("fps ") && float.Parse(l.Substring(4), System.Globalization.CultureInfo.InvariantCulture) > 10);
            Assert.Contains(dump, l => l.StartsWith("log ") && l.Contains("Load LCC Path:" + meta));
            // Exactly one log file must exist under persist/logs, and it must hold the same load
            // line that the dump shows.
            Assert.Contains("Load LCC Path:", File.ReadAllText(Directory.GetFiles(Path.Combine(persist, "logs")).Single()));
        }
    }
}
