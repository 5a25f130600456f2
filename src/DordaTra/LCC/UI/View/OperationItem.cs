/*
 * Shows a small bar of archive, delete and cancel buttons that follows a line or polygon, placed a
 * fixed offset from that shape's centre. Each button raises an event carrying the item's Index,
 * plus GroupIndex for archiving, which the owner sets beforehand. Hover state comes from a shared
 * HoverBoundsGroup, which this item also hands to its two HoverBounds. TraceGeometry subscribes
 * the item to a shape's centre updates, and UnTraceGeometry removes that subscription.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DordaTra.LCC.UI.View
{
    public class OperationItem : MonoBehaviour
    {
        public event System.Action<bool> OnHoverHandler;
        public event System.Action<int> OnCancelHandler;
        public event System.Action<int> OnDeleteHandler;
        public event System.Action<int, int/*(GroupIndex), (Index)*/> OnArchivingHandler;

        public int GroupIndex { get; set; }
        public int Index { get; set; }
        /// <summary>
        /// Write-only; the offset is added, so a centre of (100, 20, 0) with the default offset
        /// puts the buttons at (100, -45, 0).
        /// </summary>
        public Vector3 Center
        {
            set => m_BtnRoot.localPosition = value + m_Offset;
        }

        [SerializeField] private Transform m_BtnRoot;
        [SerializeField] private Button m_ArchivingBtn;
        [SerializeField] private Button m_DeleteBtn;
        [SerializeField] private Button m_CancelBtn;
        [SerializeField] private HoverBoundsGroup m_HoverBoundsGroup;
        [SerializeField] private HoverBounds m_ArchivingHoverBounds;
        [SerializeField] private HoverBounds m_DeleteHoverBounds;

        [SerializeField] private Vector3 m_Offset = new Vector3(0, -65f, 0);

        /// <summary>
        /// Moves the enter and exit subscriptions from the old group to the new one and shares the
        /// new group with both HoverBounds, so all three report to one group.
        /// </summary>
        public HoverBoundsGroup HoverBoundsGroup
        {
            set
            {
                if (m_HoverBoundsGroup != null)
                {
                    m_HoverBoundsGroup.onPointerEnter.RemoveListener(OnPointEnterHandler);
                    m_HoverBoundsGroup.onPointerExit.RemoveListener(OnPointExitHandler);
                }

                m_HoverBoundsGroup = value;
                m_ArchivingHoverBounds.HoverBoundsGroup = value;
                m_DeleteHoverBounds.HoverBoundsGroup = value;
                m_HoverBoundsGroup.onPointerEnter.AddListener(OnPointEnterHandler);
                m_HoverBoundsGroup.onPointerExit.AddListener(OnPointExitHandler);
            }
        }

        private void Start()
        {
            // Button listeners are added once here, and OnDestroy does not remove them.
            m_CancelBtn.onClick.AddListener(OnCancelBtnClickHandler);
            m_DeleteBtn.onClick.AddListener(OnDeleteBtnClickHandler);
            m_ArchivingBtn.onClick.AddListener(OnArchivingBtnClickHandler);
            
            // The group may be unset in the prefab and only assigned later through the property,
            // which does its own subscribing; a group the property set before Start is not
            // subscribed twice.
            if (m_HoverBoundsGroup != null)
            {
                m_HoverBoundsGroup.onPointerEnter.RemoveListener(OnPointEnterHandler);
                m_HoverBoundsGroup.onPointerExit.RemoveListener(OnPointExitHandler);
                m_HoverBoundsGroup.onPointerEnter.AddListener(OnPointEnterHandler);
                m_HoverBoundsGroup.onPointerExit.AddListener(OnPointExitHandler);
            }
        }

        /// <summary>
        /// Only the group listeners are removed, since the group can outlive this item.
        /// </summary>
        private void OnDestroy()
        {
            if (m_HoverBoundsGroup != null)
            {
                m_HoverBoundsGroup.onPointerEnter.RemoveListener(OnPointEnterHandler);
                m_HoverBoundsGroup.onPointerExit.RemoveListener(OnPointExitHandler);
            }
        }

        /// <summary>
        /// Only LineItem and PolygonItem are followed; any other geometry passes through without a
        /// subscription. The matching OnCenterPosUpdateHandler overload is picked by each
        /// delegate's type.
        /// </summary>
        public void TraceGeometry<T>(GeometryBase<T> geometry) where T : GeometryBase<T>
        {
            switch (geometry)
            {
                case LineItem lineItem:
                    lineItem.centerPosUpdateHandler += OnCenterPosUpdateHandler;
                    break;
                case PolygonItem polygonItem:
                    polygonItem.centerPosUpdateHandler += OnCenterPosUpdateHandler;
                    break;
            }
        }

        public void UnTraceGeometry<T>(GeometryBase<T> geometry) where T : GeometryBase<T>
        {
            switch (geometry)
            {
                case LineItem lineItem:
                    lineItem.centerPosUpdateHandler -= OnCenterPosUpdateHandler;
                    break;
                case PolygonItem polygonItem:
                    polygonItem.centerPosUpdateHandler -= OnCenterPosUpdateHandler;
                    break;
            }
        }

        /// <summary>
        /// The item argument is unused; both overloads exist only to fit each geometry's delegate
        /// signature.
        /// </summary>
        private void OnCenterPosUpdateHandler(LineItem lineItem, Vector3 center)
        {
            Center = center;
        }

        private void OnCenterPosUpdateHandler(PolygonItem polygonItem, Vector3 center)
        {
            Center = center;
        }

        /// <summary>
        /// Enter and exit are reported for the whole group, not for a single button.
        /// </summary>
        private void OnPointEnterHandler(PointerEventData eventData) => OnHoverHandler?.Invoke(true);
        private void OnPointExitHandler(PointerEventData eventData) => OnHoverHandler?.Invoke(false);

        /// <summary>
        /// Delete and archive pass the current property values at click time, so indices changed
        /// after setup are what listeners receive.
        /// </summary>
        private void OnDeleteBtnClickHandler() => OnDeleteHandler.Invoke(Index);
        private void OnCancelBtnClickHandler() => OnCancelHandler?.Invoke(Index);
        private void OnArchivingBtnClickHandler() => OnArchivingHandler.Invoke(GroupIndex, Index);
    }
}
