/*
 * Drives the measuring tool in the player by clicking at screen positions computed from world
 * points, then reads the length and area labels from the dumps and the records saved under measure
 * in attrs.lcp. Screen projects a world point through the camera model held in _camera, Pick and
 * Hover turn the result into mouse lines, and Lines flattens everything into one script. A test
 * that starts at another camera pose must set _camera before it builds any Pick or Hover.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DordaTra.Tests
{
    public class MeasureTests
    {
        /// <summary>
        /// The launcher argument; string.Format fills in the scene path.
        /// </summary>
        private const string Arg = "type=edit|lccUrl={0}|language=English";
        /// <summary>
        /// Lets the scene load, opens the measuring tool and waits for it to appear.
        /// </summary>
        private static readonly string[] Start = { "frames 40", "click ToolBarView/m_MeatureBtn", "frames 30" };

        [Fact]
        public void TwoClicksAndARightClickGiveTheLengthSavedInObjectSpace()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("measure-distance"));
            // Two left clicks set the ends, and a right click (" 1") at the last point ends the
            // line. From (0, 1.6, 3) to (1.2, 2.1, 3) the length is √(1.2² + 0.5²) = 1.3.
            var output = PlayerRun.Run(string.Format(Arg, meta), Lines(Start, Pick(0, 1.6, 3), Pick(1.2, 2.1, 3), Pick(1.2, 2.1, 3, " 1"), "dump"));
            Assert.Equal(new[] { "1.30m" }, Labels(output).Last());
            var record = Records(meta).Single();
            Assert.Equal("distance", (string)record["type"]);
            // The scene's object space is right-handed Z-up: world (x, y, z) is stored as (x, z, y).
            AssertPoints(record, 0, 1.6, 3, 1.2, 2.1, 3);
            // MeasureView hears of every picked point (its log line).
            Assert.Contains("第1个点", output);
        }

        [Fact]
        public void AreaOfASquareInMetresThenInFeetThenDeleted()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("measure-area"));
            var output = PlayerRun.Run(string.Format(Arg, meta), Lines(Start, "click MeasureView/m_MeasureAreaBtn", "frames 30",
                // The second and the fifth corners are each on the line through their neighbours.
                Pick(0, 1.6, 3), Pick(0.5, 1.6, 3), Pick(1, 1.6, 3), Pick(1, 2.6, 3), "dump", Pick(0.5, 2.6, 3), Pick(0, 2.6, 3), Pick(0, 2.6, 3, " 1"), "dump",
                "click ToolBarView/m_SettingsTgl", "frames 5", "click ToolBarView/m_ImperialBtn", "frames 5", "dump",
                Hover(0.5, 2.1, 3), "click MeasureView/m_OperationItem/m_DeleteBtn", "frames 3", "dump"));
            // The first four corners make a triangle of area 0.5 with (0.5, 1.6, 3) on its base.
            // The full 1 m square shows four 0.50 m half sides, two 1.00 m sides and 1.00 m². In
            // feet, 0.5 m ≈ 1.64 ft, 1 m ≈ 3.28 ft and 1 m² ≈ 10.76 ft². OrderBy sorts the labels
            // as strings, so their display order doesn't matter.
            var labels = Labels(output);
            Assert.Contains("0.50m²", labels[0]);
            Assert.Equal(new[] { "0.50m", "0.50m", "0.50m", "0.50m", "1.00m", "1.00m", "1.00m²" }, labels[1].OrderBy(l => l));
            Assert.Equal(new[] { "1.64ft", "1.64ft", "1.64ft", "1.64ft", "10.76ft²", "3.28ft", "3.28ft" }, labels[2].OrderBy(l => l));
            Assert.Empty(labels[3]);
            Assert.Empty(Records(meta));
        }

        [Fact]
        public void HollowAndOffPlanePointsAreRefusedAndTwoPointsMakeNoArea()
        {
            // Spawn at (0, -3.5, 0) looking 30° down: the floor (y = -5) fills the lower part of the view, the wall z = 3 the top.
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("measure-refuse"), attrs: "{\"spawnPoint\":{\"position\":[0,0,-3.5],\"rotation\":[0,0.8660254,0.5,0]}}");
            // _camera is an instance field and xUnit makes a new instance for each test, so this
            // pose only affects this test. It must be set before Pick is called below.
            _camera = (0, -3.5, Math.PI / 6);
            var output = PlayerRun.Run(string.Format(Arg, meta), Lines(Start, "click MeasureView/m_MeasureAreaBtn", "frames 30",
                Pick(0, -5, 1.5), Pick(1, -5, 1.5), Pick(1, -5, 2.5), Pick(0.7, -5, 1.9), Pick(0.5, -4.5, 3), "dump",
                Pick(0, -5, 2.5), Pick(0, -5, 2.5, " 1"), "dump", Pick(2, -5, 1), Pick(3, -5, 1), Pick(3, -5, 1, " 1"), "dump"));
            // The fourth corner, at (0.7, 1.9) on the floor, lies inside the triangle of the first
            // three, and the fifth is on the wall, off the floor plane. Both are refused, leaving
            // the triangle's 0.50 m² and its two 1.00 m sides. Closing at (0, -5, 2.5) gives the 1
            // m square, and the later two-point group adds nothing, so the labels stay the same.
            var labels = Labels(output);
            Assert.Equal(new[] { "0.50m²", "1.00m", "1.00m" }, labels[0].OrderBy(l => l));
            Assert.Contains("1.00m²", labels[1]);
            Assert.Equal(labels[1], labels[2]);
            var record = Records(meta).Single();
            Assert.Equal("area", (string)record["type"]);
            // Only the square is saved, with its four corners in pick order.
            AssertPoints(record, 0, -5, 1.5, 1, -5, 1.5, 1, -5, 2.5, 0, -5, 2.5);
        }

        [Fact]
        public void DeletingTheLastLineRemovesTheRecord()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("measure-delete"));
            var output = PlayerRun.Run(string.Format(Arg, meta), Lines(Start, Pick(0, 1.6, 3), Pick(1, 1.6, 3), Pick(3, 1.6, 3), Pick(3, 1.6, 3, " 1"),
                // A right click while a label's operation shows is ignored.
                Hover(2, 1.6, 3), Pick(2, 1.6, 3, " 1"), "click MeasureView/m_OperationItem/m_DeleteBtn", "frames 3", "dump",
                Hover(0.5, 1.6, 3), "click MeasureView/m_OperationItem/m_DeleteBtn", "frames 3", "dump"));
            // The line has segments of 1 m and 2 m. Hovering the 2 m segment and deleting it
            // leaves 1.00m; deleting the other segment leaves nothing and drops the whole record.
            Assert.Equal(new[] { "1.00m" }, Labels(output)[0]);
            Assert.Empty(Labels(output)[1]);
            Assert.Empty(Records(meta));
            Assert.DoesNotContain("delete measurer item:1", output);
        }

        [Fact]
        public void ClosingKeepsTheGroupBeingDrawnAndReopeningRestoresItFollowingTheCamera()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("measure-reopen"));
            // Clicking the tool button in the middle of a line asks whether to quit. OK closes the
            // view, and reopening it restores the unfinished line (1.00m), which is then archived
            // with a description. Holding D then moves the camera to x = 2.2.
            var lines = Lines(Start, Pick(0, 1.6, 3), Pick(1, 1.6, 3),
                "click ToolBarView/m_MeatureBtn", "frames 5", "dump", "click MessageBoxView/m_OKbtn", "frames 5", "dump",
                "click ToolBarView/m_MeatureBtn", "frames 30", "dump", Hover(0.5, 1.6, 3), "click MeasureView/m_OperationItem/m_ArchivingBtn", "frames 3",
                "type MeasureView/m_DescriptionIF a note", "click MeasureView/m_OKBtn", "frames 3",
                "mouse 100 100", "key D down", "frames 10", "key D up", "frames 5", "dump", Hover(0.5, 1.6, 3));
            // lines was built while _camera held the start pose, so its last Hover aims at where
            // the line sat on screen before the move. The Hover added after this assignment uses
            // the moved camera, and only that second hover finds the line.
            _camera = (2.2, 1.6, 0);
            var output = PlayerRun.Run(string.Format(Arg, meta), Lines(lines, Hover(0.5, 1.6, 3)));
            // Skip(1) drops the output before the first dump.
            var dumps = output.Split("== dump").Skip(1).ToArray();
            Assert.Contains("MessageBoxView/m_MessageTMP: Quit measuring?", dumps[0]);
            Assert.DoesNotContain("view MeasureView", dumps[1]);
            Assert.Equal(new[] { "1.00m" }, Labels(output)[2]);
            Assert.Contains("camera (2.200, 1.600, 0.000)", dumps[3]);
            // Splitting the last dump's text on the echoed mouse lines gives the dump body, then
            // the first hover, then the second.
            var hovers = dumps[3].Split("> mouse");
            Assert.DoesNotContain("select line item", hovers[1]);
            Assert.Contains("select line item:0", hovers[2]);
            var record = Records(meta).Single();
            Assert.Equal("a note", (string)record["description"]);
            AssertPoints(record, 0, 1.6, 3, 1, 1.6, 3);
        }

        /// <summary>
        /// Each part is either a single line or an array of lines. A string is not an
        /// IEnumerable&lt;string&gt;, so the as gives null and the line is wrapped in an array.
        /// </summary>
        private static string[] Lines(params object[] parts)
            => parts.SelectMany(p => p as IEnumerable<string> ?? new[] { (string)p }).ToArray();

        // The camera: at (x, y, 0) looking along +Z, pitched down by the angle (radians); fov 60°.
        private (double x, double y, double pitch) _camera = (0, 1.6, 0);

        /// <summary>
        /// A pinhole projection onto a screen centred at (960, 540) with a 60° vertical field of
        /// view, so f = 540 / tan 30° ≈ 935.3 px. The point is rotated by the pitch into depth and
        /// height, and screen y grows upwards. For example, (1.2, 2.1, 3) seen from the default
        /// camera has depth 3 and height 0.5, giving (1334.1, 695.9). The camera only moves and
        /// pitches and never turns, so x needs no rotation.
        /// </summary>
        private string Screen(double x, double y, double z)
        {
            double f = 540 / Math.Tan(Math.PI / 6), s = Math.Sin(_camera.pitch), c = Math.Cos(_camera.pitch), dy = y - _camera.y;
            double depth = z * c - dy * s, up = dy * c + z * s;
            // The invariant culture keeps '.' as the decimal point in the mouse command whatever
            // the machine's culture.
            return string.Format(CultureInfo.InvariantCulture, "{0:F3} {1:F3}", 960 + f * (x - _camera.x) / depth, 540 + f * up / depth);
        }

        /// <summary>
        /// Down and up at the same spot make a click. The " 1" button suffix gives the right click
        /// that ends a group, and the 12 frames let the tool react.
        /// </summary>
        private string[] Pick(double x, double y, double z, string button = "")
            => new[] { $"mouse {Screen(x, y, z)} down{button}", $"mouse {Screen(x, y, z)} up{button}", "frames 12" };

        private string[] Hover(double x, double y, double z) => new[] { $"mouse {Screen(x, y, z)}", "frames 3" };

        /// <summary>
        /// Returns one array per dump holding each m_NumberTMP text. 13 is the length of
        /// "m_NumberTMP: ", so the substring starts at the value.
        /// </summary>
        private static List<string[]> Labels(string output)
            => output.Split("== dump").Skip(1).Select(d => d.Split('\n').Where(l => l.Contains("m_NumberTMP: "))
                .Select(l => l.Substring(l.IndexOf("m_NumberTMP: ") + 13).Trim()).ToArray()).ToList();

        private static JArray Records(string meta)
            => (JArray)JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(meta), "attrs.lcp")))["measure"];

        private static void AssertPoints(JToken record, params double[] world)
        {
            // pos is a list of [x, y, z] triples, flattened here. The counts are compared first so
            // extra or missing points fail, then each stored triple is checked against its world
            // point to three places.
            var pos = record["pos"].SelectMany(p => p.ToObject<double[]>()).ToArray();
            Assert.Equal(world.Length, pos.Length);
            for (int i = 0; i < pos.Length; i += 3)
            {
                Assert.Equal(world[i], pos[i], 3);
                Assert.Equal(world[i + 2], pos[i + 1], 3);
                Assert.Equal(world[i + 1], pos[i + 2], 3);
            }
        }
    }
}
