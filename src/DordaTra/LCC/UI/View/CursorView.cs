/*
 * Replaces the system cursor with a texture icon that tracks the mouse every frame through a
 * coroutine. ShowCursorIcon hides the system cursor and starts the follow loop. HideCursorIcon
 * clears the icon and restores the cursor, and OnDestroy also makes the cursor visible again.
 */
namespace DordaTra.LCC.UI.View
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;
    using DordaTra.LCC.App;

    public class CursorView : BaseView
    {
        #region 基础
        public const string PATH = "ui/cursor/cursor_view";
        public static CursorView OpenView()
        {
            return Open<CursorView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;
        #endregion

        #region 组件
        [SerializeField]
        RectTransform m_CursorRoot;
        [SerializeField]
        RawImage m_CursorImg;
        #endregion

        #region 基础生命周期
        void Start()
        {
        }

        void OnDestroy()
        {
            Cursor.visible = true;
        }
        #endregion

        #region 游标
        private bool _showed;
        /// <summary>
        /// Ignored while an icon is already shown, even for a different texture, so HideCursorIcon
        /// must run first to change the icon. Passing setNativeSize as false keeps the image's
        /// current size.
        /// </summary>
        public void ShowCursorIcon(Texture icon, bool setNativeSize = true)
        { 
            if (_showed)
            {
                return;
            }
            Debugger.Log("ShowCursor");
            m_CursorRoot.gameObject.SetActive(true);
            m_CursorImg.texture = icon;
            if (setNativeSize)
            {
                m_CursorImg.SetNativeSize();
            }
            Cursor.visible = false;
            _showed = true;
            // Stopped before starting so only one follow loop exists at a time.
            StopCoroutine(nameof(MouseListenerCoroutine));
            StartCoroutine(nameof(MouseListenerCoroutine));
        }

        public void HideCursorIcon()
        {
            Cursor.visible = true;
            m_CursorRoot.gameObject.SetActive(false);
            m_CursorImg.texture = null;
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
        /// The mouse's screen position is converted to UI space and used as the icon root's local
        /// position.
        /// </summary>
        private void MouseFollow(Vector2 screenPos)
        {
            Vector3 pos = SingletonMono<UIMgr>.Instance.ScreenToUIPos(screenPos);
            m_CursorRoot.transform.localPosition = pos;
        }
        #endregion
    }
}
