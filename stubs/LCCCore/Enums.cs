// LCCCore stand-in: the SDK's enums and the raycast result.
namespace LCCCore
{
    public enum PlatformType { Desktop }

    public enum RenderMode { RM_SPLAT, RM_RAWPOINT }

    /// <summary>None: no clip; Box: keep inside or outside the box; Selected: only marks the box area.</summary>
    public enum ClipType { None, Box, Selected }

    public enum DataType { Unknown, Lcc, Ply }

    /// <summary>The value of SRC_SOG and SRC_SPZ is also the index into meta.lcc's "splats" that the callers read.</summary>
    public enum SourceType { SRC_SOG = 0, SRC_SPZ = 1, Obj = 2, Mesh = 3, UNKNOW = 4 }

    /// <summary>
    /// Output of SaveClip and Export. The callers spell the same two file types three ways: the
    /// point-cloud file is PLY (LCCCtrlMgr, ClipMgr), ply (ToolBarView) and Clip (ToolBarController,
    /// "file saved"); the scene folder is LCC, lcc and DenseLcc (copies assets, reloads meta.lcc).
    /// </summary>
    public enum DestFileType { PLY = 0, ply = PLY, Clip = PLY, LCC = 1, lcc = LCC, DenseLcc = LCC }

    public class HitResult
    {
        public UnityEngine.Vector3 hitPos;
    }
}
