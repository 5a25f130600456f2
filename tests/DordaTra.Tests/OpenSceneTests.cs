/*
 * Drives the player through PlayerRun with scripted input lines and checks the text it prints,
 * both in numbered "== dump" sections and in the whole log. The helpers first build scene folders
 * and PLY files on disk. Each test then opens one of them and asserts what the player did: a path
 * typed into the toolbar, a file picked or dropped, a PLY conversion, a .lct transition file, or a
 * tool switch while measuring. Dumps are read by their position in the script, so adding or
 * removing a "dump" line shifts every later index.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace DordaTra.Tests
{
    public class OpenSceneTests
    {
        /// <summary>
        /// Launch arguments shared by the tests, as pipe-separated key=value pairs. Tests that
        /// start on a scene append "|lccUrl=..." to them.
        /// </summary>
        private const string Arg = "type=edit|language=English|apiUrl=http://127.0.0.1:9";

        /// <summary>
        /// ASCII PLY collision mesh: four vertices at z 0 from -5 to 5, forming a 10 by 10 square
        /// split into two triangles. Each face line gives a count of 3 and then the vertex indices.
        /// </summary>
        private const string Mesh = "ply\nformat ascii 1.0\nelement vertex 4\nproperty float x\nproperty float y\nproperty float z\n" +
            "element face 2\nproperty list uchar int vertex_indices\nend_header\n-5 -5 0\n5 -5 0\n5 5 0\n-5 5 0\n3 0 1 2\n3 0 2 3\n";

        /// <summary>A .lcc folder with attrs.lcp (spawn point, collision mesh, poses), optionally with an old collision.bin.</summary>
        private static string Scene(string root, string name, bool oldCollision = false)
        {
            // attrs.lcp points at collision.ply and poses.json, so the scene reports HasCollision
            // and HasPose. The spawn position [1,2,1.5] is expected back in the dumps as "camera
            // (1.000, 1.500, 2.000)", with the last two values in the other order.
            var meta = PlayerRun.MakeLcc(root, name, "{\"version\":\"1.0.1\",\"spawnPoint\":{\"position\":[1,2,1.5],\"rotation\":[0,0,0,1]}," +
                "\"transform\":{\"position\":[0,0,0],\"rotation\":[0,0,0,1],\"scale\":[1,1,1]}," +
                "\"collider\":{\"simpleMesh\":{\"type\":\"ply\",\"path\":\"collision.ply\"}},\"poses\":{\"path\":\"poses.json\"}}");
            // MakeLcc returns the meta file's path, and the attrs paths are relative to it. The
            // mesh and poses are therefore written into that same folder.
            var dir = Path.GetDirectoryName(meta);
            File.WriteAllText(Path.Combine(dir, "collision.ply"), Mesh);
            File.WriteAllText(Path.Combine(dir, "poses.json"), "{\"poses\":[{\"ts\":0,\"T\":[0,0,1],\"R\":[0,0,0,1]}]}");
            // The old-style collision file holds the same mesh text. Its presence is what the
            // upgrade test expects to trigger the "Upgrade" message box.
            if (oldCollision) File.WriteAllText(Path.Combine(dir, "collision.bin"), Mesh);
            return meta;
        }

        /// <summary>
        /// Writes a binary little-endian PLY with two vertices, (-5,-1,-5) and (5,3,5), and returns
        /// its path. The header goes through GetBytes because BinaryWriter.Write(string) would add
        /// a length prefix. Write(float) emits the 4 little-endian bytes per coordinate that the
        /// header declares.
        /// </summary>
        private static string Ply(string root, string fileName)
        {
            var path = Path.Combine(root, fileName);
            // The using declaration closes the stream when the method returns, so the file is
            // complete before the player reads it.
            using var w = new BinaryWriter(File.Create(path));
            w.Write(System.Text.Encoding.ASCII.GetBytes("ply\nformat binary_little_endian 1.0\nelement vertex 2\nproperty float x\nproperty float y\nproperty float z\nend_header\n"));
            foreach (var v in new[] { -5f, -1f, -5f, 5f, 3f, 5f }) w.Write(v);
            return path;
        }

        /// <summary>
        /// Returns the lines of the dump at the given index, counting from 0. "(?m)^" splits only
        /// where "== dump" starts a line, and Skip(index + 1) drops the text before the first dump.
        /// Text after "== end" is cut off, and trailing '\r' is trimmed for Windows line ends.
        /// Asking for a dump past the last one throws from First().
        /// </summary>
        private static string[] Dump(string output, int index) =>
            Regex.Split(output, "(?m)^== dump").Skip(index + 1).First().Split("== end")[0].Split('\n').Select(l => l.TrimEnd('\r')).ToArray();

        [Fact]
        public void PathBoxOpensTheSceneAtItsSpawnPoint()
        {
            // The player starts on "first", and "scene" is then typed into the path box. This
            // checks that opening replaces an already loaded scene.
            var root = PlayerRun.NewRoot("open-path");
            var first = PlayerRun.MakeLcc(root, "first");
            var meta = Scene(root, "scene");
            var output = PlayerRun.Run($"{Arg}|lccUrl={first}", new[]
            {
                "frames 40", "click ToolBarView/m_PointcloudTgl", $"type ToolBarView/m_FilePathInputField {meta}", "frames 3", "dump", "frames 30",
                "click ToolBarView/m_RelocateBtn", "click ToolBarView/m_LocateBtn", "click ToolBarView/m_CancelLocateBtn", "click ToolBarView/m_PathConfirmBtn", "frames 30", "dump",
            });
            // Dump 0 is taken only 3 frames after typing, so the loading view must still be
            // showing its progress text.
            Assert.Contains(Dump(output, 0), l => l.StartsWith("  LoadingView/m_ProgressTmp: "));
            var dump = PlayerRun.LastDump(output);
            Assert.DoesNotContain("view LoadingView", dump);
            Assert.Contains(dump, l => l.EndsWith("m_FullPathTmp: " + meta));
            // After relocating and confirming, the camera stands on the spawn point from
            // attrs.lcp, not on wherever it had been moved.
            Assert.Contains(dump, l => l.StartsWith("camera (1.000, 1.500, 2.000)"));
            Assert.Contains("SetMaxSplats:9000000", output);
            Assert.Contains("HasPose:True", output);
            Assert.Contains("HasCollision:True", output);
            Assert.Contains($"LCCCore: load {meta} (RM_SPLAT)", output);
            // The path is escaped because it contains dots and separators that are regex
            // metacharacters. Exactly two loads of the typed scene must be logged over the whole
            // script.
            Assert.Equal(2, Regex.Matches(output, "Load LCC Path:" + Regex.Escape(meta)).Count);
        }

        [Fact]
        public void BadPathsShowTheirTextsAndAnIncompleteSceneKeepsTheStartScreen()
        {
            var root = PlayerRun.NewRoot("open-bad");
            // The "broken" scene loses its data.bin, which makes it the incomplete scene that must
            // not leave the start screen.
            var meta = PlayerRun.MakeLcc(root, "scene");
            var broken = PlayerRun.MakeLcc(root, "broken");
            File.Delete(Path.Combine(Path.GetDirectoryName(broken), "data.bin"));
            // Each "answer" line comes before the click that asks for a file. An empty "type" line
            // clears the path box.
            var output = PlayerRun.Run(Arg, new[]
            {
                "frames 20", $"answer {broken}", "click StartupView/m_SelectBtn", "frames 5", "dump",
                $"answer {meta}", "click StartupView/m_SelectBtn", "frames 30",
                "type ToolBarView/m_FilePathInputField", "dump",
                "type ToolBarView/m_FilePathInputField /tmp/scene/meta.lcc", "dump",
                $"type ToolBarView/m_FilePathInputField {Path.Combine(root, "scene", "data.bin")}", "dump",
            });
            // Dump 0 follows picking the broken scene. The start view must still be up, with no
            // toolbar.
            Assert.Contains("view StartupView", Dump(output, 0));
            Assert.DoesNotContain("view ToolBarView", Dump(output, 0));
            Assert.Contains("  ToolBarView/m_ErrorMsgTMP: The file path is empty.", Dump(output, 1));
            Assert.Contains("  ToolBarView/m_ErrorMsgTMP: The file path is invalid.", Dump(output, 2));
            Assert.Contains("  ToolBarView/m_ErrorMsgTMP: Only .lcc, .ply and .lct files can be opened.", Dump(output, 3));
            // None of the three rejected paths replaces the loaded scene, so the full path still
            // shows meta.
            Assert.Contains(Dump(output, 3), l => l.EndsWith("m_FullPathTmp: " + meta));
        }

        [Fact]
        public void CollisionUpgradeIsAskedAndBothAnswersLoad()
        {
            var root = PlayerRun.NewRoot("open-upgrade");
            // Both scenes carry the old collision file, so both prompt for an upgrade. The first
            // is declined and the second accepted.
            var declined = Scene(root, "declined", true);
            var upgraded = Scene(root, "upgraded", true);
            var output = PlayerRun.Run(Arg, new[]
            {
                "frames 20", $"drop {declined}", "frames 2", "dump", "click MessageBoxView/m_CancelBtn", "frames 30", "dump",
                $"type ToolBarView/m_FilePathInputField {upgraded}", "frames 2", "click MessageBoxView/m_OKbtn", "frames 30", "dump",
            });
            Assert.Contains("  MessageBoxView/m_TitleTMP: Upgrade", Dump(output, 0));
            Assert.Contains(Dump(output, 1), l => l.EndsWith("m_FullPathTmp: " + declined));
            Assert.Contains(Dump(output, 2), l => l.EndsWith("m_FullPathTmp: " + upgraded));
            Assert.Contains(Dump(output, 2), l => l.StartsWith("camera (1.000, 1.500, 2.000)"));
            // Declining still loads the scene but writes no collision.lci. Accepting writes it
            // beside meta.lcc.
            Assert.False(File.Exists(Path.Combine(root, "declined", "collision.lci")));
            Assert.True(File.Exists(Path.Combine(root, "upgraded", "collision.lci")));
        }

        [Fact]
        public void PlyIsAskedThenGetsItsDataFolderAndLctOpensTheMasterSpace()
        {
            var root = PlayerRun.NewRoot("open-ply");
            var ply = Ply(root, "cloud.ply");
            // The upper-case name checks that the .PLY extension is matched without regard to
            // case.
            var upper = Ply(root, "UPPER.PLY");
            var lct = Path.Combine(root, "linked", "transition.lct");
            // Scene creates linked/m1, so it must run before the .lct file is written into
            // "linked". WriteAllText does not create missing folders.
            Scene(Path.Combine(root, "linked"), "m1");
            // The transition's guid "m1" and lccFileName resolve to linked/m1/meta.lcc, which the
            // last dump expects as the opened path.
            File.WriteAllText(lct, "{\"transitions\":[{\"type\":\"master\",\"guid\":\"m1\",\"name\":\"Hall\",\"lccFileName\":\"meta.lcc\"}]}");
            var output = PlayerRun.Run(Arg, new[]
            {
                "frames 20", $"answer {ply}", "click StartupView/m_SelectBtn", "frames 2", "dump", "click MessageBoxView/m_OKbtn", "frames 80", "dump",
                $"type ToolBarView/m_FilePathInputField {upper}", "frames 80",
                $"answer {ply}", "click ToolBarView/m_OpenFileBtn", "frames 2", "click MessageBoxView/m_CancelBtn", "frames 20", "dump",
                $"answer {lct}", "click ToolBarView/m_OpenFileBtn", "frames 40", "dump",
            });
            Assert.Contains("  MessageBoxView/m_OKTmp: Continue", Dump(output, 0));
            // While the Continue prompt is up, nothing has loaded yet, so no full path is shown.
            Assert.DoesNotContain(Dump(output, 0), l => l.Contains("m_FullPathTmp"));
            Assert.Contains(Dump(output, 1), l => l.EndsWith("m_FullPathTmp: " + ply));
            foreach (var name in new[] { "cloud", "UPPER" })
            {
                // Each converted PLY gets a sibling "<name>_lccdata" folder holding a generated
                // attrs.lcp and a thumbnail.
                var attrs = File.ReadAllText(Path.Combine(root, name + "_lccdata", "attrs.lcp"));
                // The pattern is 8 hex digits, a dash, and 27 hex digits or dashes: 36 characters,
                // the length of a lower-case GUID string.
                Assert.Matches("\"guid\":\"[0-9a-f]{8}-[0-9a-f-]{27}\"", attrs);
                Assert.Contains("\"thumbnail\":\"thumb.jpg\"", attrs);
                Assert.True(File.Exists(Path.Combine(root, name + "_lccdata", "thumb.jpg")));
            }
            // Cancelling the PLY prompt opened from the toolbar must not start the capture view.
            Assert.DoesNotContain("view CaptureView", Dump(output, 2));
            var dump = PlayerRun.LastDump(output);
            Assert.Contains("view TransitionView", dump);
            Assert.Contains(dump, l => l.EndsWith("m_spaceNameTmp: Hall"));
            Assert.Contains(dump, l => l.EndsWith("m_FullPathTmp: " + Path.Combine(root, "linked", "m1", "meta.lcc")));
            Assert.Contains(dump, l => l.StartsWith("camera (1.000, 1.500, 2.000)"));
        }

        [Fact]
        public void AnotherToolWhileMeasuringAsksFirstAndRunsAfterTheAnswer()
        {
            var root = PlayerRun.NewRoot("open-tools");
            var meta = Scene(root, "scene");
            var persist = Path.Combine(root, "persist");
            // The persist folder is passed to both runs in this test, so the second run starts
            // from what the first left there.
            var output = PlayerRun.Run($"{Arg}|lccUrl={meta}", new[]
            {
                "frames 40", "click ToolBarView/m_MeatureBtn", "frames 30", "click ToolBarView/m_MarkTgl", "frames 2", "dump",
                "key Escape", "frames 2", "dump", "click ToolBarView/m_MarkTgl", "frames 2", "key Return", "frames 30", "dump",
                "answer", "click ToolBarView/m_FileBtn", "click ToolBarView/m_SaveAsMenuItem/m_MenuBtn", "click ToolBarView/m_PLYMenuItem/m_MenuBtn", "frames 2", "dump", "key Return", "frames 2",
                "click ToolBarView/m_CopyBtn", "frames 2", "dump",
            }, persist);
            // Choosing the mark tool while measuring asks first. Escape declines and keeps
            // measuring; Return on the second try switches to marking.
            Assert.Contains("  MessageBoxView/m_TitleTMP: Quit measuring", Dump(output, 0));
            Assert.Contains("view MeasureView", Dump(output, 1));
            Assert.DoesNotContain("view MarkView", Dump(output, 1));
            Assert.Contains("view MarkView", Dump(output, 2));
            Assert.DoesNotContain("view MeasureView", Dump(output, 2));
            Assert.Contains("  MessageBoxView/m_TitleTMP: Quit marking", Dump(output, 3));
            // Both positions are found by the script lines echoed with "> ". The save dialog must
            // be logged only after Return answers the "Quit marking" prompt, not while it is open.
            int asked = output.IndexOf("> click ToolBarView/m_PLYMenuItem"), answered = output.IndexOf("> key Return", asked);
            Assert.DoesNotContain("[SFB] Save file", output.Substring(asked, answered - asked));
            Assert.Contains("[SFB] Save file", output.Substring(answered));
            Assert.Contains("  MessageBoxView/m_PromptTMP: Copied to the clipboard.", Dump(output, 4));
            Assert.DoesNotContain("[Exception]", output);
            // A second run with the same persist folder. Clicking the help panel there reports
            // that it is not active.
            Assert.Contains("! no active object at ToolBarView/m_HelpPanel", PlayerRun.Run($"{Arg}|lccUrl={meta}", new[] { "frames 40", "click ToolBarView/m_HelpPanel" }, persist));
        }
    }
}
