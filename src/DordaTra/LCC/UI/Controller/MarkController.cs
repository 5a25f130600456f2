/*
 * Gives access to the annotation data of the loaded scene and opens or closes the mark view. The
 * markInfo getter stores a new empty MarkInfo on first read when none exists, so callers never get
 * null.
 */
using UnityEngine;

using DordaTra.LCC.Model;
using DordaTra.LCC.App;

using I2.Loc;

namespace DordaTra.LCC.UI.Controller
{
    /// <summary>
    /// 标注控制器
    /// </summary>
    public class MarkController : SingletonMono<MarkController>
    {
        /// <summary>
        /// 标注信息
        /// </summary>
        public MarkInfo markInfo
        {
            get
            {
                if (LCCCtrlMgr.Instance.LCCAttrs.annotation == null)
                {
                    LCCCtrlMgr.Instance.LCCAttrs.annotation = new MarkInfo();
                }
                return LCCCtrlMgr.Instance.LCCAttrs.annotation;
            }
        }
        public bool editable
        {
            get
            {
                // Editing needs both conditions: the app was started from the command line, and
                // the scene comes from a local path.
                return AppMgr.Instance.IsCommandLineStart && LCCCtrlMgr.Instance.IsLocalPath;
            }
        }
        public bool IsMarking => SingletonMono<UIMgr>.Instance.GetView<View.MarkView>(LayerType.UI) != null;

        void Awake()
        {
            SingletonMono<MarkController>.Instance = this;
        }

        public void ShowMarkView(bool show)
        {
            if (show)
            {
                // When the scene is not editable, a request to show does nothing. Closing is not
                // gated this way.
                if(editable)
                {
                    View.MarkView.OpenView().ShowEditMode(true);
                }
            }
            else
            {
                BaseView.Close<View.MarkView>(LayerType.UI);
            }
        }
    }
}
