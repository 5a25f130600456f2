// The main scene as the editor would hold it: its objects, the references between them and the few values it sets.
using System;
using System.Reflection;
using Cinemachine;
using Com.Dordatra.Record;
using DordaTra.LCC;
using DordaTra.LCC.App;
using DordaTra.LCC.Axis.Controller;
using DordaTra.LCC.Clip;
using DordaTra.LCC.Controller;
using DordaTra.LCC.FrameBuffer;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI;
using DordaTra.LCC.UI.Controller;
using LCCCore;
using RenderHeads.Media.AVProMovieCapture;
using RuntimeGizmos;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;

namespace DordaTra.Player
{
    public static class MainScene
    {
        private static readonly BindingFlags Fields = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        /// <summary>Sets a serialized field as the scene file would.</summary>
        private static void Set(object target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, Fields | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, value);
                    return;
                }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>Clears a reference the scene leaves unset, dropping the blank child filled in for it.</summary>
        private static void Unset(Component target, string field)
        {
            FieldInfo f = null;
            for (var t = target.GetType(); f == null; t = t.BaseType) f = t.GetField(field, Fields);
            UnityEngine.Object.DestroyImmediate(((Component)f.GetValue(target)).gameObject);
            f.SetValue(target, null);
        }

        private static readonly System.Collections.Generic.List<GameObject> s_Roots = new System.Collections.Generic.List<GameObject>();

        /// <summary>A scene root, built inactive and woken when the whole scene is there, as a loaded scene is.</summary>
        private static GameObject Root(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            s_Roots.Add(go);
            return go;
        }

        public static void Build()
        {
            s_Roots.Clear();
            var eventSystem = Root("EventSystem");
            eventSystem.AddComponent<EventSystem>();

            var camGo = Root("Main Camera");
            camGo.tag = "MainCamera";
            var cam = camGo.AddComponent<Camera>();
            var brain = camGo.AddComponent<CinemachineBrain>();
            var frameBuffer = camGo.AddComponent<CameraFrameBuffer>();
            var cameraOperate = camGo.AddComponent<CameraOperate>();
            camGo.AddComponent<AudioListener>();

            var orbitGo = Root("OrbitCamera");
            var orbit = orbitGo.AddComponent<OrbitCameraControl>();
            // The scene's orbit limits: pitch as far as the six-direction views go (straight up and down), distance down to
            // AppMgr's orbit radius (1), so a smooth camera move through the orbit rig ends at its pose.
            orbit.rotationClamp = new Vector2(-90f, 90f);
            orbit.zoomClamp = new Vector2(1f, 100f);

            var freeLookGo = Root("FreeLookCamera");
            var freeLook = freeLookGo.AddComponent<CinemachineFreeLook>();
            freeLookGo.AddComponent<FreeLookInputAxisProvider>();
            var cinemachineCollider = freeLookGo.AddComponent<CinemachineCollider>();

            var app = Root("App");
            var appMgr = app.AddComponent<AppMgr>();
            Set(appMgr, "m_MainCamera", cam);
            Set(appMgr, "m_CameraFrameBuffer", frameBuffer);
            Set(appMgr, "m_CameraOperate", cameraOperate);
            Set(appMgr, "m_CinemachineBrain", brain);
            Set(appMgr, "m_OrbitCameraControl", orbit);
            Set(appMgr, "m_CinemachineFreeLook", freeLook);
            Set(appMgr, "m_CinemachineCollider", cinemachineCollider);
            float hFov = 2f * Mathf.Atan(Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) * cam.aspect) * Mathf.Rad2Deg;
            Set(appMgr, "m_CameraFov", new Vector2(hFov, cam.fieldOfView));
            var rightHandZUp = new GameObject("RightHandZUp").transform;
            rightHandZUp.SetParent(app.transform, false);
            // Right-handed Z-up (x right, y forward, z up) placed in the engine's left-handed Y-up world.
            rightHandZUp.localRotation = Quaternion.Euler(-90f, 0f, 0f);
            rightHandZUp.localScale = new Vector3(1f, -1f, 1f);
            Set(appMgr, "m_RightHandZUpTrans", rightHandZUp);
            // The hidden, textured template of the capture trajectory lines.
            var poseLine = new GameObject("PoseLine").AddComponent<LineRenderer>();
            poseLine.transform.SetParent(app.transform, false);
            poseLine.sharedMaterial = new Material(Shader.Find("Standard"));
            poseLine.gameObject.SetActive(false);
            Set(appMgr, "m_PoseLineRenderer", poseLine);

            app.AddComponent<ResMgr>();
            var uiMgr = app.AddComponent<UIMgr>();
            var lccGo = Root("LCC");
            var lccCtrlMgr = lccGo.AddComponent<LCCCtrlMgr>();
            Set(lccCtrlMgr, "m_LCCManager", lccGo.AddComponent<LCCManager>());
            Set(lccCtrlMgr, "m_ColliderRoot", Root("ColliderRoot").transform);

            var axisGo = Root("Axis");
            var axis = axisGo.AddComponent<AxisController>();
            Set(axis, "m_TransformGizmo", camGo.AddComponent<TransformGizmo>());
            Root("Role").AddComponent<RoleController>();
            Root("Clip").AddComponent<ClipMgr>();

            var controllers = Root("Controllers");
            foreach (var type in typeof(ToolBarController).Assembly.GetTypes())
            {
                if (type.Namespace == typeof(ToolBarController).Namespace && typeof(MonoBehaviour).IsAssignableFrom(type) && !type.IsAbstract)
                {
                    controllers.AddComponent(type);
                }
            }
            var record = controllers.GetComponent<RecordController>();
            Set(record, "m_VideoRecorder", controllers.AddComponent<VideoRecorder>());
            Set(record, "m_CaptureFromCamera", camGo.AddComponent<CaptureFromCamera>());
            controllers.AddComponent<DragDropHandler>();

            var entry = Root("AppEntry");
            entry.AddComponent<AppEntry>();

            foreach (var root in s_Roots)
            {
                AssetCatalog.FillReferences(root);
            }
            // Left unset in the scene: the orbit rig's follow target (it orbits the pivot AppMgr sets), the free-look rig's
            // targets (the role sets them) and UIMgr's UI camera (made on first use).
            Unset(orbit, "target");
            Unset(freeLook, "m_Follow");
            Unset(freeLook, "m_LookAt");
            Unset(uiMgr, "m_UiCamera");
            foreach (var root in s_Roots)
            {
                root.SetActive(true);
            }
            s_Roots.Clear();
        }
    }
}
