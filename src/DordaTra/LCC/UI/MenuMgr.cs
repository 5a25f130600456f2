/*
 * Runs a two-level pop-up menu. Start gives each of four MenuItem instances its MenuType and
 * subscribes to their selection events, and to hover on two of them; OnDestroy removes those same
 * subscriptions. ShowMenu(true) opens the first level and hides the second. It also starts a
 * coroutine that, at the end of the frame, sizes the first level to the wider of two labels and
 * places the second level to its right. Hovering Save As opens the second level and hovering
 * Import Model closes it. Each selection is passed on through OnMenuItemSelectedHandler.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI
{

    public class MenuMgr : MonoBehaviour
    {
        /// <summary>
        /// Active only while the menu is open; clicking it hides the whole menu.
        /// </summary>
        [SerializeField] private Button m_EmptyBtn;
        [SerializeField] private RectTransform m_Level_1_Root;
        [SerializeField] private RectTransform m_Level_1_BgImg;
        /// <summary>
        /// Added to the wider label size to get the first-level panel size; only its x ends up
        /// used.
        /// </summary>
        [SerializeField] private Vector2 m_Level_1_BgImgPadding = new Vector2(20f, 6f);
        /// <summary>
        /// Only x is used; it is subtracted from the panel width to give each first-level button's
        /// width.
        /// </summary>
        [SerializeField] private Vector2 m_Level_1_ButtonPadding = new Vector2(10, 0f);
        [SerializeField] private RectTransform m_Level_2_Root;
        [SerializeField] private Vector2 m_Level_2_RootOffset = new Vector2(0, 0);
        [SerializeField] private MenuItem m_SaveAsMenuItem;
        [SerializeField] private MenuItem m_ImportModelMenuItem;
        [SerializeField] private MenuItem m_PLYMenuItem;
        [SerializeField] private MenuItem m_LCCMenuItem;

        /// <summary>
        /// Raised for every selection, after this class has decided whether to hide the menu.
        /// </summary>
        public event System.Action<MenuType> OnMenuItemSelectedHandler;

        private void Start()
        {
            m_EmptyBtn.onClick.AddListener(OnEmptyBtnClickHandler);
            m_SaveAsMenuItem.MenuType = MenuType.SaveAs;
            m_SaveAsMenuItem.OnMenuItemSelectedHandler += OnOnMenuItemSelectedHandler;
            m_SaveAsMenuItem.OnHoverPointerHandler += OnSaveAsMenuItemHoverPointerHandler;
            m_ImportModelMenuItem.MenuType = MenuType.ImportModel;
            m_ImportModelMenuItem.OnMenuItemSelectedHandler += OnOnMenuItemSelectedHandler;
            m_ImportModelMenuItem.OnHoverPointerHandler += OnImportModelMenuItemHoverPointerHandler;
            // PLY and LCC get no hover handler, so hovering them changes no selection state.
            m_PLYMenuItem.MenuType = MenuType.PLY;
            m_PLYMenuItem.OnMenuItemSelectedHandler += OnOnMenuItemSelectedHandler;
            m_LCCMenuItem.MenuType = MenuType.LCC;
            m_LCCMenuItem.OnMenuItemSelectedHandler += OnOnMenuItemSelectedHandler;
        }

        private void OnDestroy()
        {
            m_SaveAsMenuItem.OnMenuItemSelectedHandler -= OnOnMenuItemSelectedHandler;
            m_SaveAsMenuItem.OnHoverPointerHandler -= OnSaveAsMenuItemHoverPointerHandler;
            m_ImportModelMenuItem.OnHoverPointerHandler -= OnImportModelMenuItemHoverPointerHandler;
            m_PLYMenuItem.OnMenuItemSelectedHandler -= OnOnMenuItemSelectedHandler;
            m_LCCMenuItem.OnMenuItemSelectedHandler -= OnOnMenuItemSelectedHandler;
            m_ImportModelMenuItem.OnMenuItemSelectedHandler -= OnOnMenuItemSelectedHandler;
        }

        private void OnOnMenuItemSelectedHandler(MenuType menuType)
        {
            // SaveAs leaves the menu open. The other types hide it before subscribers are told, so
            // they see a closed menu.
            switch (menuType)
            {
                case MenuType.SaveAs:
                    break;
                case MenuType.ImportModel:
                    this.ShowMenu(false);
                    break;
                case MenuType.PLY:
                    this.ShowMenu(false);
                    break;
                case MenuType.LCC:
                    this.ShowMenu(false);
                    break;
            }
            OnMenuItemSelectedHandler?.Invoke(menuType);
        }

        public void ShowMenu(bool show)
        {
            //Level_1
            if (show)
            {
                m_EmptyBtn.gameObject.SetActive(true);
                m_Level_1_Root.gameObject.SetActive(true);
                // Started by name, so the string must keep matching the method. Sizing waits for
                // the end of the frame, after the panel was activated.
                this.StartCoroutine(nameof(AdaptorCoroutine));
                // Import Model is disabled while in PLY mode, while clipping, or in the avatar
                // perspective.
                if (SingletonMono<LCCCtrlMgr>.Instance.IsPLY || SingletonMono<UI.Controller.ClipController>.Instance.IsClipping || SingletonMono<DordaTra.LCC.App.AppMgr>.Instance.PerspectiveType== App.PerspectiveType.Avatar)
                {
                    m_ImportModelMenuItem.Selectable = false;
                }
                else
                {
                    m_ImportModelMenuItem.Selectable = true;
                }
                m_Level_2_Root.gameObject.SetActive(false);
            }
            else
            {
                m_EmptyBtn.gameObject.SetActive(false);
                m_Level_1_Root.gameObject.SetActive(false);
                m_Level_2_Root.gameObject.SetActive(false);
            }
        }

        IEnumerator AdaptorCoroutine()
        {
            yield return new WaitForEndOfFrame();
            // Example: labels 80 and 120 wide with padding (20, 6) give size.x 140 and buttons 130
            // wide. Heights keep their current sizeDelta.y.
            var textMeshSize = m_SaveAsMenuItem.TextMeshSize;
            if (textMeshSize.x < m_ImportModelMenuItem.TextMeshSize.x)
            {
                textMeshSize = m_ImportModelMenuItem.TextMeshSize;
            }
            var size = textMeshSize + m_Level_1_BgImgPadding;
            m_Level_1_BgImg.sizeDelta = new Vector2(size.x, m_Level_1_BgImg.sizeDelta.y);
            m_Level_1_Root.sizeDelta = new Vector2(size.x, m_Level_1_Root.sizeDelta.y);
            m_SaveAsMenuItem.Width = size.x - m_Level_1_ButtonPadding.x;
            m_ImportModelMenuItem.Width = size.x - m_Level_1_ButtonPadding.x;
            // Example: first level at x 0 with size.x 140 and a second level 200 wide puts the
            // second level's x at 240 plus the offset.
            m_Level_2_Root.localPosition = m_Level_1_Root.localPosition + new Vector3(size.x + m_Level_2_Root.sizeDelta.x / 2f, 0, 0) + (Vector3)m_Level_2_RootOffset;
            Debugger.Log($"textMeshSize:{textMeshSize},size:{size}");
        }


        private void OnEmptyBtnClickHandler()
        {
            this.ShowMenu(false);
        }

        /// <summary>
        /// Nothing happens on unhover, so Save As stays selected and the second level stays open
        /// until Import Model is hovered or the menu is hidden.
        /// </summary>
        public void OnSaveAsMenuItemHoverPointerHandler(bool hover)
        {
            if (hover)
            {
                m_SaveAsMenuItem.Selected = true;
                m_Level_2_Root.gameObject.SetActive(true);
            }
        }

        public void OnImportModelMenuItemHoverPointerHandler(bool hover)
        {
            if (hover)
            {
                // Hovering Import Model clears the Save As selection and closes the second level
                // that Save As opened.
                m_ImportModelMenuItem.Selected = true;
                m_SaveAsMenuItem.Selected = false;
                m_Level_2_Root.gameObject.SetActive(false);
            }
            else
            {
                m_ImportModelMenuItem.Selected = false;
            }
        }
    }
}
