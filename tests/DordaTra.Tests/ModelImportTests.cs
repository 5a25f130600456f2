/*
 * Drives the model importer in the player and checks both its messages and what it leaves on disk.
 * MakeCube writes a textured cube as .obj and .mtl, and Png, Chunk, Crc and BigEndian build real
 * PNG files in memory so that one texture can be too wide. Run appends quit so every script ends
 * the player, and Dumps cuts each dump at its end marker. The tests cover importing, refusing bad
 * files, texture errors, deleting, a failed copy and reloading, reading the models array in
 * attrs.lcp and the assets/models folders afterwards.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DordaTra.Tests
{
    public class ModelImportTests
    {
        /// <summary>
        /// Waits for the scene, then opens the File menu and its import-model entry.
        /// </summary>
        private static readonly string[] OpenImporter = { "frames 40", "click ToolBarView/m_FileBtn", "click ToolBarView/m_ImportModelMenuItem/m_MenuBtn" };

        /// <summary>A cube .obj with its .mtl; each texture line is a map_Kd of its own material (a tiny png is written for "tex.png").</summary>
        private static string MakeCube(string dir, string name, params string[] textures)
        {
            Directory.CreateDirectory(dir);
            // tex.png is a 2 × 2 image. wide.png is 2049 pixels wide, one over the 2048 limit the
            // importer reports.
            File.WriteAllBytes(Path.Combine(dir, "tex.png"), Png(2, 2));
            File.WriteAllBytes(Path.Combine(dir, "wide.png"), Png(2049, 1));
            // Eight corners at ±0.5 with x varying slowest, so vertex n is 1 + 4·(x > 0) + 2·(y >
            // 0) + (z > 0). For example, vertex 1 is (-0.5, -0.5, -0.5) and vertex 2 is (-0.5,
            // -0.5, 0.5), and faces "1 2 4 3" and "5 7 8 6" are the x = -0.5 and x = 0.5 sides.
            var obj = $"mtllib {name}.mtl\n" + string.Concat(new[] { "-0.5", "0.5" }.SelectMany(x => new[] { "-0.5", "0.5" }.SelectMany(y => new[] { "-0.5", "0.5" }.Select(z => $"v {x} {y} {z}\n"))));
            obj += "vt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\n";
            var faces = new[] { "1 2 4 3", "5 7 8 6", "1 5 6 2", "3 4 8 7", "1 3 7 5", "2 6 8 4" };
            for (int i = 0; i < faces.Length; i++)
            {
                // Only the first textures.Length faces get a usemtl of their own. Under OBJ rules,
                // later faces keep the last material named, and with no textures no face names
                // one.
                if (i < textures.Length) obj += $"usemtl m{i}\n";
                // The k-th corner of each face takes texture coordinate k + 1, so "1 2 4 3"
                // becomes "f 1/1 2/2 4/3 3/4".
                obj += "f " + string.Join(" ", faces[i].Split(' ').Select((v, k) => $"{v}/{k + 1}")) + "\n";
            }
            File.WriteAllText(Path.Combine(dir, name + ".obj"), obj);
            // Writes one material per texture, with map_Kd exactly as given, so an absolute path
            // and a bare file name both reach the importer unchanged. No textures gives an empty
            // .mtl.
            File.WriteAllText(Path.Combine(dir, name + ".mtl"), string.Concat(textures.Select((t, i) => $"newmtl m{i}\nKd 1 1 1\nmap_Kd {t}\n")));
            return Path.Combine(dir, name + ".obj");
        }

        private static byte[] Png(int w, int h)
        {
            var raw = new MemoryStream();
            // Each row starts with filter byte 0, followed by w pixels of three bytes each.
            // leaveOpen keeps raw usable after z is closed, and the using block must end before
            // raw.ToArray() so the compressed data is flushed.
            using (var z = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.Fastest, true))
            {
                for (int y = 0; y < h; y++)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < w; x++) z.Write(new byte[] { 255, 0, 0 });
                }
            }
            var png = new MemoryStream();
            // The fixed PNG signature comes first, then the chunks.
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            // A PNG chunk is the big-endian data length, then the type and the data, then a CRC
            // computed over the type and data only.
            void Chunk(string type, byte[] data)
            {
                var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                png.Write(BigEndian((uint)data.Length));
                png.Write(body);
                png.Write(BigEndian(Crc(body)));
            }
            // IHDR holds the width and height, then bit depth 8, colour type 2 (RGB), and default
            // compression, filter and interlace, matching the three bytes per pixel written above.
            Chunk("IHDR", BigEndian((uint)w).Concat(BigEndian((uint)h)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk("IDAT", raw.ToArray());
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Bitwise CRC-32 with the reflected polynomial that PNG uses, started and finished with
        /// all bits inverted. 0u - (c &amp; 1) is all ones when the low bit is set and zero
        /// otherwise, so the polynomial is XORed in without a branch.
        /// </summary>
        private static uint Crc(byte[] data)
        {
            uint c = ~0u;
            foreach (var b in data)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c >> 1) ^ (0xEDB88320u & (0u - (c & 1)));
            }
            return ~c;
        }

        /// <summary>
        /// Writes the most significant byte first, as PNG stores its numbers.
        /// </summary>
        private static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        private static JArray Models(string meta) => (JArray)JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(meta), "attrs.lcp")))["models"];

        /// <summary>
        /// Each dump is cut at its "== end" marker, so the echoed commands after it don't leak into
        /// the next check.
        /// </summary>
        private static string[] Dumps(string output) => output.Split("== dump").Skip(1).Select(d => d.Substring(0, d.IndexOf("== end"))).ToArray();

        /// <summary>
        /// The appended quit ends the player after the script.
        /// </summary>
        private static string Run(string meta, params string[] lines) => PlayerRun.Run($"type=edit|lccUrl={meta}|language=English", lines.Append("quit").ToArray());

        [Fact]
        public void ImportedObjIsCopiedListedSavedMovedAndReloadedAtItsPose()
        {
            var root = PlayerRun.NewRoot("model-import");
            var meta = PlayerRun.MakeLcc(root);
            // The texture is named by an absolute path into src, so the import must copy it and
            // rewrite the path.
            var obj = MakeCube(Path.Combine(root, "src"), "cube", Path.Combine(root, "src", "tex.png"));
            var output = Run(meta, OpenImporter.Concat(new[] { "answer " + obj, "click ModelImporterView/m_ImportBtn", "click ModelImporterView/m_OKBtn",
                "frames 10", "dump", "click ModelImporterView/m_OKBtn", "click ModelImporterView/m_MoveBtn", "mouse 960 432 down", "mouse 1010 432", "mouse 1060 432", "mouse 1060 432 up", "frames 2" }).ToArray());
            // The second OK click finds no active button after the import, which the "! no active
            // object" line records. The drag then moves the model 100 px to the right on screen.
            Assert.Contains(PlayerRun.LastDump(output), l => l.EndsWith("m_ModelListContentRoot/cube.obj/m_ModelNameTmp: cube.obj"));
            Assert.Contains("! no active object at ModelImporterView/m_OKBtn", output);
            // There is exactly one record. Its files sit under assets/models/<id>, with the
            // texture copied into textures and the .mtl rewritten to point there.
            var model = (JObject)Assert.Single(Models(meta));
            var dir = Path.Combine(Path.GetDirectoryName(meta), "assets", "models", (string)model["id"]);
            Assert.Equal($"assets/models/{model["id"]}/cube.obj", (string)model["path"]);
            Assert.True(File.Exists(Path.Combine(dir, "cube.obj")) && File.Exists(Path.Combine(dir, "textures", "tex.png")));
            Assert.Contains("map_Kd textures/tex.png", File.ReadAllText(Path.Combine(dir, "cube.mtl")));
            // Placed 5 m ahead of the camera (LCC space: y forward, z up), then dragged 100 px right: about 0.53 m.
            Assert.Equal(new[] { 0.535, 5.0, 1.023 }, model["position"].Select(v => System.Math.Round((double)v, 3)));

            // A second run reloads the saved model from attrs.lcp; after 60 frames no LoadingView
            // may remain.
            output = Run(meta, "frames 60", "click ModelImporterView/cube.obj/m_SelectBtn", "click ModelImporterView/cube.obj/m_SelectBtn", "frames 2", "dump");
            var dump = PlayerRun.LastDump(output);
            Assert.Contains(dump, l => l.EndsWith("m_ModelListContentRoot/cube.obj/m_ModelNameTmp: cube.obj"));
            Assert.DoesNotContain("view LoadingView", dump);
            // The double click locates the model: 5 m in front of it, raised 5 tan 15°.
            Assert.Contains("camera (0.535, 2.362, 0.000) (-0.000, 0.000, 0.000)", dump);
        }

        [Fact]
        public void WrongExtensionOversizeAndObjWithoutMtlAreRefusedAndFbxFailsToLoad()
        {
            var root = PlayerRun.NewRoot("model-verify");
            var meta = PlayerRun.MakeLcc(root);
            var src = Path.Combine(root, "src");
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, "a.txt"), "x");
            // SetLength makes a file one byte over 100 MiB without writing it.
            using (var big = File.Create(Path.Combine(src, "big.glb"))) big.SetLength(100 * 1024 * 1024 + 1);
            // An .obj with no mtllib line, so it has no material file.
            File.WriteAllText(Path.Combine(src, "nomtl.obj"), "v 0 0 0\n");
            // The upper-case .FBX passes the extension check but is not a real model, so it fails
            // only when loaded.
            File.WriteAllText(Path.Combine(src, "box.FBX"), "not a model");
            var output = Run(meta, OpenImporter.Concat(new[] { "a.txt", "big.glb", "nomtl.obj", "box.FBX" }
                .SelectMany(f => new[] { $"drop {src}/{f}", "dump", "click MessageBoxView/m_OKbtn" })).Concat(new[] { "click ModelImporterView/m_OKBtn", "frames 5", "dump" }).ToArray());
            // The dumps follow the drop order. box.FBX shows no message when dropped (dumps[3])
            // and fails at OK (dumps[4]). Nothing was imported, so attrs.lcp is never written.
            var dumps = Dumps(output);
            Assert.Contains("m_MessageTMP: Only .obj, .fbx and .glb models are supported.", dumps[0]);
            Assert.Contains("m_MessageTMP: A model can be at most 100 MB.", dumps[1]);
            Assert.Contains("m_MessageTMP: The OBJ model is missing its MTL file or textures.", dumps[2]);
            Assert.DoesNotContain("MessageBoxView", dumps[3]);
            Assert.Contains("m_MessageTMP: Failed to load the model.", dumps[4]);
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(meta), "attrs.lcp")));
        }

        [Fact]
        public void TextureErrorsShowThePanel_CancelDeletes_IgnoreKeeps_DeleteAsksAndRemoves()
        {
            var root = PlayerRun.NewRoot("model-texture");
            var meta = PlayerRun.MakeLcc(root);
            // missing.png is never written and wide.png is too wide, giving one error of each
            // kind.
            var obj = MakeCube(Path.Combine(root, "src"), "bad", "missing.png", "wide.png");
            var import = new[] { "click ToolBarView/m_FileBtn", "click ToolBarView/m_ImportModelMenuItem/m_MenuBtn", "drop " + obj, "click MessageBoxView/m_OKbtn",
                "click ModelImporterView/m_OKBtn", "frames 10", "dump" };
            // The first import is cancelled and the second is kept with Ignore. The import lines
            // reopen the menu themselves each time, so only the initial wait is taken from
            // OpenImporter.
            var output = Run(meta, OpenImporter.Take(1).Concat(import).Append("click ModelImporterView/m_CancelImportBtn").Concat(import)
                .Append("click ModelImporterView/m_IgnoreErrorBtn").ToArray());
            var dumps = Dumps(output);
            // \r is removed so the check doesn't depend on the line-ending style.
            Assert.Contains("m_ImportErrorTmp: These textures could not be loaded:\nmissing.png\nThese textures are larger than 2048 × 2048:\nwide.png", dumps[0].Replace("\r", ""));
            Assert.Contains("m_ImportErrorTmp: These textures could not be loaded:", dumps[1]);
            var model = (JObject)Assert.Single(Models(meta));
            var models = Path.Combine(Path.GetDirectoryName(meta), "assets", "models");
            // Only the kept model's folder remains, so cancelling removed the files it had copied.
            Assert.Equal(new[] { (string)model["id"] }, Directory.GetDirectories(models).Select(Path.GetFileName));

            // Deleting after a reload asks first, then removes the list entry, the record and
            // every file, leaving assets/models empty.
            output = Run(meta, "frames 60", "click ModelImporterView/bad.obj/m_DeleteBtn", "dump", "click MessageBoxView/m_OKbtn", "frames 2", "dump");
            dumps = Dumps(output);
            Assert.Contains("m_MessageTMP: Delete this model?", dumps[0]);
            Assert.DoesNotContain("bad.obj", dumps[1]);
            Assert.Empty(Models(meta));
            Assert.Empty(Directory.GetFileSystemEntries(models));
        }

        [Fact]
        public void CopyFailureUnlocksTheToolBarAndAClosedImporterIgnoresTheRecordView()
        {
            var root = PlayerRun.NewRoot("model-copy");
            var meta = PlayerRun.MakeLcc(root);
            var obj = MakeCube(Path.Combine(root, "src"), "cube", "tex.png");
            // A file named assets blocks creating the assets folder, so copying the model fails.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(meta), "assets"), "a file where the assets folder goes");
            var output = Run(meta, OpenImporter.Concat(new[] { "drop " + obj, "click ModelImporterView/m_OKBtn", "dump", "click MessageBoxView/m_OKbtn",
                "answer " + meta, "click ToolBarView/m_OpenFileBtn", "frames 20", "click ToolBarView/m_RecordTgl", "frames 2" }).ToArray());
            // After the failure a new scene is opened from the tool bar, which only succeeds if
            // the tool bar was unlocked again.
            Assert.Contains("m_MessageTMP: Failed to load the model.", Dumps(output)[0]);
            Assert.Contains("load file:" + meta, output);
            // Only the output after the record toggle's echo is searched, so the importer, closed
            // by then, must log no ModelAssetItemSelectedHandler call once the toggle is clicked.
            Assert.DoesNotContain("ModelAssetItemSelectedHandler", output.Substring(output.IndexOf("> click ToolBarView/m_RecordTgl")));
        }

        [Fact]
        public void MissingSavedModelCountsAsFailedAndAFailedOpenKeepsTheList()
        {
            var root = PlayerRun.NewRoot("model-reload");
            var dir = Path.Combine(root, "scene");
            // The cube is written into the folder that record m1's path points to, relative to the
            // meta file. Record gone has no files at all.
            MakeCube(Path.Combine(dir, "assets", "models", "m1"), "cube", "tex.png");
            string Record(string id, string name) => $"{{\"id\":\"{id}\",\"name\":\"{name}\",\"position\":[0,5,1],\"rotation\":[0,0,0,1],\"scale\":[1,1,1],\"path\":\"assets/models/{id}/{name}\"}}";
            var meta = PlayerRun.MakeLcc(root, attrs: $"{{\"models\":[{Record("m1", "cube.obj")},{Record("gone", "gone.obj")}]}}");
            // Only meta.lcc is copied into broken, with no attrs.lcp or assets beside it.
            var broken = Path.Combine(root, "broken", "meta.lcc");
            Directory.CreateDirectory(Path.GetDirectoryName(broken));
            File.Copy(meta, broken);
            var output = Run(meta, "frames 60", "dump", "click MessageBoxView/m_OKbtn", "answer " + broken, "click ToolBarView/m_OpenFileBtn", "frames 10", "dump");
            var dumps = Dumps(output);
            // The missing model gives the failure message, yet loading still ends. After the
            // failed open of the copy, the list still shows cube.obj.
            Assert.Contains("m_MessageTMP: Failed to load the model.", dumps[0]);
            Assert.DoesNotContain("view LoadingView", dumps[0]);
            Assert.Contains("m_ModelListContentRoot/cube.obj/m_ModelNameTmp: cube.obj", dumps[1]);
        }
    }
}
