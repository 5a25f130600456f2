/*
 * Runs the player in edit mode on a freshly built transition folder, driving it with scripted
 * input lines, and then checks two things: the transition.lct JSON it saved and the last UI dump
 * in its output. MakeTransition writes the fixture: a master space Hall, a slave space Room, and a
 * separate scene "extra" one folder up. Run joins the script groups in order and launches them.
 * Space reads back one space entry by guid. StartDoor and PlaceLanding are shared steps that
 * create one confirmed door with its landing point, and they must run in that order.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace DordaTra.Tests
{
    public class TransitionTests
    {
        // A start point straight ahead in the master space, named, its landing point placed in the other space, confirmed.
        private static readonly string[] StartDoor =
        {
            "frames 80", "mouse 960 540 down", "mouse 960 540 up", "frames 3", "click TransitionView/m_AddDoorOKBtn",
            "type TransitionView/m_FromDoorNameIf To room", "type TransitionView/m_ToDoorNameIf To hall",
            "click TransitionView/m_SetToSpaceDoorBtn", "frames 60",
        };
        /// <summary>
        /// A click in the other space places the landing point; confirming it raises a message box,
        /// which is dismissed before the editor settles.
        /// </summary>
        private static readonly string[] PlaceLanding =
        {
            "mouse 700 400 down", "mouse 700 400 up", "frames 5", "click TransitionView/m_AddDoorOKBtn",
            "click MessageBoxView/m_OKbtn", "frames 60",
        };
        /// <summary>
        /// Prefix of the first instantiated door item; child control names are appended to it.
        /// </summary>
        private const string Door = "TransitionView/m_DoorRoot/m_DoorItemTemplate(Clone)/";

        /// <summary>A transition folder with the master Hall and the slave Room, and a scene "extra" beside it.</summary>
        private static string MakeTransition(string name)
        {
            var root = PlayerRun.NewRoot(name);
            // The transition lives in "tr" under the root, so the extra scene sits at
            // dir/../extra/meta.lcc, which is how the tests reach it.
            var dir = Path.Combine(root, "tr");
            string lct = "";
            // Each space gets a folder named by its guid, and the tests later expect
            // dir/g-hall/meta.lcc; Hall is the master, Room the slave, and both start with no
            // links.
            foreach (var (guid, title, type) in new[] { ("g-hall", "Hall", "master"), ("g-room", "Room", "slave") })
            {
                PlayerRun.MakeLcc(dir, guid, $"{{\"name\":\"{title}\",\"guid\":\"{guid}\"}}");
                // Every entry begins with a comma, so two spaces build ",{Hall},{Room}".
                lct += $",{{\"type\":\"{type}\",\"guid\":\"{guid}\",\"name\":\"{title}\",\"lccFileName\":\"meta.lcc\",\"links\":[]}}";
            }
            PlayerRun.MakeLcc(root, "extra", "{\"name\":\"Extra\",\"guid\":\"g-extra\"}");
            // Substring(1) drops the leading comma, leaving a valid two-entry array.
            File.WriteAllText(Path.Combine(dir, "transition.lct"), "{\"transitions\":[" + lct.Substring(1) + "]}");
            return dir;
        }

        /// <summary>
        /// The groups run in argument order as one script; English is chosen because the tests
        /// match English message texts.
        /// </summary>
        private static string Run(string dir, params string[][] lines)
            => PlayerRun.Run($"type=edit|transition={dir}|language=English", lines.SelectMany(l => l).ToArray());

        private static JsonElement Space(string dir, string guid)
        {
            // The file is read again on every call, so the result reflects what the run last
            // saved.
            var doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "transition.lct")));
            // With no matching guid this yields a default JsonElement whose ValueKind is
            // Undefined, and the delete test relies on that.
            return doc.RootElement.GetProperty("transitions").EnumerateArray().FirstOrDefault(s => s.GetProperty("guid").GetString() == guid);
        }

        [Fact]
        public void LaunchWithTransitionOpensTheMasterSpace()
        {
            var dir = MakeTransition("transition-launch");
            var dump = PlayerRun.LastDump(Run(dir, new[] { "frames 80", "dump" }));
            // Launching opens the master space, so the scene path shown is Hall's meta.lcc.
            Assert.Contains(dump, l => l.EndsWith("m_FullPathTmp: " + Path.Combine(dir, "g-hall", "meta.lcc")));
            Assert.Contains(dump, l => l.EndsWith("m_spaceNameTmp: Hall"));
            Assert.Contains(dump, l => l.EndsWith("m_spaceNameTmp: Room"));
            // Opening the master also writes a thumbnail into its folder and records the file name
            // in its lct entry.
            Assert.True(File.Exists(Path.Combine(dir, "g-hall", "thumb.jpg")));
            Assert.Equal("thumb.jpg", Space(dir, "g-hall").GetProperty("thumbnail").GetString());
        }

        [Fact]
        public void AddingASpaceCopiesItsFolderAndKeepsALinkBeingConfirmed()
        {
            var dir = MakeTransition("transition-add");
            // An "answer" line is given before the click that asks for a file, supplying the path
            // that click picks.
            var output = Run(dir,
                new[]
                {
                    // A new space picked, then one already added: OK then asks for a space again.
                    "frames 40", "click TransitionView/m_AddSpaceBtn", $"answer {Path.GetFullPath(Path.Combine(dir, "..", "extra", "meta.lcc"))}",
                    "click TransitionView/m_SelectSpacePathBtn", $"answer {Path.Combine(dir, "g-room", "meta.lcc")}",
                    "click TransitionView/m_SelectSpacePathBtn", "frames 2", "dump", "click MessageBoxView/m_OKbtn",
                    "type TransitionView/m_AddSpaceNameIf Twice", "click TransitionView/m_AddSpaceOKBtn", "frames 20", "dump", "click MessageBoxView/m_OKbtn",
                    "click TransitionView/m_AddSpaceCancelBtn",
                },
                StartDoor, PlaceLanding,
                new[]
                {
                    "click TransitionView/m_AddSpaceBtn", "type TransitionView/m_AddSpaceNameIf Extra",
                    $"answer {Path.GetFullPath(Path.Combine(dir, "..", "extra", "meta.lcc"))}", "click TransitionView/m_SelectSpacePathBtn",
                    "click TransitionView/m_AddSpaceOKBtn", "frames 20", "click MessageBoxView/m_OKbtn", "frames 5",
                    "click TransitionView/m_AddTransitionOKBtn", "frames 5", "dump",
                });
            // Picking Room's scene, which is already a space, is refused with this message.
            Assert.Contains("This space has already been added.", output);
            // Split("== dump")[2] is the second dump, taken after OK with a name but no accepted
            // path; the refused pick left the path empty, so the prompt asks for a scene file
            // again.
            Assert.Contains(output.Split("== dump")[2].Split('\n'), l => l.EndsWith("m_MessageTMP: Please choose the scene file of the space."));
            // Adding a space copies the whole scene folder, data.bin included, into a folder named
            // by the new guid.
            Assert.True(File.Exists(Path.Combine(dir, "g-extra", "meta.lcc")) && File.Exists(Path.Combine(dir, "g-extra", "data.bin")));
            var extra = Space(dir, "g-extra");
            Assert.Equal("Extra", extra.GetProperty("name").GetString());
            // A space added to an existing transition joins as a slave.
            Assert.Equal("slave", extra.GetProperty("type").GetString());
            Assert.Contains(PlayerRun.LastDump(output), l => l.EndsWith("m_spaceNameTmp: Extra"));
            // The landing point placed in Room before the space was added is still there, so the link is saved.
            Assert.Equal("g-room", Space(dir, "g-hall").GetProperty("links")[0].GetProperty("to").GetString());
        }

        [Fact]
        public void ADoorIsSavedOnBothSpacesMovesAndJumpsToTheLandingView()
        {
            // The W key steps the camera before the landing point is placed, so the saved landing
            // view differs from the start.
            var dir = MakeTransition("transition-door");
            var output = Run(dir, StartDoor,
                new[] { "key W down", "frames 4", "key W up", "frames 30" },
                PlaceLanding,
                new[]
                {
                    "click TransitionView/m_AddTransitionOKBtn", "frames 10",
                    // Move the door 100 pixels right with the gizmo and save, then start another move and cancel it.
                    $"click {Door}m_DoorBtn", $"click {Door}m_MoveBtn", "frames 2",
                    "mouse 960 540 down", "mouse 1010 540 down", "mouse 1060 540 down", "mouse 1060 540 up", "click TransitionView/m_AddDoorOKBtn",
                    $"click {Door}m_DoorBtn", $"click {Door}m_MoveBtn", "frames 2", "click TransitionView/m_AddDoorCancelBtn",
                    // Viewer: the camera steps 1 m right, the door follows on screen; a click on it jumps.
                    "click ToolBarView/m_TransitionBtn", "frames 5", "key D down", "frames 4", "key D up", "frames 5",
                    "mouse 748 540 down", "mouse 748 540 up", "frames 60", "dump",
                    // The viewer offers no renaming, not even after the jump.
                    "mouse 240 75 down", "mouse 240 75 up", "mouse 240 75 down", "mouse 240 75 up", "frames 2",
                    "type TransitionView/m_BottomRoot/m_SpaceItemRoot/m_SpaceItemTemplate(Clone)/m_SpaceNameIf Renamed", "frames 2",
                    // Back in the editor, the Room item shown offers no delete button.
                    "click ToolBarView/m_TransitionBtn", "frames 40", "mouse 240 100", "mouse 310 140 down", "mouse 310 140 up", "frames 2",
                    "click MessageBoxView/m_OKbtn", "frames 5",
                });
            // The same link must be stored on both spaces, with matching names and positions.
            foreach (var guid in new[] { "g-hall", "g-room" })
            {
                var link = Space(dir, guid).GetProperty("links")[0];
                Assert.Equal("To room", link.GetProperty("fromName").GetString());
                Assert.Equal("To hall", link.GetProperty("toName").GetString());
                // The saved x comes from the confirmed gizmo drag; the cancelled second move must
                // leave it unchanged.
                Assert.Equal(0.32, link.GetProperty("fromPosition")[0].GetDouble(), 2);
                Assert.Equal(1.0, link.GetProperty("toViewPosition")[1].GetDouble(), 3);
            }
            var dump = PlayerRun.LastDump(output);
            // Clicking the door in the viewer loads Room's scene.
            Assert.Contains(dump, l => l.EndsWith("m_FullPathTmp: " + Path.Combine(dir, "g-room", "meta.lcc")));
            // After the jump the camera stands at this pose in Room.
            Assert.Contains("camera (0.000, 1.600, 1.000) (0.000, 0.000, 0.000)", dump);
            // Room shows the return door under its landing name.
            Assert.Contains(dump, l => l.EndsWith("m_DoorNameTMP: To hall"));
            Assert.DoesNotContain("view CaptureView", dump);
            // The rename attempt in the viewer and the delete click in the editor changed nothing:
            // the folder remains and the name is still Room.
            Assert.True(Directory.Exists(Path.Combine(dir, "g-room")));
            Assert.Equal("Room", Space(dir, "g-room").GetProperty("name").GetString());
        }

        [Fact]
        public void DeletingASpaceRemovesItsFolderEntryAndDoors()
        {
            // Hovering reveals the delete button, so the mouse move must come before the click at
            // its position.
            var dir = MakeTransition("transition-delete");
            var output = Run(dir, StartDoor, PlaceLanding,
                new[]
                {
                    "click TransitionView/m_AddTransitionOKBtn", "frames 10",
                    // Hover the Room item (the second) to show its delete button, click it and confirm.
                    "mouse 240 100", "mouse 310 140 down", "mouse 310 140 up", "frames 2", "click MessageBoxView/m_OKbtn", "frames 5", "dump",
                });
            // Deleting removes the space's folder and its lct entry, and clears the link on the
            // Hall side.
            Assert.False(Directory.Exists(Path.Combine(dir, "g-room")));
            Assert.Equal(JsonValueKind.Undefined, Space(dir, "g-room").ValueKind);
            Assert.Equal(0, Space(dir, "g-hall").GetProperty("links").GetArrayLength());
            var dump = PlayerRun.LastDump(output);
            // No door item or Room entry is left in the UI after the deletion.
            Assert.DoesNotContain(dump, l => l.Contains("m_DoorNameTMP") || l.EndsWith("m_spaceNameTmp: Room"));
        }

        [Fact]
        public void ABrokenTransitionOpenedFromTheToolBarShowsItsError()
        {
            var dir = MakeTransition("transition-broken");
            // The lct is truncated into invalid JSON before the player starts.
            File.WriteAllText(Path.Combine(dir, "transition.lct"), "{\"transitions\":[{");
            var extra = Path.GetFullPath(Path.Combine(dir, "..", "extra", "meta.lcc"));
            // Launched on the extra scene instead of a transition, so the transition is opened
            // only through the toolbar's file button.
            var dump = PlayerRun.LastDump(PlayerRun.Run($"type=edit|lccUrl={extra}|language=English",
                new[] { "frames 40", $"answer {Path.Combine(dir, "transition.lct")}", "click ToolBarView/m_OpenFileBtn", "frames 5", "dump" }));
            Assert.Contains(dump, l => l.EndsWith("m_MessageTMP: The linked-space data is invalid."));
            // The invalid data is reported, and the transition view never opens.
            Assert.DoesNotContain("view TransitionView", dump);
        }
    }
}
