/*
 * Drives the mark tool in the player: adding a mark with a title and an image, the title and
 * file-size limits, refusal of empty marks, deletion together with its files, and flying the
 * camera to a mark's stored pose. Each test writes a scene, sometimes with marks already in its
 * attrs.lcp, and runs a script through Run, which opens the marks first. It then checks the
 * message texts in the dumps and the marks saved back to attrs.lcp.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DordaTra.Tests
{
    public class MarkTests
    {
        // A 2x2 red PNG.
        private static readonly byte[] Png =
        {
            137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 2, 0, 0, 0, 2, 8, 2, 0, 0, 0, 253, 212, 154,
            115, 0, 0, 0, 16, 73, 68, 65, 84, 120, 156, 99, 248, 207, 192, 0, 68, 12, 16, 10, 0, 31, 238, 3, 253, 139, 95, 20,
            212, 0, 0, 0, 0, 73, 69, 78, 68, 174, 66, 96, 130
        };

        /// <summary>
        /// The refusal text shown both when adding and when editing a mark that has neither a title
        /// nor a description.
        /// </summary>
        private const string EmptyMessage = "MessageBoxView/m_MessageTMP: Please enter a title or a description.";

        [Fact]
        public void AddingAMarkWithTitleAndImageSavesItAndAReloadShowsItsPin()
        {
            var root = PlayerRun.NewRoot("mark-add");
            var meta = PlayerRun.MakeLcc(root);
            var png = Path.Combine(root, "pic.png");
            File.WriteAllBytes(png, Png);
            // The click at the screen centre places the mark on the wall 3 m ahead, and the title
            // is typed with surrounding blanks. The answer line comes before the media click so
            // the file picker it opens receives the png's path.
            Run(meta, "mouse 960 540 down", "mouse 960 540 up", "frames 3", "type MarkView/m_TitleInputField  My mark ",
                "answer " + png, "click MarkView/m_AddMediaBtn", "frames 3", "click MarkView/m_OKBtn", "frames 3");

            var mark = Marks(meta).Single();
            Assert.Equal("My mark", (string)mark["title"]);
            // Positions are stored in LCC space as (x, z, y). The wall point (0, 1.6, 3) is kept
            // as (0, 3, 1.6) and the camera at (0, 1.6, 0) as (0, 0, 1.6); rounding to three
            // places absorbs float noise.
            Assert.Equal(new[] { 0f, 3f, 1.6f }, mark["markPosition"].Select(v => (float)System.Math.Round((float)v, 3)));
            Assert.Equal(new[] { 0f, 0f, 1.6f }, mark["viewPosition"].Select(v => (float)System.Math.Round((float)v, 3)));
            var path = (string)mark["medias"][0]["path"];
            // The copied image gets a new name under assets/images with a 36-character GUID-form
            // suffix, and its bytes must equal the source.
            Assert.Matches(@"^assets/images/1_[0-9a-f-]{36}\.png$", path);
            Assert.Equal(Png, File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(meta), path)));

            // A second run on the same scene reads attrs.lcp back, so the pin's title proves the
            // save round-trips.
            var dump = PlayerRun.LastDump(Run(meta));
            Assert.Contains("  MarkView/m_MarkPointRoot/m_MarkPointItemTemplate(Clone)/m_TitleTMP: My mark", dump);
        }

        [Fact]
        public void OverLongTitleAndOversizedFileAreRefusedWithTheirMessages()
        {
            var root = PlayerRun.NewRoot("mark-limits");
            // The existing title is longer than 20 characters, so pressing OK on it unchanged is
            // refused.
            var meta = PlayerRun.MakeLcc(root, attrs: Attrs("\"title\":\"A title of twenty-five c\""));
            var big = Path.Combine(root, "big.png");
            // The png plus 5 MiB of zeros is just over the 5 MB image limit. The video is one byte
            // over 50 MiB and is sized with SetLength, so nothing needs to be written.
            File.WriteAllBytes(big, Png.Concat(new byte[5 * 1024 * 1024]).ToArray());
            using (var video = File.Create(Path.Combine(root, "big.mp4"))) video.SetLength(50 * 1024 * 1024 + 1);
            var output = Run(meta, "click MarkView/m_SelectBtn", "click MarkView/m_EditBtn", "frames 2", "click MarkView/m_OKBtn", "frames 2",
                "dump", "click MessageBoxView/m_OKbtn", "answer " + big, "click MarkView/m_AddMediaBtn", "frames 3", "dump",
                "click MessageBoxView/m_OKbtn", "answer " + Path.Combine(root, "big.mp4"), "click MarkView/m_AddMediaBtn", "frames 3", "dump",
                "click MessageBoxView/m_OKbtn", "type MarkView/m_TitleInputField 0123456789abcdefghijKLMNO", "click MarkView/m_OKBtn", "frames 2");

            // Splitting on the dump marker leaves the text before the first dump at index 0, so
            // the dumps themselves start at 1.
            var dumps = output.Split("== dump");
            Assert.Contains("MessageBoxView/m_MessageTMP: The title can have at most 20 characters.", dumps[1]);
            Assert.Contains("MessageBoxView/m_MessageTMP: The file is too large (videos up to 50 MB, images up to 5 MB).", dumps[2]);
            Assert.Contains("MessageBoxView/m_MessageTMP: The file is too large (videos up to 50 MB, images up to 5 MB).", dumps[3]);
            // The 25-character title typed last is cut to its first 20 characters, and those are
            // saved. No media was accepted, so no assets folder was created.
            Assert.Equal("0123456789abcdefghij", (string)Marks(meta).Single()["title"]);
            Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(meta), "assets")));
        }

        [Fact]
        public void AMarkWithEveryFieldEmptyIsRefusedWhenAddedAndWhenEdited()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("mark-empty"));
            // OK on a new mark with no fields is refused and a title alone is accepted. On edit, a
            // title of blanks only is refused again, which shows that blanks count as empty.
            var output = Run(meta, "mouse 960 540 down", "mouse 960 540 up", "frames 3", "click MarkView/m_OKBtn", "frames 2", "dump",
                "click MessageBoxView/m_OKbtn", "type MarkView/m_TitleInputField Only title", "click MarkView/m_OKBtn", "frames 2",
                "click MarkView/m_SelectBtn", "click MarkView/m_EditBtn", "frames 2", "type MarkView/m_TitleInputField  ",
                "click MarkView/m_OKBtn", "frames 2", "dump");

            var dumps = output.Split("== dump");
            Assert.Contains(EmptyMessage, dumps[1]);
            Assert.Contains(EmptyMessage, dumps[2]);
            // The refused edit left the saved title unchanged.
            Assert.Equal("Only title", (string)Marks(meta).Single()["title"]);
        }

        [Fact]
        public void DeletingAMarkAsksThenRemovesItsRecordAndFile()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("mark-delete"),
                attrs: Attrs("\"title\":\"T\",\"medias\":[{\"mediaName\":\"1_a\",\"mediaType\":\"image\",\"path\":\"assets/images/1_a.png\"}]"));
            // The image the record points to must exist so the test can see deletion remove it.
            var image = Path.Combine(Path.GetDirectoryName(meta), "assets", "images", "1_a.png");
            Directory.CreateDirectory(Path.GetDirectoryName(image));
            File.WriteAllBytes(image, Png);
            var output = Run(meta, "click MarkView/m_SelectBtn", "click MarkView/m_DeleteBtn", "frames 2", "dump",
                "click MessageBoxView/m_OKbtn", "frames 2", "dump");

            var dumps = output.Split("== dump");
            Assert.Contains("MessageBoxView/m_MessageTMP: Delete this mark?", dumps[1]);
            Assert.DoesNotContain("m_TitleTMP: T", dumps[2]);
            Assert.Empty(Marks(meta));
            // Deleting asks first; confirming removes the pin, the record in attrs.lcp and the
            // image file.
            Assert.False(File.Exists(image));
        }

        [Fact]
        public void SelectingAPinOrARowMovesTheCameraToTheStoredPose()
        {
            // Mark 1 keeps its view as a rotation, mark 2 the same view as Euler angles; its pin is ahead to the right.
            var marks = "{\"id\":1,\"markPosition\":[-2,5,1.6],\"viewPosition\":[1,-2,1.6],\"viewRotation\":[0,0.70710677,0,0.70710677],\"title\":\"R\"},"
                + "{\"id\":2,\"markPosition\":[2,5,1.6],\"viewPosition\":[1,-2,1.6],\"viewRotation\":[0,0,0,1],\"viewEuler\":[0,90,0],\"title\":\"E\"}";
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("mark-fly"), attrs: "{\"annotation\":{\"marks\":[" + marks + "]}}");
            // The pin of mark 2, at world (2, 1.6, 5), projects to x = 960 + 935.3 × 2 / 5 ≈ 1334
            // on the centre row 540, using the same projection as MeasureTests.Screen.
            var output = Run(meta, "dump", "mouse 1334 540", "mouse 1334 540 down", "mouse 1334 540 up", "frames 10", "dump",
                "click MarkView/m_SelectBtn", "frames 10");

            // There is one camera line per dump: the start pose, the pose after clicking the pin,
            // and the pose after selecting the row, taken in the final dump that Run appends.
            var cameras = output.Split('\n').Where(l => l.StartsWith("camera ")).Select(l => l.Trim()).ToArray();
            Assert.StartsWith("camera (0.000, 1.600, 0.000)", cameras[0]);
            Assert.StartsWith("camera (1.000, 1.600, -2.000)", cameras[1]);
            // Equal compares the whole line, rotation included, so selecting the row must land on
            // exactly the pose that the pin click gave.
            Assert.Equal(cameras[2], cameras[1]);
            Assert.Equal(3, cameras.Length);
        }

        /// <summary>
        /// Builds one mark with id 1 and fixed positions. The fields argument holds further JSON
        /// members, given without a leading comma, which are appended to it.
        /// </summary>
        private static string Attrs(string fields) =>
            "{\"annotation\":{\"marks\":[{\"id\":1,\"markPosition\":[0,4,1.6],\"viewPosition\":[1,-2,1.6],\"viewRotation\":[0,0,0,1]," + fields + "}]}}";

        /// <summary>Opens the marks on the scene (after the 0.5 s pick pause), then runs the lines.</summary>
        private static string Run(string meta, params string[] lines) =>
            PlayerRun.Run($"type=edit|lccUrl={meta}|language=English",
                new[] { "frames 40", "click ToolBarView/m_MarkTgl", "frames 30" }.Concat(lines).Concat(new[] { "dump" }).ToArray());

        /// <summary>
        /// Reads the marks straight from the attrs.lcp file beside the meta file, where the player
        /// saves them.
        /// </summary>
        private static JArray Marks(string meta) =>
            (JArray)JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(meta), "attrs.lcp")))["annotation"]["marks"];
    }
}
