/*
 * Wraps a TransformGizmo for the rest of the app: its properties forward settings straight to the
 * gizmo, and it manages one helper transform, the axis, which is placed at a pose and handed to
 * the gizmo as a target. When the gizmo reports a change, the parameterless AxisChangedHandler
 * reads the axis pose and raises OnAxisChangedHandler with position, rotation and scale; operation
 * start and finish are relayed unchanged. Gizmo events are subscribed in Start and unsubscribed in
 * OnDestroy. The gizmo stays disabled from Awake until CreateAxis enables it.
 */
using RuntimeGizmos;
using System;
using System.Collections;
using UnityEngine;

namespace DordaTra.LCC.Axis.Controller
{
    /// <summary>
    /// 坐标轴控制器
    /// </summary>
    public class AxisController : SingletonMono<AxisController>
    {
        /// <summary>
        /// Parent of the axis object; since SetParent is called with worldPositionStays false and
        /// the pose is assigned afterwards, position and rotation end up in world space while scale
        /// is relative to this root.
        /// </summary>
        [SerializeField] private Transform m_AxisRoot;                                   //坐标系对象的父位置
        [SerializeField] private TransformGizmo m_TransformGizmo;                        //坐标系对象工具
        /// <summary>
        /// Created by the first CreateAxis and reused afterwards; RemoveAxis and ResetAxis take it
        /// off the gizmo but never destroy it.
        /// </summary>
        private Transform _axisTrans;                                                     //坐标系对象
        /// <summary>
        /// Set only by CreateAxis(Transform) and cleared by RemoveAxis; SynchronousAxis copies its
        /// pose onto the axis.
        /// </summary>
        private Transform _target;                                                        //相对坐标系对象

        /// <summary>
        /// 坐标系位置及方向改变时触发
        /// </summary>
        public event Action<Vector3, Quaternion, Vector3> OnAxisChangedHandler;

        /// <summary>
        /// 当一次坐标系操作开始时
        /// </summary>
        public event Action OnAxisOperateStartHandler;

        /// <summary>
        /// 当一次坐标系操作结束时
        /// </summary>
        public event Action OnAxisOperateFinishHandler;

        /// <summary>
        /// 设置坐标工具开启/关闭
        /// </summary>
        public bool TransformGizmoEnable
        {
            set
            {
                Debugger.Log($"TransformGizmoEnable:{value}");
                m_TransformGizmo.enabled = value;
            }
        }

        /// <summary>
        /// 空间类型 局部坐标和世界坐标
        /// </summary>
        public TransformSpace Space
        {
            get { return m_TransformGizmo.space; }
            set { m_TransformGizmo.space = value; }
        }

        /// <summary>
        /// 操作模式：移动、缩放、旋转
        /// </summary>
        public TransformType TransformType
        {
            get { return m_TransformGizmo.transformType; }
            set { m_TransformGizmo.transformType = value; }
        }

        /// <summary>
        /// 坐标轴显示模式
        /// </summary>
        public TransformPivot Pivot
        {
            get { return m_TransformGizmo.pivot; }
            set { m_TransformGizmo.pivot = value; }
        }

        /// <summary>
        /// 中心点位置
        /// </summary>
        public CenterType CenterType
        {
            get { return m_TransformGizmo.centerType; }
            set { m_TransformGizmo.centerType = value; }
        }

        /// <summary>
        /// 缩放类型
        /// </summary>
        public ScaleType ScaleType
        {
            get { return m_TransformGizmo.scaleType; }
            set { m_TransformGizmo.scaleType = value; }
        }

        /// <summary>
        /// 只允许Y轴旋转
        /// </summary>
        public bool OnlyAxisYRotatable
        {
            get => m_TransformGizmo.OnlyAxisYRotatable;
            set => m_TransformGizmo.OnlyAxisYRotatable = value;
        }

        /// <summary>
        /// 是否允许缩放
        /// </summary>
        public bool Scalable
        {
            get => m_TransformGizmo.Scalable;
            set => m_TransformGizmo.Scalable = value;
        }

        /// <summary>
        /// 均匀缩放
        /// </summary>
        public bool EqualScale
        {
            get => m_TransformGizmo.EqualScale;
            set => m_TransformGizmo.EqualScale = value;
        }

        /// <summary>
        /// 旋转面向视线
        /// </summary>
        public bool RotateViewDirOnAxisAny
        {
            get => m_TransformGizmo.RotateViewDirOnAxisAny;
            set => m_TransformGizmo.RotateViewDirOnAxisAny = value;
        }

        private void Awake()
        {
            Instance = this;

            // Starts disabled, so no gizmo shows until an axis is created.
            TransformGizmoEnable = false;
        }

        private void Start()
        {
            m_TransformGizmo.OnAxisChangedHandler += AxisChangedHandler;
            m_TransformGizmo.OnOneOperateStartHandler += OneOperateStartHandler;
            m_TransformGizmo.OnOneOperateFinishHandler += OneOperateFinishHandler;
        }

