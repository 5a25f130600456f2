/*
 * Tests the record view through keyframe scripts built by position on the timeline. Keyframes
 * drags the time cursor to each second, moves the camera by holding a key, and adds a frame. Run
 * writes config.ini and runs the player, appending "quit". The assertions read camera positions
 * from dumps and the saved recordFrameInfo from attrs.lcp, so both what the preview showed and
 * what was persisted are checked.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DordaTra.Tests
{
    public class RecordTests
    {
        /// <summary>
        /// Ctrl is held down around Z and released afterwards, so later keys are not combined with
        /// it.
        /// </summary>
        private static readonly string[] Undo = { "key LeftControl down", "key Z", "key LeftControl up" };

        /// <summary>Screen x of a second on the timeline before any scroll (0:00 at x 20, 15 px a second).</summary>
        private static int X(int sec) => 20 + 15 * sec;

        /// <summary>
        /// Presses at from, moves through the midpoint to "to" and releases, all at timeline row y
        /// 120, then waits 2 frames. Drag(20, 35) passes through x 27, because the midpoint uses
        /// integer division.
        /// </summary>
        private static string[] Drag(int from, int to) =>
            new[] { $"mouse {from} 120 down", $"mouse {(from + to) / 2} 120", $"mouse {to} 120", $"mouse {to} 120 up", "frames 2" };

        /// <summary>
        /// The key stays down for 9 frames, the camera movement that Keyframes relies on.
        /// </summary>
        private static string[] Hold(string key) => new[] { $"key {key} down", "frames 9", $"key {key} up" };

        /// <summary>Opens the record view and adds a keyframe at each second, the cursor dragged there first and the camera
        /// then moved 2 units by the key (scrubbing puts the camera on the path).</summary>
        private static List<string> Keyframes(params (int sec, string key)[] frames)
        {
            var lines = new List<string> { "frames 40", "click ToolBarView/m_RecordTgl", "frames 5" };
            // The cursor's current second. A drag is added only when the next keyframe is at
            // another second, so (0, null) adds a frame at 0:00 with no input.
            int at = 0;
            foreach (var (sec, key) in frames)
            {
                // For Keyframes((0,null),(1,"D"),(2,"W")): add at 0, drag x 20 to 35, hold D, add;
                // then drag 35 to 50, hold W, add.
                if (sec != at) lines.AddRange(Drag(X(at), X(sec)));
                if (key != null) lines.AddRange(Hold(key));
                lines.Add("click RecordView/m_AddFrameBtn");
                at = sec;
            }
            return lines;
        }

        private static string Run(string meta, IEnumerable<string> lines, bool debug = false)
        {
            // config.ini is rewritten on every call, so a debug run does not carry its flag into
            // the next one.
            File.WriteAllText(Path.Combine(PlayerRun.Bin, "config.ini"), debug ? "{\"debug\": true}" : "{}");
            return PlayerRun.Run($"type=edit|lccUrl={meta}|language=English", lines.Append("quit").ToArray(), keepConfig: true);
        }

        private static float[] Camera(string[] dump)
        {
            // Reads the first "camera (x, y, z)" line of a dump. It throws if the dump has none.
            var m = Regex.Match(dump.First(l => l.StartsWith("camera ")), @"\(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
            // The invariant culture makes the parse independent of the machine's decimal
            // separator.
            return new[] { 1, 2, 3 }.Select(i => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>The saved keyframes as "x,y:px,py,pz" (pose in the scene object's space, rounded).</summary>
        private static JToken Saved(string meta, out string[] frames)
        {
            var info = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(meta), "attrs.lcp")))["recordFrameInfo"];
            // Each saved frame becomes, for example, "1,1:2.0,0.0,1.6", with its position rounded
            // to one decimal.
            frames = info["recordFrameDatas"].Select(f => $"{f["frameIndexX"]},{f["frameIndexY"]}:" +
                string.Join(",", f["pos"].Select(v => ((float)v).ToString("0.0", CultureInfo.InvariantCulture)))).ToArray();
            return info;
        }

        [Fact]
        public void PreviewFollowsThePathAndRecordSavesVideoAndScreenshot()
        {
            var root = PlayerRun.NewRoot("record");
            var meta = PlayerRun.MakeLcc(root);
            string video = Path.Combine(root, "out.mp4"), shot = Path.Combine(root, "shot.png");
            // Frames at 0 s, 1 s after moving with D, and 2 s after moving with W.
            var lines = Keyframes((0, null), (1, "D"), (2, "W"));
            lines.AddRange(new[] { "click RecordView/m_FirstFrameBtn", "key Space", "frames 68", "dump", "key Space", "frames 60" });
            lines.AddRange(new[] { "type RecordView/m_EndTimeMinuteIf 0", "type RecordView/m_EndTimeSecondIf 2", "answer " + video });
            lines.AddRange(new[] { "click RecordView/m_RecordBtn", "frames 60", "dump", "frames 80", "dump", "answer " + shot, "click RecordView/m_CaptureBtn", "frames 5" });
            // Debug is on, so the player logs framePointOnCurveDic and the =====duration line
            // asserted below.
            var output = Run(meta, lines, debug: true);
            // Split without a line anchor. dumps[0] is the preview dump, dumps[1] is mid-recording
            // and dumps[2] is after recording.
            var dumps = Regex.Split(output, "== dump").Skip(1).Select(d => d.Split('\n')).ToArray();

            // Halfway between the keyframes at 1 s (2, 1.6, 0) and 2 s (2, 1.6, 2), with the time label.
            var cam = Camera(dumps[0]);
            Assert.InRange(cam[0], 1.8f, 2.3f);
            Assert.InRange(cam[2], 0.2f, 1.8f);
            Assert.Contains(dumps[0], l => l.EndsWith("m_CurrentTimeTmp: 0:01"));
            Assert.Contains("framePointOnCurveDic:[(1, 0)-----,(1, 1)-----51,(1, 2)-----51,]", output);
            // With the end set to 0:02 and the dump taken 60 frames into recording, the progress
            // shows half done at 1 s.
            Assert.Contains(dumps[1], l => l.EndsWith("LoadingView/m_ProgressTmp: 50.00% 0m1s"));

            var length = double.Parse(Regex.Match(output, @"=====duration:([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
            Assert.InRange(length, 1.5, 10);
            // The saved video file begins with the text "capture frames=".
            Assert.StartsWith("capture frames=", File.ReadAllText(video));
            Assert.Contains(dumps[2], l => l.EndsWith("m_PromptTMP: File saved."));
            var image = StbImageSharp.ImageResult.FromMemory(File.ReadAllBytes(shot));
            // The screenshot is decoded and must be 1920 by 1080.
            Assert.Equal((1920, 1080), (image.Width, image.Height));
        }

        [Fact]
        public void UndoRestoresTheTimelineAndQuitKeepsIt()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("record-undo"));
            var lines = Keyframes((0, null), (1, "D"));
            lines.Add("click RecordView/m_FirstFrameBtn");
            // Moves the keyframe at 1 s to 4 s. The click that follows picks it there, and Undo
            // moves it back.
            lines.AddRange(Drag(X(1), X(4)));
            lines.AddRange(new[] { $"mouse {X(4)} 120 down", $"mouse {X(4)} 120 up" });
            lines.AddRange(Undo);
            // Selects the keyframe at 1 s and deletes it, then moves the camera and undoes. The
            // deletion is undone, so the keyframe returns.
            lines.AddRange(new[] { $"mouse {X(1)} 120 down", $"mouse {X(1)} 120 up", "key Delete" });
            lines.AddRange(Hold("S"));
            lines.AddRange(Undo);
            // A frame added at 3 s is undone, so only the two original keyframes are saved on
            // exit.
            lines.AddRange(Drag(X(0), X(3)));
            lines.Add("click RecordView/m_AddFrameBtn");
            lines.AddRange(Undo);
            lines.AddRange(new[] { "click TitleBarView/m_ExitBtn", "frames 5" });
            var output = Run(meta, lines);

            // The dropped keyframe sits where it snapped, so it can be picked there.
            Assert.Contains("OnFrameItemPointerDown:(1, 4)", output);
            Saved(meta, out var frames);
            // The saved pose 2.0,0.0,1.6 comes back as camera (2, 1.6, 0) in the second run, with
            // the last two values in the other order.
            Assert.Equal(new[] { "1,0:0.0,0.0,1.6", "1,1:2.0,0.0,1.6" }, frames);

            var again = Run(meta, new[] { "frames 40", "click ToolBarView/m_RecordTgl", "frames 10", "click RecordView/m_LastFrameBtn", "dump" });
            Assert.Equal(new[] { 2f, 1.6f, 0f }, Camera(PlayerRun.LastDump(again)));
        }

        [Fact]
        public void TimeFieldsKeepTheEndAfterTheStartAndADropPastTheEndTakesTheEndMark()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("record-range"));
            var lines = Keyframes((0, null), (1, null));
            // Two keyframes at one place: the preview stays there.
            lines.AddRange(new[] { "click RecordView/m_FirstFrameBtn", "key Space", "frames 30", "dump", "key Space", "frames 60" });
            // Start 9:58 is 598 s. An end of 8:30 would fall before the start, so the end is
            // raised to 9:59, which is 599 s.
            lines.AddRange(new[] { "type RecordView/m_StartTimeMinuteIf 9", "type RecordView/m_StartTimeSecondIf 58" });
            lines.AddRange(new[] { "type RecordView/m_EndTimeMinuteIf 8", "type RecordView/m_EndTimeSecondIf 30", "dump" });
            // Preview jumps to the start and scrolls the timeline to its end; a keyframe at 9:54 is dragged off the right.
            lines.AddRange(new[] { "click RecordView/m_PlayBtn", "frames 60" });
            lines.AddRange(Enumerable.Repeat("key LeftArrow", 5));
            lines.AddRange(new[] { "click RecordView/m_AddFrameBtn", "key LeftArrow", "frames 2" });
            // Drags from x 1685 to 1800 on the scrolled timeline, past the end mark.
            lines.AddRange(Drag(1685, 1800));
            // Leaving the record view asks first, and OK confirms before the script quits.
            lines.AddRange(new[] { "click ToolBarView/m_RecordTgl", "click MessageBoxView/m_OKbtn", "frames 2" });
            var output = Run(meta, lines);

            // Both keyframes share one place, so the preview camera stays at (0, 1.6, 0).
            Assert.Equal(new[] { 0f, 1.6f, 0f }, Camera(Regex.Split(output, "== dump")[1].Split('\n')));
            var dump = PlayerRun.LastDump(output);
            Assert.Contains(dump, l => l.EndsWith("m_StartTimeSecondIf [input]: 58"));
            Assert.Contains(dump, l => l.EndsWith("m_EndTimeSecondIf [input]: 59"));
            var info = Saved(meta, out var frames);
            Assert.Equal((598, 599), ((int)info["startTime"], (int)info["endTime"]));
            // The dropped keyframe is saved with frame index "120,5".
            Assert.Contains(frames, f => f.StartsWith("120,5:"));
        }

        [Fact]
        public void CancelSavesNothingAndAnExistingFileIsOverwrittenOnlyWhenConfirmed()
        {
            var root = PlayerRun.NewRoot("record-cancel");
            var meta = PlayerRun.MakeLcc(root);
            var video = Path.Combine(root, "out.mp4");
            // The pre-existing file lets the test see whether it gets overwritten.
            File.WriteAllText(video, "old");
            var lines = Keyframes((0, null), (1, "D"));
            lines.AddRange(new[] { "type RecordView/m_EndTimeMinuteIf 0", "type RecordView/m_EndTimeSecondIf 1" });
            // Recording is cancelled after 20 frames. The loading view must be gone in the first
            // dump.
            lines.AddRange(new[] { "click RecordView/m_RecordBtn", "frames 20", "click LoadingView/m_CancelBtn", "frames 60", "dump" });
            lines.AddRange(new[] { "answer " + video, "click RecordView/m_RecordBtn", "frames 70", "dump" });
            // The first run quits at the overwrite prompt without answering it, so the file must
            // still read "old".
            Run(meta, lines);
            Assert.Equal("old", File.ReadAllText(video));
            // The same script is run again, with OK answering the overwrite prompt.
            var output = Run(meta, lines.Concat(new[] { "click MessageBoxView/m_OKbtn", "frames 2" }));

            var dumps = Regex.Split(output, "== dump").Skip(1).ToArray();
            Assert.DoesNotContain("LoadingView", dumps[0]);
            Assert.Contains("The file already exists. Overwrite it?", dumps[1]);
            // Only one save dialog is logged across both record clicks in this run.
            Assert.Single(Regex.Matches(output, @"\[SFB\] Save file"));
            Assert.StartsWith("capture frames=", File.ReadAllText(video));
        }
    }
}
