/*
 * End-to-end tests of the clip box and of Save as. Each builds a small .lcc folder (meta.lcc, a
 * data.bin of raw points and an optional attrs.lcp) or a PLY, runs the player in edit mode with an
 * input script that ends in quit, and checks the log. Draw and SaveInner are reusable script
 * pieces for drawing a box and saving it as an inner clip. Dumps cuts the log into its dump
 * blocks, After cuts out the log produced by one input line, and Attrs reads back what the player
 * wrote to attrs.lcp. The numbers in the checks follow from the fixed grid of points and the fixed
 * camera start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using N = System.Numerics;

namespace DordaTra.Tests
{
    /// <summary>Clip box, Save as PLY / LCC, placing a PLY. The camera starts at (0,1.6,0) looking along +Z.</summary>
    public class ClipTests
    {
        // Corner (0,-1,10.13) on the floor, base to (1.835,-1,7.153), top at y 0.529 (-0.235 for 300).
        private static string[] Draw(int top = 400) => new[]
        {
            "frames 40", "click ToolBarView/m_ClipTgl", "frames 30", "dump", "mouse 960 300 down", "mouse 960 300 up", "frames 2", "dump",
            "mouse 1200 200 down", "mouse 1200 200 up", "frames 2", "dump", $"mouse 1200 {top} down", $"mouse 1200 {top} up", "frames 3",
        };

        /// <summary>
        /// Picks inner, presses OK and confirms the message box, so attrs.lcp receives the box with
        /// clipType inner.
        /// </summary>
        private static readonly string[] SaveInner = { "click ClipView/m_InnerClipTgl", "click ClipView/m_OKBtn", "frames 2", "click MessageBoxView/m_OKbtn", "frames 3" };

        /// <summary>A .lcc folder with grid points (object space, Z up) off the drawn faces; bounds x,y -20..20, z -1..3.</summary>
        private static string Scene(string dir, string attrs = null, int splats = 8)
        {
            // Creates the folder first. meta.lcc takes its splat count from the argument,
            // separately from the points written to data.bin.
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "meta.lcc"), $"{{\"splats\":[{splats}],\"boundingBox\":{{\"min\":[-20,-20,-1],\"max\":[20,20,3]}}}}");
            using (var w = new BinaryWriter(File.Create(Path.Combine(dir, "data.bin"))))
            {
                // data.bin has no header: 120 points of three floats each, written little-endian
                // by BinaryWriter, 1440 bytes in all.
                foreach (var p in Grid()) { w.Write(p.X); w.Write(p.Y); w.Write(p.Z); }
            }
            if (attrs != null) File.WriteAllText(Path.Combine(dir, "attrs.lcp"), attrs);
            return Path.Combine(dir, "meta.lcc");
        }

        /// <summary>
        /// 6 x values × 5 forward values × 4 up values give 120 points. With Draw(300), the box x
        /// 0..1.835, forward 7.153..10.13, up below -0.235 holds 4 × 3 × 3 = 36 of them: x 0.25,
        /// 0.75, 1.25 and 1.75; forward 7.5, 8.5 and 9.5; up -0.9, -0.6 and -0.3.
        /// </summary>
        private static IEnumerable<N.Vector3> Grid() =>
            from x in new[] { -0.25f, 0.25f, 0.75f, 1.25f, 1.75f, 2.25f } from y in new[] { 6.5f, 7.5f, 8.5f, 9.5f, 10.5f }
            from z in new[] { -0.9f, -0.6f, -0.3f, 0.2f } select new N.Vector3(x, y, z);

        /// <summary>
        /// Appends quit so the run ends after the script. url is a whole key=value item, such as
        /// lccUrl=... or plyUrl=....
        /// </summary>
        private static string Run(string url, params string[] lines) => PlayerRun.Run($"type=edit|{url}|language=English", lines.Append("quit").ToArray());

        /// <summary>
        /// Drops the text before the first dump and cuts each block at its == end marker. A block
        /// with no such marker makes Substring throw.
        /// </summary>
        private static string[] Dumps(string output) => output.Split("== dump").Skip(1).Select(d => d.Substring(0, d.IndexOf("== end"))).ToArray();

        private static JObject Attrs(string dir) => JObject.Parse(File.ReadAllText(Path.Combine(dir, "attrs.lcp")));

        /// <summary>The log after the last such input line, up to the next one.</summary>
        private static string After(string output, string line)
        {
            // The log echoes every input line as "> line" on a line of its own, and the offset
            // skips the "> ", the line and its newline. The leading "\n" lets an input echo that
            // comes straight after still match "\n> ", which gives an empty result. Example: for
            // "> key Z\nA\nB\n> frames 2" and the line key Z, the result is "\nA\nB".
            var rest = "\n" + output.Substring(output.LastIndexOf("> " + line + "\n") + line.Length + 3);
            // When no input line follows, the rest of the log is kept.
            return rest.Substring(0, rest.IndexOf("\n> ") < 0 ? rest.Length : rest.IndexOf("\n> "));
        }

        [Fact]
        public void DrawnBoxIsSavedAsItsObbAndAppliedAgainOnLoad()
        {
            // The .lcc folder sits one level down, in a folder named scene inside the fresh root.
            var dir = Path.Combine(PlayerRun.NewRoot("clip-draw"), "scene");
            // Only meta.lcc carries the 7000000; data.bin still holds the 120 grid points.
            var meta = Scene(dir, splats: 7000000);
            // Inner, Outer, Inner: one choice, each taking a single click.
            var output = Run("lccUrl=" + meta, Draw().Concat(new[] { "click ClipView/m_InnerClipTgl", "click ClipView/m_OuterClipTgl" }).Concat(SaveInner).ToArray());
            Assert.Contains("splatsCount:7000000, mbSize:2349", output);
            var dumps = Dumps(output);
            Assert.Contains("m_GuideTmp: Click in the scene to place the first corner.", dumps[0]);
            Assert.Contains("m_GuideTmp: Move the mouse to draw the base, then click.", dumps[1]);
            Assert.Contains("m_GuideTmp: Move the mouse to set the height, then click.", dumps[2]);
            Assert.Contains("get point (0.00, -1.00, 10.13)", output); // the floor of meta.lcc's bounds

            // The obb (object space: x, forward, up) spans x 0..1.835, forward 7.153..10.13, up -1..0.529.
            var box = Attrs(dir)["clipBox"];
            // The obb is read here as follows: o[0..2] is the centre, o[3..5] the half extents
            // (the cube corners below are ±1), and o[6..9] a quaternion in x, y, z, w order.
            // System.Numerics multiplies row vectors, so scale applies first, then rotation, then
            // translation.
            var o = box["obb"].ToObject<float[]>();
            var m = N.Matrix4x4.CreateScale(o[3], o[4], o[5]) * N.Matrix4x4.CreateFromQuaternion(new N.Quaternion(o[6], o[7], o[8], o[9])) * N.Matrix4x4.CreateTranslation(o[0], o[1], o[2]);
            // Takes the eight corners of the ±1 cube through that matrix. Their component-wise min
            // and max must match the drawn corners within 0.01.
            var corners = (from x in new[] { -1, 1 } from y in new[] { -1, 1 } from z in new[] { -1, 1 } select N.Vector3.Transform(new N.Vector3(x, y, z), m)).ToArray();
            Assert.True(N.Vector3.Distance(corners.Aggregate(N.Vector3.Min), new N.Vector3(0f, 7.153f, -1f)) < 0.01f, string.Join(" ", corners));
            Assert.True(N.Vector3.Distance(corners.Aggregate(N.Vector3.Max), new N.Vector3(1.835f, 10.13f, 0.529f)) < 0.01f, string.Join(" ", corners));
            Assert.Equal("inner", (string)box["clipType"]);
            // A second run applies the saved box at load. Centre x is (0+1.835)/2 ≈ 0.918, up is
            // (-1+0.529)/2 ≈ -0.235 and forward is (7.153+10.13)/2 ≈ 8.642, printed in x, up,
            // forward order.
            Assert.Contains("LCCCore: clip Box inside:True centre (0.918, -0.235, 8.642) size (1.835, 1.529, 2.980)", Run("lccUrl=" + meta, "frames 40"));
        }

        [Fact]
        public void EditsReachTheClipAtOnceAndUndoRestoresThem()
        {
            // A saved inner box 2 x 2 x 2 around (0,0,6): right face at screen (1115.9,290.6), gizmo pivot at (960,290.6).
            var meta = Scene(Path.Combine(PlayerRun.NewRoot("clip-edit"), "scene"), "{\"clipBox\":{\"type\":\"box\",\"clipType\":\"inner\",\"obb\":[0,6,0,-1,1,1,0,0.70710678,0.70710678,0]}}");
            // The script drags the right face 44.1 px outward, drags the gizmo 20 px right of its
            // pivot, switches to outer and undoes three times. It then drags from 100 px off the
            // pivot along y, drags the left face (804.1, mirroring 1115.9) across past the other
            // side, and resets.
            var output = Run("lccUrl=" + meta, "frames 40", "click ToolBarView/m_ClipTgl", "frames 30",
                "mouse 1115.9 290.6 down", "mouse 1160 290.6", "mouse 1160 290.6 up", "frames 2",
                "mouse 982 290.6 down", "mouse 1002 290.6", "mouse 1002 290.6 up", "frames 2",
                "click ClipView/m_OuterClipTgl", "frames 2",
                "key LeftControl down", "key Z", "key Z", "key Z", "key LeftControl up", "frames 2",
                "mouse 960 390.6 down", "mouse 1140 390.6", "mouse 1140 390.6 up", "frames 2",
                "mouse 804.1 290.6 down", "mouse 1271.8 290.6", "mouse 1271.8 290.6 up", "frames 2",
                "click ClipView/m_ResetBtn", "frames 2", "dump");
            // A face drags as soon as the box shows; a gizmo move reaches the clip in the same step.
            Assert.Contains("centre (0.141, 0.000, 6.000) size (2.283, 2.000, 2.000)", After(output, "mouse 1160 290.6"));
            // The face drag widened the box by 0.283 (2.283 - 2) and moved the centre by half of
            // that, 0.141. The 20 px gizmo drag then shifts the centre on to 0.270 without
            // changing the size.
            Assert.Contains("centre (0.270, 0.000, 6.000) size (2.283", After(output, "mouse 1002 290.6"));
            Assert.Contains("LCCCore: clip Box inside:False centre (0.270", After(output, "click ClipView/m_OuterClipTgl"));
            // Cuts the log from the first key Z echo into one part per Z, each ending at the next
            // input echo. The three undos step back through the outer switch, the gizmo move and
            // the face drag, newest first.
            var undo = output.Substring(output.IndexOf("> key Z")).Split("\n> key Z").Select(u => u.Split("\n> ")[0]).ToArray();
            Assert.Contains("inside:True centre (0.270", undo[0]);
            Assert.Contains("inside:True centre (0.141", undo[1]);
            Assert.Contains("inside:True centre (0.000, 0.000, 6.000) size (2.000, 2.000, 2.000)", undo[2]);
            // Turned 90 degrees about Y, the front face stops short of the back one as it does unturned.
            Assert.Contains("centre (0.995, 0.000, 6.000) size (2.000, 2.000, 0.010) rotation (-0.0, 90.0", After(output, "mouse 1271.8 290.6"));
            // After Reset, the last dump is back at the guide for the first corner of a new box.
            Assert.Contains("m_GuideTmp: Click in the scene to place the first corner.", Dumps(output).Last());
        }

        [Fact]
        public void SpawnPointOutsideTheTurnedBoxIsWarnedAndQuitAsksAfterASave()
        {
            // Spawn at (2,1.6,0), inside the saved box 1 x 2 x 14 around (2,1.6,6) until it is turned 90 degrees.
            var meta = Scene(Path.Combine(PlayerRun.NewRoot("clip-spawn"), "scene"), "{\"spawnPoint\":{\"position\":[2,0,1.6],\"rotation\":[0,0.70710678,0.70710678,0]}," +
                "\"clipBox\":{\"type\":\"box\",\"clipType\":\"inner\",\"obb\":[2,6,1.6,-0.5,1,7,0,0.70710678,0.70710678,0]}}");
            // Drags 180 px right from (960,640), presses OK and confirms. After 110 frames it
            // presses the title bar's exit button, dumps, then cancels on the message box and
            // dumps again.
            var output = Run("lccUrl=" + meta, "frames 40", "click ToolBarView/m_ClipTgl", "frames 30",
                "mouse 960 640 down", "mouse 1140 640", "mouse 1140 640 up", "frames 2", "click ClipView/m_OKBtn", "frames 2", "click MessageBoxView/m_OKbtn",
                "frames 110", "click TitleBarView/m_ExitBtn", "frames 2", "dump", "click MessageBoxView/m_CancelBtn", "frames 2", "dump");
            // The spawn warning is the Chinese line checked here. It is looked for in the log that
            // follows the message box confirmation.
            Assert.Contains("在内裁剪包围盒外了", After(output, "click MessageBoxView/m_OKbtn"));
            var dumps = Dumps(output);
            // Even after that save, exiting asks for confirmation. After Cancel, no message box is
            // left in the next dump.
            Assert.Contains("m_MessageTMP: The clip has unsaved changes. Quit anyway?", dumps[0]);
            Assert.DoesNotContain("MessageBoxView", dumps[1]);
        }

        [Fact]
        public void SaveAsPlyOfAClippedSceneKeepsOnlyTheInsidePoints()
        {
            var root = PlayerRun.NewRoot("clip-ply");
            var meta = Scene(Path.Combine(root, "scene"));
            var target = Path.Combine(root, "out", "cut.ply");
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            // Draw takes three dumps of its own, so the Save as dumps below are dumps[3] and
            // dumps[4]. The answer line supplies the target path.
            var output = Run("lccUrl=" + meta, Draw(300).Concat(SaveInner).Concat(new[]
            {
                "click ToolBarView/m_FileBtn", "click ToolBarView/m_SaveAsMenuItem/m_MenuBtn", "answer " + target, "click ToolBarView/m_PLYMenuItem/m_MenuBtn",
                "frames 30", "dump", "frames 60", "dump",
            }).ToArray());
            var dumps = Dumps(output);
            Assert.Contains("LoadingView/m_TitleTmp: Saving...", dumps[3]);
            Assert.Contains("MessageBoxView/m_PromptTMP: File saved.", dumps[4]);
            // The box spans x 0..1.835, forward 7.153..10.13, up -1..-0.235 (a side under 1 m).
            var bytes = File.ReadAllBytes(target);
            // The data starts at the header end plus the 11 characters of "end_header\n". After it
            // come 12-byte records of three floats, read here with BitConverter.
            int start = System.Text.Encoding.ASCII.GetString(bytes).IndexOf("end_header\n") + 11;
            var kept = Enumerable.Range(0, (bytes.Length - start) / 12)
                .Select(i => new N.Vector3(BitConverter.ToSingle(bytes, start + i * 12), BitConverter.ToSingle(bytes, start + i * 12 + 4), BitConverter.ToSingle(bytes, start + i * 12 + 8)));
            var inside = Grid().Where(p => p.X > 0 && p.X < 1.835f && p.Y > 7.153f && p.Y < 10.13f && p.Z < -0.235f);
            // 4 x values × 3 forward values × 3 up values lie inside the box: the same 36 traced
            // at Grid.
            Assert.Equal(36, inside.Count());
            // Both sides are sorted by x, y, z, so only the set of points counts, not their order
            // in the file.
            Assert.Equal(inside.OrderBy(p => (p.X, p.Y, p.Z)), kept.OrderBy(p => (p.X, p.Y, p.Z)));
            // Reopened, the saved clip applies again and Save as keeps the same points.
            File.Delete(target);
            Run("lccUrl=" + meta, "frames 40", "click ToolBarView/m_FileBtn", "click ToolBarView/m_SaveAsMenuItem/m_MenuBtn", "answer " + target,
                "click ToolBarView/m_PLYMenuItem/m_MenuBtn", "frames 90");
            Assert.Equal(bytes, File.ReadAllBytes(target));
        }

        [Fact]
        public void SaveAsLccRefusesItsOwnFolderAsksOverAnotherAndOpensTheCopy()
        {
            var root = PlayerRun.NewRoot("clip-lcc");
            var dir = Path.Combine(root, "scene");
            // The attrs name thumb.jpg. The thumbnail and a nested assets/marks file are added so
            // the copy can be checked for them.
            var meta = Scene(dir, "{\"thumbnail\":\"thumb.jpg\"}");
            Directory.CreateDirectory(Path.Combine(dir, "assets", "marks"));
            File.WriteAllText(Path.Combine(dir, "assets", "marks", "a.txt"), "asset");
            File.WriteAllText(Path.Combine(dir, "thumb.jpg"), "jpg");
            var target = Path.Combine(root, "copy");
            // The target already holds a meta.lcc, which triggers the overwrite question on the
            // second attempt.
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(target, "meta.lcc"), "{}");
            string[] saveAs = { "click ToolBarView/m_FileBtn", "click ToolBarView/m_SaveAsMenuItem/m_MenuBtn" };
            // The first Save as points at the open scene's own folder and is refused. The second
            // points at copy and asks to overwrite, and after OK and 80 frames the copy is open.
            var output = Run("lccUrl=" + meta, saveAs.Prepend("frames 40").Concat(new[] { "answer " + dir, "click ToolBarView/m_LCCMenuItem/m_MenuBtn", "frames 3", "dump",
                "click MessageBoxView/m_OKbtn" }).Concat(saveAs).Concat(new[] { "answer " + target, "click ToolBarView/m_LCCMenuItem/m_MenuBtn", "frames 3", "dump",
                "click MessageBoxView/m_OKbtn", "frames 80", "dump" }).ToArray());
            var dumps = Dumps(output);
            Assert.Contains("m_MessageTMP: The open scene cannot be overwritten.", dumps[0]);
            Assert.Contains("m_MessageTMP: The file already exists. Overwrite it?", dumps[1]);
            Assert.Contains("m_FullPathTmp: " + Path.Combine(target, "meta.lcc"), dumps[2]);
            // data.bin, the thumbnail and the nested assets file must be copied byte for byte.
            foreach (var file in new[] { "data.bin", "thumb.jpg", Path.Combine("assets", "marks", "a.txt") })
            {
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, file)), File.ReadAllBytes(Path.Combine(target, file)));
            }
            Assert.Equal("thumb.jpg", (string)Attrs(target)["thumbnail"]);
        }

        [Fact]
        public void PlyIsPlacedWithTheGizmoAndLoadsAgainWhereItWasSaved()
        {
            // Points x -1..1, forward 4..6, up -1..1, placed as the scenes are (identity transform in its attrs).
            var dir = PlayerRun.NewRoot("clip-place");
            var ply = Path.Combine(dir, "room.ply");
            // The two ASCII vertices, (-1,4,-1) and (1,6,1), are the opposite corners of the
            // cloud's bounds.
            File.WriteAllText(ply, "ply\nformat ascii 1.0\nelement vertex 2\nproperty float x\nproperty float y\nproperty float z\nend_header\n-1 4 -1\n1 6 1\n");
            Directory.CreateDirectory(Path.Combine(dir, "room_lccdata"));
            // The attrs for room.ply live in room_lccdata, beside it.
            File.WriteAllText(Path.Combine(dir, "room_lccdata", "attrs.lcp"), "{\"transform\":{\"position\":[0,0,0],\"rotation\":[0,0,0,1],\"scale\":[1,1,1]}}");
            // Five metres back a pick meets the cloud's bounds, and the gizmo pivot (its origin) is at screen (960,240.7): 100 pixels are 0.535 m there.
            var output = Run("plyUrl=" + ply, "frames 40", "click MessageBoxView/m_OKbtn", "frames 40", "key S down", "frames 24", "key S up",
                "click ToolBarView/m_ClipTgl", "frames 30", "mouse 960 300 down", "mouse 960 300 up", "click ToolBarView/m_ClipTgl", "frames 10", "click PLYView/m_MoveBtn", "mouse 960 240.7 down", "mouse 1060 240.7", "mouse 1060 240.7 up",
                "click PLYView/m_MoveBtn", "mouse 960 240.7 down", "mouse 1060 240.7", "mouse 1060 240.7 up", "click PLYView/m_ResetBtn",
                "mouse 960 240.7 down", "mouse 1010 240.7", "mouse 1010 240.7 up", "click PLYView/m_RotateBtn", "mouse 1010 240.7 down", "mouse 1070 240.7", "mouse 1070 240.7 up",
                "click PLYView/m_SaveBtn", "frames 2", "dump", "click ToolBarView/m_RecordTgl", "frames 2", "click PLYView/m_MoveBtn");
            // The pick hits the near face of the bounds, at forward 4, printed as z.
            Assert.Contains("get point (0.00, -0.71, 4.00)", output);
            Assert.Contains("MessageBoxView/m_PromptTMP: Data saved.", Dumps(output)[0]);
            // After recording is toggled, the move button finds no object to act on.
            Assert.Contains("! no active object at PLYView/m_MoveBtn", After(output, "frames 2\n> click PLYView/m_MoveBtn"));
            var saved = Attrs(Path.Combine(dir, "room_lccdata"))["transform"];
            // Reset drops the two 100 px moves. The 50 px move after it, at 0.535 m per 100 px,
            // gives 0.2675, matched to two places as 0.267. The rotation that follows leaves the
            // position as it is.
            Assert.Equal(0.267f, (float)saved["position"][0], 2);

            // Loaded again (twice), the camera is back where it stood; the record view hides and restores one editor.
            var again = Run("plyUrl=" + ply, "frames 40", "click MessageBoxView/m_OKbtn", "frames 40", "dump", "type ToolBarView/m_FilePathInputField " + ply,
                "frames 2", "click MessageBoxView/m_OKbtn", "frames 40", "click ToolBarView/m_RecordTgl", "frames 2", "click ToolBarView/m_RecordTgl", "frames 2",
                "click MessageBoxView/m_OKbtn");
            // The first dump of the second run shows the camera 5 m back on -z, where it stood
            // when the data was saved.
            Assert.Contains("camera (0.000, 1.600, -5.000)", Dumps(again)[0]);
            // After the last confirmation, exactly one TransformGizmoEnable:True line is logged.
            Assert.Single(After(again, "click MessageBoxView/m_OKbtn").Split('\n'), l => l == "TransformGizmoEnable:True");
        }
    }
}