        private void OnDestroy()
        {
            m_TransformGizmo.OnAxisChangedHandler -= AxisChangedHandler;
            m_TransformGizmo.OnOneOperateStartHandler -= OneOperateStartHandler;
            m_TransformGizmo.OnOneOperateFinishHandler -= OneOperateFinishHandler;
        }

        /// <summary>
        /// 创建坐标
        /// </summary>
        /// <param name="target"></param>
        public void CreateAxis(Transform target)
        {
            // Both the target and the axis are added to the gizmo, and the axis takes the target's
            // world position, world rotation and local scale.
            _target = target;
            AddTarget(target);
            CreateAxis(target.position, target.rotation, target.localScale);
        }

        /// <summary>
        /// 创建坐标 通过位置，方向
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="rotation"></param>
        /// <param name="scale"></param>
        public void CreateAxis(Vector3 pos, Quaternion rotation, Vector3 scale)
        {
            // With an existing axis, ResetAxis first removes it from the gizmo and restores
            // OnlyAxisYRotatable to false and Scalable to true, so these options must be set after
            // CreateAxis, not before; on first creation they are left as they were.
            if (_axisTrans)
            {
                ResetAxis();
            }
            else
            {
                var axisObject = new GameObject("axis");
                axisObject.transform.SetParent(m_AxisRoot, false);
                _axisTrans = axisObject.transform;
            }

            _axisTrans.position = pos;
            _axisTrans.rotation = rotation;
            _axisTrans.localScale = scale;
            // The gizmo is enabled before the axis is added back as a target.
            TransformGizmoEnable = true;
            AddTarget(_axisTrans);
        }

        /// <summary>
        /// 创建坐标 通过位置，方向
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="rotation"></param>
        public void CreateAxis(Vector3 pos, Quaternion rotation)
        {
            CreateAxis(pos, rotation, Vector3.one);
        }

        /// <summary>
        /// 创建坐标 通过位置
        /// </summary>
        /// <param name="pos"></param>
        public void CreateAxis(Vector3 pos)
        {
            CreateAxis(pos, Quaternion.identity, Vector3.one);
        }

        /// <summary>
        /// 删除坐标
        /// </summary>
        public void RemoveAxis(Transform target = null)
        {
            // RemoveTarget ignores a null target, so a call with no argument only resets the axis
            // and leaves any target that CreateAxis(Transform) registered in the gizmo.
            RemoveTarget(target);
            _target = null;
            ResetAxis();
        }

        /// <summary>
        /// 重置坐标
        /// </summary>
        private void ResetAxis()
        {
            if (_axisTrans)
            {
                RemoveTarget(_axisTrans);
            }

            OnlyAxisYRotatable = false;
            Scalable = true;

            TransformGizmoEnable = false;
        }

        /// <summary>
        /// 同步坐标
        /// </summary>
        public void SynchronousAxis()
        {
            // Call this after the target moves by other means; with no target, only the pivot is
            // recomputed. The axis exists here because only CreateAxis(Transform) sets _target,
            // and that call also creates the axis.
            if (_target)
            {
                _axisTrans.position = _target.position;
                _axisTrans.rotation = _target.rotation;
                _axisTrans.localScale = _target.localScale;
            }

            m_TransformGizmo.SetPivotPoint();
        }

        private IEnumerator SynchronousAxisCoroutine()
        {
            TransformGizmoEnable = false;
            yield return null;
            TransformGizmoEnable = true;
        }

        private void OneOperateStartHandler()
        {
            OnAxisOperateStartHandler?.Invoke();
        }

        private void OneOperateFinishHandler()
        {
            OnAxisOperateFinishHandler?.Invoke();
        }

        /// <summary>
        /// 添加目标
        /// </summary>
        public void AddTarget(Transform target, bool addCommand = true)
        {
            // Null targets are ignored; addCommand is passed to the gizmo unchanged.
            if (target != null)
            {
                m_TransformGizmo.AddTarget(target, addCommand);
            }
        }

        /// <summary>
        /// 移除目标
        /// </summary>
        public void RemoveTarget(Transform target, bool addCommand = true)
        {
            if (target != null)
            {
                m_TransformGizmo.RemoveTarget(target, addCommand);
            }
        }

        /// <summary>
        /// 清除目标
        /// </summary>
        public void ClearTargets(bool addCommand = true)
        {
            // Clears every gizmo target and disables the gizmo, but keeps _target and the axis
            // object, so a later SynchronousAxis still copies the old target's pose.
            m_TransformGizmo.ClearTargets(addCommand);
            TransformGizmoEnable = false;
        }

        private void AxisChangedHandler()
        {
            // Nothing is raised until an axis has been created.
            if (_axisTrans)
            {
                AxisChangedHandler(_axisTrans.position, _axisTrans.rotation, _axisTrans.localScale);
            }
        }

        private void AxisChangedHandler(Vector3 pos, Quaternion rotate, Vector3 scale)
        {
            OnAxisChangedHandler?.Invoke(pos, rotate, scale);
        }
    }
}
