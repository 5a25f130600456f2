using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DordaTra.Common.Observers;
using DordaTra.LCC.App;
using DordaTra.LCC.Res;

namespace DordaTra.LCC.UI
{
    /// <summary>
    /// Opens views from their prefabs under the root canvas of their LayerType, one instance per type and layer, and
    /// sends the notification named by a view's uiPath with Type Const.OPEN or Const.CLOSE (body: the view). Each view
    /// root gets a Canvas sorted by its UISortingLayer. A view with a positive Depth hides the open views of a smaller
    /// positive Depth while it is open. UI positions are local positions in the UI canvas.
    /// </summary>
    public class UIMgr : SingletonMono<UIMgr>
    {
        /// <summary>
        /// Root canvases; a canvas serves the LayerType equal to its GameObject's layer. A missing one is made on first
        /// use as a screen space overlay canvas.
        /// </summary>
        [SerializeField] private List<Canvas> m_Canvases = new List<Canvas>();
        /// <summary>
        /// Renders the 3D axis balls of the tool bar. When unset, an orthographic camera is made on first use that sees the
        /// overlay canvas at its pixel positions, so a screen point's ray meets the UI element drawn there.
        /// </summary>
        [SerializeField] private Camera m_UiCamera;

        private readonly Dictionary<(Type, LayerType), BaseView> _views = new Dictionary<(Type, LayerType), BaseView>();
        private readonly Dictionary<BaseView, List<BaseView>> _hiddenByDepth = new Dictionary<BaseView, List<BaseView>>();

        public Camera UiCamera
        {
            get
            {
                if (m_UiCamera == null)
                {
                    var go = new GameObject("UICamera");
                    go.layer = (int)LayerType.UI;
                    go.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -1000f);
                    m_UiCamera = go.AddComponent<Camera>();
                    m_UiCamera.orthographic = true;
                    m_UiCamera.orthographicSize = Screen.height / 2f;
                    m_UiCamera.farClipPlane = 2000f;
                    m_UiCamera.cullingMask = 1 << (int)LayerType.UI;
                    m_UiCamera.clearFlags = CameraClearFlags.Depth;
                    m_UiCamera.depth = 10;
                }
                return m_UiCamera;
            }
        }

        public float CanvasScaleFactor => GetCanvas(LayerType.UI).scaleFactor;

        private void Awake()
        {
            Instance = this;
        }

        private Canvas GetCanvas(LayerType layerType)
        {
            var canvas = m_Canvases.FirstOrDefault(c => c != null && c.gameObject.layer == (int)layerType);
            if (canvas == null)
            {
                var go = new GameObject(layerType + "Canvas", typeof(RectTransform));
                go.layer = (int)layerType;
                var rt = (RectTransform)go.transform;
                rt.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
                rt.sizeDelta = new Vector2(Screen.width, Screen.height);
                canvas = go.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                m_Canvases.Add(canvas);
                Debugger.Log($"UIMgr: made the {layerType} canvas");
            }
            return canvas;
        }

        public T OpenView<T>(string path, LayerType layerType) where T : BaseView
        {
            var view = GetView<T>(layerType);
            if (view == null)
            {
                var prefab = ResMgr.Instance.Load<GameObject>(path);
                if (prefab == null)
                {
                    return null;
                }
                // BaseView.Awake takes the Canvas of its own GameObject, so the prefab gets it before the copy wakes.
                if (prefab.GetComponent<Canvas>() == null)
                {
                    prefab.AddComponent<Canvas>();
                }
                var go = Instantiate(prefab, GetCanvas(layerType).transform, false);
                go.name = prefab.name;
                view = go.GetComponent<T>();
                if (view == null)
                {
                    Debugger.LogError($"{path} has no {typeof(T).Name}");
                    Destroy(go);
                    return null;
                }
                // A root without a size fills the canvas; a sized one keeps its rect, as the prefab gives it.
                if (go.transform is RectTransform rt && rt.sizeDelta == Vector2.zero)
                {
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.sizeDelta = Vector2.zero;
                    rt.anchoredPosition = Vector2.zero;
                }
                var canvas = go.GetComponent<Canvas>();
                canvas.overrideSorting = true;
                canvas.sortingOrder = (int)view.UISortingLayer;
            }
            OpenView(view, layerType);
            return view;
        }

        public T GetView<T>(LayerType layerType) where T : BaseView
        {
            return _views.TryGetValue((typeof(T), layerType), out var view) && view != null ? (T)view : null;
        }

        /// <summary>Shows the view (again) on top of its sorting layer, calls OnShow and sends Const.OPEN.</summary>
        public void OpenView(BaseView view, LayerType layerType)
        {
            if (view == null) return;
            view.LayerType = layerType;
            _views[(view.GetType(), layerType)] = view;
            view.transform.SetAsLastSibling();
            view.gameObject.SetActive(true);
            if (view.Depth > 0)
            {
                var hidden = _views.Values.Where(v => v != null && v != view && v.gameObject.activeSelf && v.Depth > 0 && v.Depth < view.Depth).ToList();
                foreach (var v in hidden) HideView(v);
                if (hidden.Count > 0) _hiddenByDepth[view] = hidden;
            }
            view.OnShow();
            Facade.Instance.SendNotification(view.uiPath, view, Const.OPEN);
        }

        public void CloseView<T>(LayerType layerType) where T : BaseView
        {
            CloseView(GetView<T>(layerType));
        }

        /// <summary>Forgets the view, calls OnClose, sends Const.CLOSE and destroys it; views it hid by Depth come back.</summary>
        public void CloseView(BaseView view)
        {
            if (view == null) return;
            var key = _views.FirstOrDefault(p => p.Value == view).Key;
            if (key.Item1 == null) return;
            _views.Remove(key);
            view.OnClose();
            Facade.Instance.SendNotification(view.uiPath, view, Const.CLOSE);
            Destroy(view.gameObject);
            if (_hiddenByDepth.TryGetValue(view, out var hidden))
            {
                _hiddenByDepth.Remove(view);
                foreach (var v in hidden.Where(v => v != null && _views.ContainsValue(v))) OpenView(v, v.LayerType);
            }
        }

        public void HideView(BaseView view)
        {
            if (view == null || !view.gameObject.activeSelf) return;
            view.OnHide();
            view.gameObject.SetActive(false);
        }

        public void SetTop(BaseView view, LayerType layerType)
        {
            view.transform.SetAsLastSibling();
        }

        public Vector3 ScreenToUIPos(Vector3 screenPos)
        {
            var canvas = GetCanvas(LayerType.UI);
            var cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)canvas.transform, screenPos, cam, out Vector2 localPos);
            return localPos;
        }

        public Vector3 WorldToUIPos(Vector3 worldPos)
        {
            return ScreenToUIPos(Camera.main.WorldToScreenPoint(worldPos));
        }

        /// <summary>From the world position of a UI element to the UI canvas's local space.</summary>
        public Vector3 UIWorldToUIPos(Vector3 uiWorldPos)
        {
            return (Vector2)GetCanvas(LayerType.UI).transform.InverseTransformPoint(uiWorldPos);
        }
    }
}
