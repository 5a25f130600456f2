/*
 * Shows a crosshair with an optional magnifying lens that follows the mouse. ShowCrosspointer
 * either shows it at once or after a delay, and a pending delayed show is dropped when _showTask
 * is cleared. Showing hides the system cursor and turns on the aim point. When magnification is
 * enabled, it also feeds the camera texture into the lens image with the hole effect's material,
 * then starts a per-frame mouse follow coroutine. HideCrosspointer undoes these steps and swaps a
 * transparent texture into the lens. The _showTask and _showed flags stop duplicate delayed shows
 * and repeated showing.
 */
namespace DordaTra.LCC.UI.View
{
    using System.Collections;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;
    using DordaTra.Common.PostEffect;
    using DordaTra.LCC.App;
    using DordaTra.LCC.Res;
    using DordaTra.LCC.UI.Controller;

    public class CrosspointerView : BaseView
    {
        #region 基础
        public const string PATH = "ui/crosspointer/crosspointer_view";
        public static CrosspointerView OpenView()
        {
            return Open<CrosspointerView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;
        #endregion

        #region 组件
        /// <summary>
        /// Reference resolution. Only its height is used, to convert between UI units and real
        /// screen pixels.
        /// </summary>
        [SerializeField]
        Vector2 m_Resolution = new Vector2(1920, 1080);
        [SerializeField]
        Transform m_AimPointRoot;
        [SerializeField]
        Transform m_MagnifyRoot;
        [SerializeField]
        RawImage m_MagnifyingGlassImg;
        [SerializeField]
        Image m_CrossImg;
        [SerializeField]
        Image m_CircleImg;
        [SerializeField]
        HoleEffect m_HoleEffect;
        /// <summary>
        /// Lens offset from the aim point in UI units. When the aim point is above
        /// m_MaxHoleFollowHeight, the y value is negated so the lens sits below the pointer
        /// instead.
        /// </summary>
        [SerializeField]
        Vector2 m_HoleOffset = new Vector2(0, 240);
        [SerializeField]
        float m_MaxHoleFollowHeight = 150;
        #endregion

        #region field
        /// <summary>
        /// Write-only from outside. The setter also enables or disables the HoleEffect component,
        /// and the flag is read when showing and when following the mouse.
        /// </summary>
        private bool _magnifyingGlassable = true;

        /// <summary>
        /// 是否可见放大镜
        /// </summary>
        public bool magnifyingGlassable
        {
            set
            {
                _magnifyingGlassable = value;
                m_HoleEffect.enabled = value;
            }
        }
        /// <summary>
        /// 放大镜的偏移
        /// </summary>
        public Vector2 holeOffset
        {
            get { return m_HoleOffset; }
            set { m_HoleOffset = value; }
        }
        public float maxHoleFollowHeight
        {
            set { m_MaxHoleFollowHeight = value; }
        }
        /// <summary>
        /// 放大镜的 缩放系数
        /// </summary>
        public float zoomFactor
        {
            set { m_HoleEffect.zoomFactor = value; }
        }
        /// <summary>
        /// 放大镜的半径
        /// </summary>
        public float holeRadius
        {
            set { m_HoleEffect.holeRadius = value; }
        }
        /// <summary>
        /// 放大镜的边缘 厚度
        /// </summary>
        public float edgeFactor
        {
            set { m_HoleEffect.edgeFactor = value; }
        }

        #endregion

        #region 基础生命周期
        void Start()
        {
        }

        void OnDestroy()
        {
        }
        #endregion

        #region 准星
        /// <summary>
        /// DOKill(true) completes any running tweens on the rect transform before a new pulse
        /// starts. The pulse scales to 1.1 over 0.3 s, then back to 1 over 0.5 s.
        /// </summary>
        public void CrosspointerToggleAnim()
        {
            // The scale tweens target the RectTransform, so that is where they are killed.
            this.m_CrossImg.rectTransform.DOKill(true);
            m_CrossImg.rectTransform.DOScale(1.1f, .3f).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                m_CrossImg.rectTransform.DOScale(1, 0.5f);
            });
        }

        private bool _showTask;

        /// <summary>
        /// When delay is greater than 0, a delayed show starts unless one is already pending. A
        /// delay of 0 or less shows immediately.
        /// </summary>
        public void ShowCrosspointer(float delay = 0.5f)
        {
            if(delay > 0)
            {
                if (_showTask) return;
                _showTask = true;
                StartCoroutine(ShowCrosspointerCoroutine(delay));
            }
            else
            {
                InternalShowCrosspointer();
            }
        }

