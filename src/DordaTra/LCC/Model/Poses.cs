/*
 * Defines plain data shapes for scene data: LCCData holds per-level splat counts, cell lengths and
 * a bounding box; Poses groups Pose entries into one list plus nested fused lists; FrameData and
 * FixedFrameData carry a position and rotation per frame and format them for logging.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DordaTra.LCC.Model
{
    public class LCCData
    {
        public int[] splats;
        public float cellLengthX;
        public float cellLengthY;
        public BoundingBox boundingBox;

        /// <summary>
        /// Indexes splats by level and returns -1 when the array is null or too short: splats
        /// [1000, 250] give 250 for lod 1 and -1 for lod 2.
        /// </summary>
        public int GetSplatsCount(int lod = 0)
        {
            if (splats != null && splats.Length > lod)
            {
                return splats[lod];
            }
            return -1;
        }
    }

    public class BoundingBox
    {
        public float[] min;
        public float[] max;
    }

    public class Poses
    {
        public List<Pose> poses;
        public List<List<Pose>> fusionPoses;
    }

    public class Pose
    {
        public float ts;
        public float[] T;
        public float[] R;
    }
    public struct FrameData
    {
        public Vector2Int FrameIndex { get; set; }
        public Vector3 Pos { get; set; }
        public Quaternion Rotation { get; set; }

        public override string ToString()
        {
            return string.Format("[FrameIndex:{0},Pos:{1},Rotation:{2}]", FrameIndex, Pos, Rotation);
        }
    }
    public struct FixedFrameData
    {
        public int Index { get; set; }
        public float FixedTime { get; set; }
        public Vector3 Pos { get; set; }
        public Quaternion Rotation { get; set; }
        public override string ToString()
        {
            return string.Format("[Index:{0},FixedTime:{1},Pos:{2},Rotation:{3}]", Index, FixedTime, Pos, Rotation);
        }
    }
}
