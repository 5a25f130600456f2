/*
 * Compile-time constants shared across the editor, grouped by region: window commands and argument
 * keys, file and folder names, extensions, tags, measurement and mark strings, and a few numeric
 * limits. Because these are const, their values are copied into any assembly that uses them at
 * compile time, so changing one means rebuilding those callers.
 */
namespace DordaTra.LCC.App
{
    public static class Const
    {
        public const string VERSION = "Editor";

        #region Window
        public const string OPEN = "open";
        public const string SHOW = "show";
        public const string CLOSE = "close";
        public const string HIDE = "hide";

        /// <summary>
        /// These key strings must be spelled exactly the same wherever arguments are produced and
        /// read, so renaming one breaks that match.
        /// </summary>
        public const string ARG_TYPE = "type";
        public const string ARG_STUDIO = "studio";
        public const string ARG_LCC_URL = "lccUrl";
        public const string ARG_PLY_URL = "plyUrl";
        public const string ARG_TRANSITION = "transition";
        public const string ARG_API_URL = "apiUrl";
        public const string ARG_LANGUAGE = "language";
        public const string ARG_COUNTRY = "country";
        public const string ARG_CHINA = "china";
        public const string ARG_OVERSEA = "oversea";
        #endregion

        #region File
        /// <summary>
        /// Bare file names with no directory part.
        /// </summary>
        public const string DATA_BIN = "data.bin";
        public const string SHCOEF_BIN = "shcoef.bin";
        public const string INDEX_BIN = "index.bin";
        /// <summary>
        /// Extensions here and in the Extension region have no leading dot, so a dot must be added
        /// when building a file name.
        /// </summary>
        public const string SPLAT_EXTENSION = "splat";
        public const string LCC_EXTENSION = "lcc";
        public const string LCC_META_FILE = "meta.lcc";
        public const string LCC_FROM_PLY_FILE = "converted_from_ply.lcc";
        public const string ATTRS_LCP = "attrs.lcp";

        public const string LCC_COLLISION_BIN = "collision.bin";
        public const string LCC_COLLISION_LCI = "collision.lci";

        public const string ASSETS_DIR = "assets";
        public const string TEXTURES_DIR = "textures";
        public const string PLY_TEMP_NAME = "point_cloud";
        public const string PLY_EXTENSION = "ply";
        public const string TRANSITION_EXTENSION = "lct";

        public const string MASTER = "master";  // 主动方
        public const string SLAVE = "slave";    // 被动方

        public const string LCC_TEMP_DIR = "lccdata";
        public const string LCC_THUMBNAIL = "thumb";

        public const string LCP_VERSION = "1.0.1";
        #endregion

        #region Limit
        /// <summary>
        /// A count of 15,000,000 splats, held as an int, which is far below int.MaxValue.
        /// </summary>
        public const int LCC_FULL_LOAD_SPLAT_COUNT = 15000000;   // 最大全部加载值
        #endregion

        #region Language
        public const string LANGUAGE_KEY_CN = "Chinese";
        public const string LANGUAGE_KEY_EN = "English";
        public const string LANGUAGE_KEY_JP = "Japanese";
        #endregion

        #region Distance Parameters
        public const string RAYCAST_LCC = "RaycastLCC";
        /// <summary>
        /// Declared as a float so it can be compared directly with float time values without a
        /// cast.
        /// </summary>
        public const float CLICK_INTERVAL_MAX = 0.5f;

        public const int MARK_TITLE_MAX = 20;
        public const int MARK_DESCRIPTION_MAX = 500;
        #endregion

        #region Tag
        /// <summary>
        /// Each tag must match a tag defined in the Unity project and be spelled the same way,
        /// because Unity compares tags by exact string.
        /// </summary>
        public const string TAG_AXIS = "Axis";
        public const string TAG_CLIP_BOX = "ClipBox";
        public const string TAG_PLAYER = "Player";
        #endregion

        #region MeasureType
        /// <summary>
        /// Lowercase strings for the measurement kinds in MeasureType; nothing links the two, so
        /// they must be kept in step by hand.
        /// </summary>
        public const string DISTANCE = "distance";
        public const string AREA = "area";
        #endregion

        #region Extension
        public const string PNG = "png";
        public const string JPG = "jpg";
        public const string JPEG = "jpeg";
        public const string MP4 = "mp4";
        public const string FBX_EXTENSION = "fbx";
        public const string GLB_EXTENSION = "glb";
        public const string OBJ_EXTENSION = "obj";
        public const string MTL_EXTENSION = "mtl";
        #endregion

        #region MarkType
        /// <summary>
        /// Lowercase mark kind strings; IconCategory has members for image, text, video and link,
        /// but none for model.
        /// </summary>
        public const string IMAGE = "image";
        public const string TEXT = "text";
        public const string VIDEO = "video";
        public const string LINK = "link";
        public const string MODEL ="model";
        #endregion
    }
}
