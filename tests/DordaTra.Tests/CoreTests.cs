/*
 * Runs in-process checks of the core helpers: launcher argument parsing, the JSON config file and
 * its defaults, polygon geometry, the endian-aware binary writer and reader, name-keyed
 * notifications through the facade, and the single-instance MonoBehaviour base. Each test builds
 * its own input, asserts on the result and removes what it created. The config file,
 * Facade.Instance, ConfigData.Instance and Solo.Instance are shared by the whole process, which is
 * why the assembly attribute turns off parallel test runs.
 */
using System.Collections.Generic;
using Dordatra.Common.Binary;
using DordaTra.Common.Observers;
using DordaTra.Common.Observers.Interfaces;
using DordaTra.Common.Utils;
using DordaTra.LCC.App;
using DordaTra.LCC.Config;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DordaTra.Tests
{
    public class CoreTests
    {
        [Fact]
        public void LauncherArgumentPiecesNeedExactlyOneEquals()
        {
            // ToArg splits one "type=value" piece. The asserts below show that empty text, a piece
            // with no '=' and a piece with two '=' all give null rather than a partial result, so
            // a value can't itself contain '='.
            var p = Param.ToArg("lccUrl=C:/a/meta.lcc");
            Assert.Equal("lccUrl", p.type);
            Assert.Equal("C:/a/meta.lcc", p.value);
            Assert.Null(Param.ToArg(""));
            Assert.Null(Param.ToArg("type"));
            Assert.Null(Param.ToArg("a=b=c"));
        }

        [Fact]
        public void ConfigDataFallsBackToDefaultsAndRoundTrips()
        {
            // Deleting the file first makes GetConfigData take its no-file path, which must still
            // return an object holding the defaults, for example translationSpeed 0.12.
            System.IO.File.Delete(ConfigData.ConfigPath);
            var missing = ConfigData.GetConfigData();
            Assert.False(missing.debug);
            Assert.Equal(0.12f, missing.lccInfo.translationSpeed);

            // A file that names only debug still yields a non-null lccInfo, so fields absent from
            // the JSON keep their defaults instead of becoming null.
            System.IO.File.WriteAllText(ConfigData.ConfigPath, "{\"debug\":true}");
            var partial = ConfigData.GetConfigData();
            Assert.True(partial.debug);
            Assert.NotNull(partial.lccInfo);

            // SaveConfigData writes ConfigData.Instance, so the change made here is what the next
            // read must return. The file is deleted at the end so later tests start from defaults.
            ConfigData.Instance.lccInfo.renderQuality = 2;
            Assert.True(ConfigData.SaveConfigData());
            Assert.Equal(2, ConfigData.GetConfigData().lccInfo.renderQuality);
            System.IO.File.Delete(ConfigData.ConfigPath);
        }

        [Fact]
        public void GeometryUtilAreaAndPlaneChecks()
        {
            var square = new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 0, 2), new Vector3(0, 0, 2) };
            // The 2 by 2 square in the XZ plane has area 4, checked to three decimals.
            Assert.Equal(4f, GeometryUtil.CalculateArea(square), 3);
            Assert.True(GeometryUtil.PointsAreCoplanar(square, 0.01f));
            var bent = new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 1, 2), new Vector3(0, 0, 2) };
            // Raising one corner by 1 puts it far outside the 0.01 tolerance.
            Assert.False(GeometryUtil.PointsAreCoplanar(bent, 0.01f));
            var bowTie = new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 2), new Vector3(2, 0, 0), new Vector3(0, 0, 2) };
            // The same four corners visited in an order whose edges cross count as hollow; the
            // square visited in order does not.
            Assert.True(GeometryUtil.IsHollow(bowTie));
            Assert.False(GeometryUtil.IsHollow(square));

            // A skinned model turned 45 degrees: its collider, local to the model, holds the whole world box (2, 1, 2).
            var model = new GameObject("skinned");
            model.transform.rotation = Quaternion.Euler(0, 45, 0);
            var skin = new GameObject("skin").AddComponent<SkinnedMeshRenderer>();
            skin.transform.SetParent(model.transform);
            skin.sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(2, 1, 2)) };
            GeometryUtil.AddMeshColliderOnMesh(model);
            // A 2 by 2 footprint turned 45 degrees spans 2·cos45° + 2·sin45° ≈ 2.83 along x, so
            // this size shows the collider was sized from the turned bounds rather than from the
            // mesh's own width of 2.
            Assert.Equal(2.83f, model.GetComponent<BoxCollider>().size.x, 2);
            // Removed at once so the objects don't reach later tests.
            Object.DestroyImmediate(model);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BinaryReaderReadsWhatTheWriterWrote(bool bigEndian)
        {
            var w = new MBinaryWriter(bigEndian);
            w.Write((short)-2);
            w.Write(0x01020304);
            w.Write(0x0102030405060708L);
            w.Write((ushort)0xBEEF);
            var bytes = w.ToArray();
            // -2 as a short is 0xFFFE, so its first byte is 0xFF in big-endian and 0xFE in
            // little-endian. This proves the flag changes the byte order rather than only
            // round-tripping.
            Assert.Equal(bigEndian ? 0xFF : 0xFE, bytes[0]);
            // Reads must follow the write order and widths (2, 4, 8 and 2 bytes); reading a
            // different width would shift every later value.
            var r = new MBinaryReader(bytes, bigEndian);
            Assert.Equal((short)-2, r.ReadInt16());
            Assert.Equal(0x01020304, r.ReadInt32());
            Assert.Equal(0x0102030405060708L, r.ReadInt64());
            Assert.Equal((ushort)0xBEEF, r.ReadUInt16());
        }

        [Fact]
        public void FacadeDeliversTypedBodiesByNameUntilRemoved()
        {
            var got = new List<Vector3>();
            // The handler is kept in a variable so the same delegate goes to RegisterObserver and
            // RemoveObserver. The cast holds because a Vector3 body arrives as
            // Notification<Vector3>.
            System.Action<INotification> handler = n => got.Add(((Notification<Vector3>)n).Body);
            Facade.Instance.RegisterObserver("CoreTests.Point", handler);
            Facade.Instance.SendNotification("CoreTests.Point", new Vector3(1, 2, 3));
            Facade.Instance.SendNotification("CoreTests.Other", new Vector3(9, 9, 9));
            Facade.Instance.RemoveObserver("CoreTests.Point", handler);
            Facade.Instance.SendNotification("CoreTests.Point", Vector3.one);
            // Only the first send reaches the list: the other name has no observer, and the last
            // send comes after removal.
            Assert.Equal(new[] { new Vector3(1, 2, 3) }, got);
            Assert.False(Facade.Instance.HasObserver("CoreTests.Point"));
        }

        private class Solo : SingletonMono<Solo>
        {
            /// <summary>
            /// Setting Instance from Awake leaves it to SingletonMono to decide whether this object
            /// becomes the instance. The test below expects a second one to be refused while the
            /// first one is alive.
            /// </summary>
            private void Awake() => Instance = this;
        }

        [Fact]
        public void SingletonMayBeReplacedOnlyAfterDestroy()
        {
            var first = new GameObject("solo1").AddComponent<Solo>();
            Assert.Same(first, Solo.Instance);
            var dup = new GameObject("solo2");
            dup.AddComponent<Solo>();
            Assert.Same(first, Solo.Instance);
            Object.DestroyImmediate(first.gameObject);
            // Compared with == so that Unity's overloaded equality treats the destroyed component
            // as null; Assert.Null would still see a non-null managed object.
            Assert.True(Solo.Instance == null);
            var second = new GameObject("solo3").AddComponent<Solo>();
            Assert.Same(second, Solo.Instance);
            Object.DestroyImmediate(second.gameObject);
            Object.DestroyImmediate(dup);
        }
    }
}