        /// <summary>
        /// Polls every frame until the delay has passed, and exits without showing if _showTask is
        /// cleared meanwhile. For example, Show(0.5) followed by Hide at 0.2 s ends the loop on the
        /// next frame.
        /// </summary>
        private System.Collections.IEnumerator ShowCrosspointerCoroutine(float delay)
        {
            float startTime = Time.time;
            while (Time.time - startTime <= delay)
            {
                if (!_showTask)
                {
                    Debugger.Log("skip ShowCrosspointerCoroutine");
                    yield break;
                }
                yield return null;
            }
            if (_showTask)
            {
                _showTask = false;
                InternalShowCrosspointer();
            }
        }

        private bool _showed;

        /// <summary>
        /// The _showed guard makes repeated calls no-ops. Clearing _showTask makes any pending
        /// delayed show end silently.
        /// </summary>
        private void InternalShowCrosspointer()
        {
            if (_showed)
            {
                return;
            }
            Cursor.visible = false;
            _showTask = false;
            m_AimPointRoot.gameObject.SetActive(true);

            if (_magnifyingGlassable)
            {
                m_MagnifyRoot.gameObject.SetActive(true);
                m_MagnifyingGlassImg.gameObject.SetActive(true);
                // FrameBufferable is switched on before CameraTexture is read for the lens image.
                SingletonMono<AppMgr>.Instance.FrameBufferable = true;
                m_MagnifyingGlassImg.texture = SingletonMono<AppMgr>.Instance.CameraTexture;
                m_MagnifyingGlassImg.material = m_HoleEffect.mat;
                m_HoleEffect.workable = true;
            }

            _showed = true;
            // The coroutine is stopped by name before it is restarted, so only one follow loop
            // runs at a time. Starting it by name is what lets StopCoroutine(string) find it.
            StopCoroutine(nameof(MouseListenerCoroutine));
            StartCoroutine(nameof(MouseListenerCoroutine));
        }

        /// <summary>
        /// Has no _showed guard, so it runs its full teardown even when the crosshair is not shown.
        /// </summary>
        public void HideCrosspointer()
        {
            Cursor.visible = true;
            _showTask = false;
            m_MagnifyRoot.gameObject.SetActive(false);
            m_AimPointRoot.gameObject.SetActive(false);
            //静止截图
            SingletonMono<AppMgr>.Instance.FrameBufferable = false;
            m_MagnifyingGlassImg.gameObject.SetActive(false);
            m_MagnifyingGlassImg.texture = SingletonMono<ResMgr>.Instance.Load<Texture>("textures/transparent@4x4");
            m_HoleEffect.workable = false;
            _showed = false;
            StopCoroutine(nameof(MouseListenerCoroutine));
        }
        #endregion

        #region util
        IEnumerator MouseListenerCoroutine()
        {
            while (true)
            {
                MouseFollow(Input.mousePosition);
                yield return null;
            }
        }

        /// <summary>
        /// scale is reference height divided by screen height, for example 1080/720 = 1.5. The lens
        /// root is placed in UI units, but the shader offset is divided by scale, giving pixels: a
        /// 240-unit offset becomes 160 px. The lens image is Screen.width×scale wide and 1080 units
        /// high, which covers the whole screen in UI units.
        /// </summary>
        private void MouseFollow(Vector2 screenPos)
        {
            Vector3 pos = SingletonMono<UIMgr>.Instance.ScreenToUIPos(screenPos);
            m_AimPointRoot.transform.localPosition = pos;

            if (_magnifyingGlassable)
            {
                float scale = m_Resolution.y / Screen.height;
                if (pos.y > m_MaxHoleFollowHeight)
                {
                    m_HoleEffect.offset = new Vector2(m_HoleOffset.x, (m_HoleOffset.y * -1.0f) / scale);
                    m_MagnifyRoot.localPosition = new Vector3(m_HoleOffset.x, m_HoleOffset.y * -1.0f, 0);
                }
                else
                {
                    m_HoleEffect.offset = new Vector2(m_HoleOffset.x, (m_HoleOffset.y) / scale);
                    m_MagnifyRoot.localPosition = new Vector3(m_HoleOffset.x, m_HoleOffset.y, 0);
                }

                m_MagnifyingGlassImg.rectTransform.sizeDelta = new Vector2(Screen.width * scale, m_Resolution.y);
            }
        }
        #endregion
    }
}
