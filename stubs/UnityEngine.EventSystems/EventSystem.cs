// EventSystems stand-in: EventSystem. Holds the selection, raycasts the UI (graphics under canvases, topmost first) and,
// as the standalone input module does, turns Input's mouse into pointer enter/exit, down/up/click, drag and scroll
// events each frame. Also the host's Click/DoubleClick, which deliver a left click to a given object.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        /// <summary>
        /// Fixed at 10 pixels, whereas Unity reads EventSystem.pixelDragThreshold, a settable field
        /// whose default is 10.
        /// </summary>
        private const float kDragThreshold = 10f;
        private const float kDoubleClickTime = 0.3f;
        private static readonly List<EventSystem> s_Systems = new List<EventSystem>();
        private static readonly PointerEventData[] s_Pointers = new PointerEventData[3];
        private static readonly HashSet<Graphic> s_FailedFilters = new HashSet<Graphic>();
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;

        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            // Unity logs an error and changes nothing when the value is not a registered
            // EventSystem; here any non-null value is moved or inserted to the front.
            set
            {
                s_Systems.Remove(value);
                if (value != null) s_Systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public bool alreadySelecting => m_SelectionGuard;

        protected override void OnEnable() => s_Systems.Add(this);

        protected override void OnDisable() => s_Systems.Remove(this);

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError($"Attempting to select {selected} while already selecting an object.");
                return;
            }
            if (selected == m_CurrentSelected) return;
            m_SelectionGuard = true;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        /// <summary>True when the mouse is over a UI object that takes raycasts.</summary>
        public bool IsPointerOverGameObject() => Raycast(Input.mousePosition).Count > 0;

        /// <summary>
        /// pointerId is ignored: the answer is always a fresh raycast at Input.mousePosition,
        /// whereas Unity asks the input module whether that pointer's last event data has an
        /// entered object.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => IsPointerOverGameObject();

        /// <summary>
        /// Only Graphic components under canvases are tested: there are no physics raycasters, so
        /// objects with colliders are never hit, and sorting layers and camera depth take no part
        /// in the order.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            raycastResults.AddRange(Raycast(eventData.position));
        }

        /// <summary>The camera a UI object is seen through: null under an overlay canvas (world x/y = screen pixels).</summary>
        internal static Camera EventCamera(GameObject go)
        {
            var canvas = go != null ? FindCanvas(go.transform) : null;
            if (canvas == null) return go != null && !(go.transform is RectTransform) ? Camera.main : null;
            var root = canvas.rootCanvas;
            switch (root.renderMode)
            {
                case RenderMode.ScreenSpaceCamera: return root.worldCamera;
                case RenderMode.WorldSpace: return root.worldCamera != null ? root.worldCamera : Camera.main;
                default: return null;
            }
        }

        internal static Canvas FindCanvas(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var c = t.GetComponent<Canvas>();
                if (c != null && c.isActiveAndEnabled) return c;
            }
            return null;
        }

        /// <summary>Every active raycast-target graphic under a canvas whose rect holds the point and whose filters and
        /// canvas groups let it through; topmost first (overlay canvases, then higher sorting order, then later drawn).</summary>
        private static List<RaycastResult> Raycast(Vector2 screenPos)
        {
            var hits = new List<(RaycastResult r, bool overlay)>();
            int depth = 0;
            foreach (var go in Engine.AllGameObjects())
            {
                if (go.transform.parent == null && go.activeInHierarchy) Collect(go.transform, null, screenPos, ref depth, hits);
            }
            var sorted = hits.OrderByDescending(h => h.overlay).ThenByDescending(h => h.r.sortingOrder).ThenByDescending(h => h.r.depth).ToList();
            var results = new List<RaycastResult>();
            for (int i = 0; i < sorted.Count; i++)
            {
                var r = sorted[i].r;
                r.index = i;
                results.Add(r);
            }
            return results;
        }

        private static void Collect(Transform t, Canvas sortCanvas, Vector2 screenPos, ref int depth, List<(RaycastResult, bool)> hits)
        {
            var canvas = t.GetComponent<Canvas>();
            if (canvas != null && canvas.isActiveAndEnabled && (sortCanvas == null || canvas.overrideSorting)) sortCanvas = canvas;
            if (sortCanvas != null)
            {
                foreach (var g in t.GetComponents<Graphic>())
                {
                    depth++;
                    if (!g.isActiveAndEnabled || !g.raycastTarget) continue;
                    var cam = EventCamera(g.gameObject);
                    if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, screenPos, cam) || !Filtered(g, screenPos, cam)) continue;
                    RectTransformUtility.ScreenPointToWorldPointInRectangle(g.rectTransform, screenPos, cam, out var world);
                    var hit = new RaycastResult { gameObject = g.gameObject, depth = depth, sortingOrder = sortCanvas.sortingOrder, screenPosition = screenPos, worldPosition = world };
                    hits.Add((hit, sortCanvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay));
                }
            }
            foreach (Transform child in t)
            {
                if (child.gameObject.activeSelf) Collect(child, sortCanvas, screenPos, ref depth, hits);
            }
        }

        /// <summary>Graphic.Raycast, where a filter that throws counts as a miss (logged once per graphic).</summary>
        private static bool Filtered(Graphic g, Vector2 screenPos, Camera cam)
        {
            try
            {
                return g.Raycast(screenPos, cam);
            }
            catch (Exception e)
            {
                // Unity does not catch exceptions thrown by a raycast filter; here each is logged
                // once per graphic and the graphic is skipped.
                if (s_FailedFilters.Add(g)) Debug.LogException(e);
                return false;
            }
        }

        private static PointerEventData Pointer(int button)
            => s_Pointers[button] ??= new PointerEventData(current) { pointerId = -1 - button, button = (PointerEventData.InputButton)button };

        // The input module: runs in the current EventSystem once per frame.
        private void Update()
        {
            if (current != this) return;
            Vector2 pos = Input.mousePosition;
            var hits = Raycast(pos);
            var hit = hits.Count > 0 ? hits[0] : default;
            for (int b = 0; b < 3; b++)
            {
                var data = Pointer(b);
                data.delta = pos - data.position;
                data.position = pos;
                data.scrollDelta = Input.mouseScrollDelta;
                data.pointerCurrentRaycast = hit;
            }
            var over = hit.gameObject;
            for (int b = 0; b < 3; b++)
            {
                var data = Pointer(b);
                if (Input.GetMouseButtonDown(b)) Press(data, over);
                if (Input.GetMouseButtonUp(b)) Release(data, over);
                if (b == 0) EnterExit(data, over);
                Drag(data);
            }
            if (Input.mouseScrollDelta.sqrMagnitude > 0f)
            {
                var handler = ExecuteEvents.GetEventHandler<IScrollHandler>(over);
                ExecuteEvents.ExecuteHierarchy(handler, Pointer(0), ExecuteEvents.scrollHandler);
            }
        }

        private static void Press(PointerEventData data, GameObject over)
        {
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.useDragThreshold = true;
            data.pressPosition = data.position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;
            var es = current;
            if (es != null && ExecuteEvents.GetEventHandler<ISelectHandler>(over) != es.m_CurrentSelected) es.SetSelectedGameObject(null, data);
            var pressed = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler);
            if (pressed == null) pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            float time = Time.unscaledTime;
            data.clickCount = pressed == data.lastPress && time - data.clickTime < kDoubleClickTime ? data.clickCount + 1 : 1;
            data.clickTime = time;
            data.pointerPress = pressed;
            data.rawPointerPress = over;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
        }

        private static void Release(PointerEventData data, GameObject over)
        {
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            // Unity's input module sends a drop to the hierarchy under the pointer before endDrag
            // when a drag ends without a click; no IDropHandler is ever called here.
            if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.dragging = false;
            data.pointerDrag = null;
            if (data.button == PointerEventData.InputButton.Left && over != data.pointerEnter)
            {
                EnterExit(data, null);
                EnterExit(data, over);
            }
        }

        private static void Drag(PointerEventData data)
        {
            // Unity also skips drag processing while Cursor.lockState is Locked; this check does
            // not.
            if (!data.IsPointerMoving() || data.pointerDrag == null) return;
            if (!data.dragging && (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= kDragThreshold * kDragThreshold))
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (!data.dragging) return;
            if (data.pointerPress != data.pointerDrag)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }

        /// <summary>Exit to the objects left (up to the common parent), enter to the objects now under the pointer.</summary>
        private static void EnterExit(PointerEventData data, GameObject target)
        {
            if (target == null || data.pointerEnter == null)
            {
                foreach (var go in data.hovered.ToArray()) ExecuteEvents.Execute(go, data, ExecuteEvents.pointerExitHandler);
                data.hovered.Clear();
                if (target == null)
                {
                    data.pointerEnter = null;
                    return;
                }
            }
            if (data.pointerEnter == target) return;
            Transform common = null;
            if (data.pointerEnter != null)
            {
                for (var t = target.transform; t != null && common == null; t = t.parent)
                {
                    if (data.pointerEnter.transform.IsChildOf(t)) common = t;
                }
                for (var t = data.pointerEnter.transform; t != null && t != common; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                    data.hovered.Remove(t.gameObject);
                }
            }
            data.pointerEnter = target;
            for (var t = target.transform; t != null && t != common; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                data.hovered.Add(t.gameObject);
            }
        }

        /// <summary>Host: the screen point at the centre of an object (a UI rect, or a scene object seen by the main camera).</summary>
        public static Vector2 ScreenCenter(GameObject target)
        {
            var cam = EventCamera(target);
            if (target.transform is RectTransform rt) return RectTransformUtility.WorldToScreenPoint(cam, rt.TransformPoint(rt.rect.center));
            return cam != null ? (Vector2)cam.WorldToScreenPoint(target.transform.position) : Vector2.zero;
        }

        /// <summary>Host: a left click on the target: mouse to its centre, then enter, down, up, click through its handler chain.</summary>
        public static void Click(GameObject target)
        {
            if (target == null || !target.activeInHierarchy)
            {
                Debug.LogWarning($"Click: {(target == null ? "no object" : target.name + " is inactive")}");
                return;
            }
            Vector2 pos = ScreenCenter(target);
            Input.SetMousePosition(pos);
            var data = Pointer(0);
            data.position = pos;
            data.delta = Vector2.zero;
            data.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = pos, worldPosition = target.transform.position };
            EnterExit(data, target);
            Press(data, target);
            Release(data, target);
        }

        /// <summary>Host: two left clicks in a row on the target (the second has clickCount 2).</summary>
        public static void DoubleClick(GameObject target)
        {
            Click(target);
            Click(target);
        }
    }
}
