/*
 * End-to-end camera tests. Each one builds a scene folder with PlayerRun, feeds the player a
 * newline-separated script of frames, key, mouse, click and dump lines, and checks the text it
 * prints. Poses pulls the camera or role lines out of every dump in order, so cam[i] belongs to
 * the i-th dump that prints a camera line, and Near compares them with a 0.05 tolerance.
 * SceneWithFloor adds a floor collision mesh for the tests that need collision or need to walk off
 * the floor. Some tests read back attrs.lcp or config.ini afterwards, and a later Run starts from
 * what an earlier one saved.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace DordaTra.Tests
{
    public class CameraTests
    {
        /// <summary>
        /// An ASCII PLY with four vertices at z 0 (x -1..3, y -1..1) and two triangles, 0-1-2 and
        /// 0-2-3, which share the diagonal from vertex 0 to vertex 2. Each face line starts with
        /// its vertex count, 3.
        /// </summary>
        private const string Floor = "ply\nformat ascii 1.0\nelement vertex 4\nproperty float x\nproperty float y\nproperty float z\n" +
            "element face 2\nproperty list uchar int vertex_indices\nend_header\n-1 -1 0\n3 -1 0\n3 1 0\n-1 1 0\n3 0 1 2\n3 0 2 3\n";

        /// <summary>A scene whose attrs.lcp names a 4x2 floor quad (right-handed Z-up, x -1..3, z = 0) as its collision mesh.</summary>
        private static string SceneWithFloor(string name)
        {
            // The attrs name the mesh only by its bare file name, so floor.ply is written into the
            // folder of the returned meta file, the same folder attrs.lcp is read from below.
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot(name), attrs: "{\"collider\":{\"simpleMesh\":{\"type\":\"ply\",\"path\":\"floor.ply\"}}}");
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(meta), "floor.ply"), Floor);
            return meta;
        }

        /// <summary>
        /// Splits the script on newlines, one input line each, and splits the printed text into
        /// lines. keepConfig is passed through so that a run can start from the config.ini an
        /// earlier run wrote, as the settings test does.
        /// </summary>
        private static string[] Run(string meta, string input, bool keepConfig = false)
            => PlayerRun.Run($"type=edit|lccUrl={meta}|language=English|apiUrl=http://127.0.0.1:9", input.Split('\n'), keepConfig: keepConfig).Split('\n');

        /// <summary>Position and euler angles of the camera (or "role") line of every dump, in order.</summary>
        private static float[][] Poses(string[] output, string what = "camera")
            => output.Where(l => l.StartsWith(what + " (")).Select(l => l.Substring(what.Length)
                .Split(new[] { ' ', '(', ')', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToArray();

        /// <summary>
        /// Checks only as many components as are expected. Three values compare the position alone,
        /// and five add pitch and yaw. Angles are compared without wrapping, so a pitch of 6
        /// degrees up must be given as 354, not -6.
        /// </summary>
        private static void Near(float[] pose, params float[] expected)
        {
            for (int i = 0; i < expected.Length; i++) Assert.True(Math.Abs(pose[i] - expected[i]) < 0.05f, $"{string.Join(",", pose)} != {string.Join(",", expected)}");
        }

        [Fact]
        public void EachPerspectiveMovesTheCameraOnInput()
        {
            // The script takes six dumps: after W, after D and F, after switching to the orbit
            // rig, after the 200 px drag to the right, and two in avatar mode, before and after
            // walking back with S. The avatar dumps are also read for their role lines.
            var output = Run(SceneWithFloor("cam-rigs"), "frames 40\nkey W down\nframes 3\nkey W up\ndump\nkey D down\nframes 10\nkey D up\nkey F down\nframes 20\nkey F up\ndump\n" +
                "click ToolBarView/m_PerspectiveBtn\nclick ToolBarView/m_PivotModeBtn\nframes 100\ndump\n" +
                "mouse 960 540 down\nmouse 1060 540\nmouse 1160 540\nmouse 1160 540 up\nframes 100\ndump\n" +
                "click ToolBarView/m_PerspectiveBtn\nclick ToolBarView/m_AvatarBtn\nframes 120\ndump\nkey S down\nframes 25\nkey S up\nframes 5\ndump");
            var cam = Poses(output);
            Near(cam[0], 0, 1.6f, 0.8f, 0, 0);                 // W for 4 frames at 10/s
            Near(cam[1], 2.2f, 0.2f, 0.8f);                    // D, then F stops 0.2 above the floor (collision)
            Near(cam[2], 2.2f, 0.2f, 0.8f, 0, 0);              // the orbit rig takes over where the camera was
            // cam[3][4] is the yaw after the 200 px drag. It must fall strictly between 30 and 50
            // degrees.
            Assert.True(cam[3][4] > 30 && cam[3][4] < 50, "the drag turns the orbit around its pivot 1 ahead");
            // Measures the horizontal (x, z) distance from the pivot. The camera stood at (2.2,
            // 0.2, 0.8) looking along +z, so the pivot 1 ahead is at x 2.2, z 1.8. After any turn
            // about that pivot the camera must still be 1 away, within 0.05.
            Near(new[] { (float)Math.Sqrt((cam[3][0] - 2.2f) * (cam[3][0] - 2.2f) + (cam[3][2] - 1.8f) * (cam[3][2] - 1.8f)) }, 1);
            Assert.Contains(output, l => l.EndsWith("m_RelocateHintTmp: Reset center point"));
            var role = Poses(output, "role");
            Near(role[0], 0, 0, 0);
            Near(role[1], 0, 0, 0.52f, 0, 0);                  // S walks back towards the camera at 1 m/s
            Near(cam[4], 0, 2.5f, 3);                          // the free look follows from its middle orbit
            Assert.Contains(output, l => l.EndsWith("m_RelocateHintTmp: Relocate"));
        }

        [Fact]
        public void SixDirectionViewsAndOrbitPitchKeepTheirAngles()
        {
            // This scene comes from MakeLcc without attrs, so it has no floor. The first drag,
            // with a trailing 2 on its down and up lines, moves the pointer 20 px down before the
            // switch to the orbit rig.
            var output = Run(PlayerRun.MakeLcc(PlayerRun.NewRoot("cam-six")), "frames 40\nmouse 960 540 down 2\nmouse 960 560\nmouse 960 560 up 2\n" +
                "click ToolBarView/m_PerspectiveBtn\nclick ToolBarView/m_PivotModeBtn\nframes 100\ndump\n" +
                "mouse 1800 160\nmouse 1800 160 down\nmouse 1800 160 up\nframes 60\ndump\nmouse 1760 120\nmouse 1760 120 down\nmouse 1760 120 up\nframes 60\ndump\n" +
                "mouse 960 540\nmouse 960 540 down\nmouse 960 440\nmouse 960 440 up\nframes 60\ndump\nclick ToolBarView/m_RelocateBtn\nframes 60\ndump");
            // Five dumps, in order: after switching to the orbit, after the clicks at (1800,160)
            // and at (1760,120), after a 100 px drag through the middle of the screen, and after
            // the relocate button. cam[2] is checked on four values, so its yaw is left open.
            var cam = Poses(output);
            Near(cam[0], 0, 1.6f, 0, 354, 0);                   // a view pitched 6 degrees up stays so in orbit
            Near(cam[1], -1, 1.705f, 0.995f, 0, 90);            // boll_x: looking along +x at the pivot
            Near(cam[2], 0, 0.705f, 0.995f, 270);               // boll_y_gray: looking straight up
            Near(cam[3], 0, 0.765f, 0.653f, 290);                // the orbit still turns after a six-direction view
            Near(cam[4], 0, 0.911f, 0.587f, 65.59f);            // centre point: looking at the bounds centre (0,0,1), 1 ahead
        }

        [Fact]
        public void AvatarKeepsItsToolsOffAndReturnsWhenOffTheFloor()
        {
            // In avatar mode the script tries relocate, locate and cancel, then a publish
            // confirmed on the message box, then the measure button and the mark toggle. After
            // that it walks forward with W for 80 frames and waits 120 more.
            var output = Run(SceneWithFloor("cam-avatar"), "frames 40\nclick ToolBarView/m_PerspectiveBtn\nclick ToolBarView/m_AvatarBtn\nframes 100\n" +
                "click ToolBarView/m_RelocateBtn\nclick ToolBarView/m_LocateBtn\nclick ToolBarView/m_CancelLocateBtn\n" +
                "click ToolBarView/m_PublishBtn\nclick MessageBoxView/m_OKbtn\nframes 50\nclick ToolBarView/m_MeatureBtn\nclick ToolBarView/m_MarkTgl\nframes 2\ndump\n" +
                "key W down\nframes 80\nkey W up\ndump\nframes 120\ndump");
            // The publish is still attempted: the log must carry a PublishResponseHandler line
            // with 500.
            Assert.Contains(output, l => l.Contains("PublishResponseHandler:500"));
            // Neither the measure view nor the mark view may open while the avatar is active.
            Assert.DoesNotContain(output, l => l == "view MeasureView" || l == "view MarkView");
            // role[1] is taken after the W walk and role[2] after the 120 further frames, so the
            // return to the born point must happen within those frames.
            var role = Poses(output, "role");
            Near(role[1], 0, 0, -1.62f);                        // walked off the floor
            Near(role[2], 0, 0, 0);                             // 2 s off the ground: back at the born point
        }

        /// <summary>
        /// Builds two click lines, the perspective button and then the button m_{name}Btn. It ends
        /// in a newline so calls can be concatenated straight into a script. Mode("Avatar") gives
        /// the same clicks the first test writes out by hand.
        /// </summary>
        private static string Mode(string name) => $"click ToolBarView/m_PerspectiveBtn\nclick ToolBarView/m_{name}Btn\n";

        [Fact]
        public void ModeSwitchesDuringABlendLeaveTheNewModeInControlAndTheAvatarStartsWhereItStands()
        {
            // Avatar is left for SelfMode after only 5 frames, while its blend is still running.
            // Later the avatar runs 120 frames, then SelfMode runs 10 frames before PivotMode, so
            // the orbit also starts from a mode that was left soon after it was entered.
            var output = Run(SceneWithFloor("cam-blend"), "frames 40\n" + Mode("Avatar") + "frames 5\n" + Mode("SelfMode") + "frames 150\nkey W down\nframes 10\nkey W up\ndump\n" +
                Mode("Avatar") + "frames 120\n" + Mode("SelfMode") + "frames 10\n" + Mode("PivotMode") + "frames 150\ndump\n" +
                "mouse 960 540 down\nmouse 1060 540\nmouse 1160 540\nmouse 1160 540 up\nframes 100\ndump");
            var cam = Poses(output);
            Near(cam[0], 0, 1.6f, 2.2f, 0, 0);                 // left mid-blend: back at the free-fly pose, and W flies
            // cam[1] is the orbit after its 150 frames and cam[2] the orbit after the 200 px drag.
            // Their yaws must differ by more than 30 degrees.
            Assert.True(Math.Abs(cam[2][4] - cam[1][4]) > 30, "the orbit turns after leaving a blend back to free-fly");
            // The role is at [0,0,5] in the Z-up attrs, 5 above the origin. These attrs name no
            // collision mesh, and the dumped role must still be at height 5 after 30 frames in
            // avatar mode.
            var high = PlayerRun.MakeLcc(PlayerRun.NewRoot("cam-high"), attrs: "{\"role\":{\"position\":[0,0,5],\"rotation\":[0,0,0,1],\"cameraPosition\":[0,-3,6],\"cameraRotation\":[0,0,0,1]}}");
            Near(Poses(Run(high, "frames 40\n" + Mode("Avatar") + "frames 30\ndump"), "role")[0], 0, 5, 0);   // airborne above the origin, not dropped to it
        }

        [Fact]
        public void LocatedSpawnPointIsSavedAndTheSceneStartsThere()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("cam-spawn"));
            // Flies forward with W for 20 frames and turns with a 40 px drag. It then relocates,
            // locates and confirms the spawn point, and walks back with S. The last lines relocate
            // to the saved point again.
            var output = Run(meta, "frames 40\nkey W down\nframes 20\nkey W up\nmouse 960 540 down 2\nmouse 1000 540\nmouse 1000 540 up 2\n" +
                "click ToolBarView/m_RelocateBtn\nclick ToolBarView/m_LocateBtn\nclick ToolBarView/m_LocateSureBtn\nclick MessageBoxView/m_OKbtn\n" +
                "key S down\nframes 20\nkey S up\ndump\nclick ToolBarView/m_RelocateBtn\nclick ToolBarView/m_RelocateSubBtn\nframes 2\ndump");
            var cam = Poses(output);
            // cam[0] is taken after S, so its z must be below 1, away from the 4.2 just saved.
            Assert.True(cam[0][2] < 1, "moved away");
            Near(cam[1], 0, 1.6f, 4.2f, 0, 12);
            var attrs = File.ReadAllText(Path.Combine(Path.GetDirectoryName(meta), "attrs.lcp"));
            // The spawn point is dumped as (0, 1.6, 4.2) but stored as [0.0, 4.2, ...]: the dump's
            // z lands in the second slot.
            Assert.Contains("\"spawnPoint\":{\"position\":[0.0,4.2", attrs);   // right-handed Z-up: x, forward, up
            // A fresh run, with keepConfig left false, must start at the saved pose.
            Near(Poses(Run(meta, "frames 40\ndump"))[0], 0, 1.6f, 4.2f, 0, 12);
        }

        [Fact]
        public void SettingsAreSavedAndReadBackAfterARestart()
        {
            // poses.json holds two poses, given only by their T values, for the acquisition
            // trajectory that is turned on later.
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("cam-settings"), attrs: "{\"poses\":{\"path\":\"poses.json\"}}");
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(meta), "poses.json"), "{\"poses\":[{\"T\":[0,0,1]},{\"T\":[1,0,1]}]}");
            // Clicks two points in the settings panel, turns on m_GridPlaneTgl and m_UltraTgl,
            // picks imperial units and tries the collision toggle. It then confirms the message
            // box and turns on the acquisition trajectory.
            var output = Run(meta, "frames 40\nclick ToolBarView/m_SettingsTgl\nmouse 1710 800 down\nmouse 1710 800 up\nmouse 1610 740 down\nmouse 1610 740 up\n" +
                "click ToolBarView/m_GridPlaneTgl\nclick ToolBarView/m_UltraTgl\nframes 20\nclick ToolBarView/m_ImperialBtn\n" +
                "click ToolBarView/m_CollisionTgl\nframes 2\ndump\nclick MessageBoxView/m_OKbtn\nclick ToolBarView/m_AcquisitionTrajectoryTgl\nframes 2\ndump");
            // This scene's attrs name no collider, so the collision toggle only brings up the
            // no-collision-file message.
            Assert.Contains(output, l => l.EndsWith("m_MessageTMP: This scene has no collision file."));
            Assert.Contains("SetAcquisitionTrajectory True", output);
            // No stack trace through AppMgr.DrawPoses may appear once the trajectory is shown.
            Assert.DoesNotContain(output, l => l.Contains("at DordaTra.LCC.App.AppMgr.DrawPoses"));
            Assert.Contains("SetMaxSplats:13500000", output);
            Assert.DoesNotContain("  ToolBarView/m_ToolBarSettingsPanel/m_BalanceTgl [on]", output);
            var config = File.ReadAllText(Path.Combine(PlayerRun.Bin, "config.ini"));
            // config.ini sits in PlayerRun.Bin and holds the settings as JSON. These checks match
            // exact substrings, so key order and number format both matter.
            Assert.Contains("\"isCollision\":false,\"showGridPlane\":true,\"acquisitionTrajectory\":true,\"translationSpeed\":0.25,\"movingSpeed\":0.75", config);
            Assert.Contains("\"renderQuality\":2,\"measurementUnitType\":2,\"measurementUnitCategory\":3", config);
            // keepConfig: true lets this second run read the config.ini just written. The drag
            // whose down and up lines end in 1 moves 20 px to the right.
            output = Run(meta, "frames 40\nclick ToolBarView/m_SettingsTgl\nframes 2\ndump\nmouse 960 540 down 1\nmouse 980 540\nmouse 980 540 up 1\ndump", keepConfig: true);
            Near(Poses(output).Last(), -0.5f, 1.6f, 0);         // a 20 px pan at the saved speed 0.25
            // LastDump takes the final dump of the joined output, the one after the pan, whose
            // panel lines show the restored settings.
            var dump = PlayerRun.LastDump(string.Join("\n", output));
            Assert.Contains("  ToolBarView/m_ToolBarSettingsPanel/m_GridPlaneTgl [on]", dump);
            Assert.Contains("  ToolBarView/m_ToolBarSettingsPanel/m_UltraTgl [on]", dump);
            Assert.Contains("  ToolBarView/m_ToolBarSettingsPanel/m_MoveSpeedSlider [slider]: 0.75", dump);
            // The collision toggle does not appear at all in this scene's settings panel.
            Assert.DoesNotContain(dump, l => l.Contains("m_CollisionTgl"));
        }

        [Fact]
        public void CollisionStaysOffWhileClippingAndAfterARecording()
        {
            // Turns recording on, waits two frames, turns it off and confirms the message box. It
            // is used twice below.
            const string record = "click ToolBarView/m_RecordTgl\nframes 2\nclick ToolBarView/m_RecordTgl\nclick MessageBoxView/m_OKbtn\nframes 2\n";
            // Order: clip on, collision clicked while clipping, dump, clip off, one recording,
            // collision clicked again, a second recording, then F for 30 frames over the floor.
            var output = Run(SceneWithFloor("cam-collision"), "frames 40\nclick ToolBarView/m_ClipTgl\nframes 2\nclick ToolBarView/m_SettingsTgl\n" +
                "click ToolBarView/m_CollisionTgl\nframes 2\ndump\nclick ToolBarView/m_ClipTgl\nframes 2\n" + record +
                "click ToolBarView/m_SettingsTgl\nclick ToolBarView/m_CollisionTgl\n" + record + "key F down\nframes 30\nkey F up\ndump");
            Assert.Contains("  ToolBarView/m_ToolBarSettingsPanel/m_CollisionTgl [on]", output);
            // Recording turns collision off and back on; the user's later switch-off holds through the next recording.
            Assert.Equal(new[] { "False", "True", "False" }, output.Where(l => l.StartsWith("SetCollision ")).Select(l => l.Substring(13)));
            // With collision off at the end, flying with F for 30 frames takes the camera below
            // the floor at height 0.
            Assert.True(Poses(output).Last()[1] < 0, "the camera sinks through the floor");
        }
    }
}
