/*
 * Shows the result of a publish: the published URL with a copy button, a republish action behind a
 * confirmation box, and a blank-area button that asks `PublishController` to hide the panel. When
 * `PublishController` reports an overseas publish, a hoverable server-name element is also shown.
 * Pointing at it swaps the URL row for a row holding the server name and a localized tip.
 * `ShowPublishURL` is the entry point that fills these rows, and the URL area stays hidden until
 * it is called.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using DordaTra.LCC.App;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.UI.View;
using DordaTra.LCC.Network;
using UnityEngine.EventSystems;

namespace DordaTra.LCC.UI.View
{
    public class PublishView : BaseView
    {
        public const string PATH = "ui/publish/publish_view";
        [SerializeField]
        private RectTransform m_PublishURLRoot;
        [SerializeField]
        private RectTransform m_URLRoot;
        [SerializeField]
        private TextMeshProUGUI m_URLTmp;
        [SerializeField]
        private Button m_CopyBtn;
        [SerializeField]
        private Button m_RepublishBtn;
        /// <summary>
        /// Covers the area outside the panel; clicking it hides the publish view through the
        /// controller.
        /// </summary>
        [SerializeField]
        private Button m_BlankBtn;

        [SerializeField]
        private RectTransform m_ServerNameRoot;
        /// <summary>
        /// Its pointer enter and exit events swap which of `m_URLRoot` and `m_ServerNameRoot` is
        /// visible.
        /// </summary>
        [SerializeField]
        private Hover m_ServerNameHover;
        [SerializeField]
        private TextMeshProUGUI m_ServerNameTmp;
        [SerializeField]
        private TextMeshProUGUI m_ServerContentTmp;

        public static PublishView OpenView()
        {
            return Open<PublishView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;

        protected override void Initialize()
        {
            base.Initialize();
            m_PublishURLRoot.gameObject.SetActive(false);
        }

        private void Start()
        {
            m_CopyBtn.onClick.AddListener(OnCopyBtnClickHandler);
            m_RepublishBtn.onClick.AddListener(OnRepublishBtnClickHandler);
            m_BlankBtn.onClick.AddListener(OnBlankBtnClickHandler);
            m_ServerNameHover.onPointerEnter.AddListener(OnPointEnterHandler);
            m_ServerNameHover.onPointerExit.AddListener(OnPointExitHandler);
        }

        /// <summary>
        /// Makes the URL area visible and sets the URL text. If `ServerName` is already known it
        /// fills the server rows at once. If not, it requests the name, and the rows are filled
        /// only when the callback runs, so until then the hover keeps its earlier visibility.
        /// </summary>
        public void ShowPublishURL(string url)
        {
            m_PublishURLRoot.gameObject.SetActive(true);
            m_URLTmp.text = url;
            if (PublishController.Instance.IsOversea)
            {
                if (string.IsNullOrEmpty(PublishController.Instance.ServerName))
                {
                    PublishController.Instance.PublishServerName((PublishServerName serverName) =>
                    {
                        m_ServerNameHover.gameObject.SetActive(true);
                        m_ServerNameTmp.text = serverName.name;
                        // The localized tip is a format string whose first placeholder receives
                        // the server name.
                        m_ServerContentTmp.text = string.Format(LocalizationManager.GetTranslation("PUBLISH_SERVER_NAME_TIP"), serverName.name);
                    });
                }
                else
                {
                    m_ServerNameHover.gameObject.SetActive(true);
                    m_ServerNameTmp.text = PublishController.Instance.ServerName;
                    m_ServerContentTmp.text = string.Format(LocalizationManager.GetTranslation("PUBLISH_SERVER_NAME_TIP"), PublishController.Instance.ServerName);
                }
            }
            else
            {
                // Non-overseas publishes hide the server-name hover, so the URL row cannot be
                // swapped out.
                m_ServerNameHover.gameObject.SetActive(false);
            }
        }

        private void OnPointEnterHandler(PointerEventData eventData)
        {
            m_URLRoot.gameObject.SetActive(false);
            m_ServerNameRoot.gameObject.SetActive(true);
        }

        private void OnPointExitHandler(PointerEventData eventData)
        {
            m_URLRoot.gameObject.SetActive(true);
            m_ServerNameRoot.gameObject.SetActive(false);
        }


        /// <summary>
        /// Copies whatever the URL label holds, which is the last URL passed to `ShowPublishURL`.
        /// </summary>
        private void OnCopyBtnClickHandler()
        {
            GUIUtility.systemCopyBuffer = m_URLTmp.text;
            MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("PUBLISH_COPIED_URL"));
        }

        private void OnRepublishBtnClickHandler()
        {
            // `Republish` runs only from the confirmation callback, so dismissing the box does
            // nothing.
            MessageBoxView.ShowWhetherMessage(LocalizationManager.GetTranslation("PUBLISH_REPUBLISH"), LocalizationManager.GetTranslation("PUBLISH_REPUBLISH_TIP_CONTENT"), () =>
            {
                PublishController.Instance.Republish();
            });
        }

        private void OnBlankBtnClickHandler()
        {
            PublishController.Instance.HidePublish();
        }
    }
}
