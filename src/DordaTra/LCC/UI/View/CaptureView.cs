using UnityEngine;
using UnityEngine.UI;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI.View
{
    /// <summary>
    /// 截图视图界面
    /// </summary>
    public class CaptureView : BaseView
    {
        public const string PATH = "ui/capture/capture_view";

        [SerializeField] private RawImage m_CaptureImg;

        public static CaptureView OpenView()
        {
            return Open<CaptureView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;


        public Texture2D CaptureTexture
        {
            set
            {
                // Null closes the view, but the image is still cleared. The texture shown before
                // is owned by the view and destroyed when replaced.
                if (value == null)
                {
                    this.Close();
                }
                if (m_CaptureImg.texture && m_CaptureImg.texture != value)
                    Destroy(m_CaptureImg.texture);
                m_CaptureImg.texture = value;
            }
        }

        private void Start()
        {

        }

        /// <summary>
        /// The view owns the shown texture. Destroying it frees memory that garbage collection
        /// would not release.
        /// </summary>
        private void OnDestroy()
        {
            if (m_CaptureImg.texture) 
                Destroy(m_CaptureImg.texture);
        }
    }

}
