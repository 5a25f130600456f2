/*
 * Provides two building blocks for a time axis of camera keyframes. `FrameItem` wraps a
 * `DragButton` for one keyframe. It keeps index, camera position and rotation in a
 * `Model.FrameData` and re-raises the button's drag and pointer events tagged with the frame's
 * index. `GraduationItem` is one block of the time ruler: it labels its start time, also labels
 * its end time when it is the last block, and places a highlight bar over a span of ticks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.Common.Utils;

namespace DordaTra.LCC.UI.View
{
    public class FrameItem : MonoBehaviour
    {
        [SerializeField]
        private DragButton m_DragBtn;

        /// <summary>
        /// Stored and returned as is; nothing in this class reads it.
        /// </summary>
        private int _fixedFrameTime;
        private bool _selected;

        /// <summary>
        /// `FrameIndex`, `CameraPos` and `CameraRotation` read and write fields of this object, and
        /// `FrameData` exposes it.
        /// </summary>
        private Model.FrameData _frameData;

        /// <summary>
        /// Each event carries `FrameIndex` as read at the moment it fires, so reassigning the index
        /// changes what later events report.
        /// </summary>
        public event System.Action<Vector2Int, Vector3> DragHandler;
        public event System.Action<Vector2Int, Vector3> BeginDragHandler;
        public event System.Action<Vector2Int, Vector3> EndDragHandler;
        public event System.Action<Vector2Int> PointerDownHandler;
        public event System.Action<Vector2Int> PointerUpHandler;

        public Vector2Int FrameIndex
        {
            get
            {
                return _frameData.FrameIndex;
            }
            set
            {
                _frameData.FrameIndex = value;
            }
        }

        public int FixedFrameTime
        {
            get
            {
                return _fixedFrameTime;
            }
            set
            {
                _fixedFrameTime = value;
            }
        }

        public Vector3 CameraPos
        {
            get
            {
                return _frameData.Pos;
            }
            set
            {
                _frameData.Pos = value;
            }
        }

        public Quaternion CameraRotation
        {
            get
            {
                return _frameData.Rotation;
            }
            set
            {
                _frameData.Rotation = value;
            }
        }

        /// <summary>
        /// Like `Interactable` and `XRange`, this forwards straight to `m_DragBtn` and keeps no
        /// copy here.
        /// </summary>
        public Vector2 Resolution
        {
            get { return m_DragBtn.Resolution; }
            set
            {
                m_DragBtn.Resolution = value;
            }
        }

        public bool Selected
        {
            get { return _selected; }
            // The flag is kept locally and also pushed to the button in the same step.
            set
            {
                _selected = value;
                m_DragBtn.Selected = value;
            }
        }

        public bool Interactable
        {
            get { return m_DragBtn.Interactable; }
            set
            {
                m_DragBtn.Interactable = value;
            }
        }

        public Model.FrameData FrameData
        {
            get
            {
                return _frameData;
            }
        }

        public Vector2 XRange
        {
            get
            {
                return m_DragBtn.XRange;
            }
            set
            {
                m_DragBtn.XRange = value;
            }
        }

        /// <summary>
        /// Defaults to 1 and is not read anywhere in this class.
        /// </summary>
        public float SpeedFactor
        {
            get;
            set;
        } = 1;

        /// <summary>
        /// Button listeners are added in `Start`, so no drag or pointer events are forwarded before
        /// it runs.
        /// </summary>
        void Start()
        {
            m_DragBtn.onBeginDrag.AddListener(OnBeginDrag);
            m_DragBtn.onDrag.AddListener(OnDrag);
            m_DragBtn.onEndDrag.AddListener(OnEndDrag);
            m_DragBtn.onPointerDown.AddListener(OnPointerDown);
            m_DragBtn.onPointerUp.AddListener(OnPointerUp);
        }

        public void OnDrag(Vector3 pos)
        {
            DragHandler?.Invoke(FrameIndex, pos);
        }

        public void OnBeginDrag(Vector3 pos)
        {
            BeginDragHandler?.Invoke(FrameIndex, pos);
        }

        private void OnEndDrag(Vector3 pos)
        {
            EndDragHandler?.Invoke(FrameIndex, pos);
        }

        private void OnPointerDown()
        {
            PointerDownHandler?.Invoke(FrameIndex);
        }

        private void OnPointerUp()
        {
            PointerUpHandler?.Invoke(FrameIndex);
        }
    }

    /// <summary>
    /// Tick geometry lives in the three serialized fields below. With the defaults, one block spans
    /// 5 seconds over 5 ticks of 15 units, giving a block width of 75.
    /// </summary>
    public class GraduationItem : MonoBehaviour
    {
        [Header("每个刻度对象时长")]
        [SerializeField]
        private int m_PerGraduationItemDuration = 5;
        [Header("1刻度长度")]
        [SerializeField]
        private float m_PerGraduationLength = 15;
        [Header("每个刻度对象长度")]
        [SerializeField]
        private float m_PerGraduationItemLength = 75;

        [SerializeField]
        private TextMeshProUGUI m_GraduationTimeTmp;
        [SerializeField]
        private TextMeshProUGUI m_LastGraduationTimeTmp;
        [SerializeField]
        private Image m_SectionImg;

        private int _index;
        private bool _isLast;
        private int _startTime;
        /// <summary>
        /// Tick span of the highlight bar within this block, counted from the block's left edge: x
        /// is the start tick and y is the end tick.
        /// </summary>
        private Vector2Int _sectionArea = Vector2Int.zero;

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
            }
        }

        /// <summary>
        /// Setting true shows the end label as start plus block duration; for example, a
        /// `StartTime` of 10 with a duration of 5 gives 15, formatted by `ConvertSec2MS`. The end
        /// label is computed only here, so `StartTime` must be set before `IsLast` for the label to
        /// be correct.
        /// </summary>
        public bool IsLast
        {
            get
            {
                return _isLast;
            }
            set
            {
                _isLast = value;
                m_LastGraduationTimeTmp.gameObject.SetActive(value);
                if (value)
                {
                    m_LastGraduationTimeTmp.text = StringUtil.ConvertSec2MS(_startTime + m_PerGraduationItemDuration);
                }
            }
        }

        public int StartTime
        {
            get
            {
                return _startTime;
            }
            // Refreshes only the start label; the end label of a last block keeps its old value.
            set
            {
                _startTime = value;
                m_GraduationTimeTmp.text = StringUtil.ConvertSec2MS(value);
            }
        }

        /// <summary>
        /// Changing these three values through their setters redraws nothing; they take effect the
        /// next time `IsLast` or `SectionArea` is set.
        /// </summary>
        public int PerGraduationItemDuration
        {
            get
            {
                return m_PerGraduationItemDuration;
            }
            set
            {
                m_PerGraduationItemDuration = value;
            }
        }

        public float PerGraduationLength
        {
            get
            {
                return m_PerGraduationLength;
            }
            set
            {
                m_PerGraduationLength = value;
            }
        }

        public float PerGraduationItemLength
        {
            get
            {
                return m_PerGraduationItemLength;
            }
            set
            {
                m_PerGraduationItemLength = value;
            }
        }

        /// <summary>
        /// Only shows or hides the bar; its position and size come from `SectionArea`.
        /// </summary>
        public bool SectionAreaEnable
        {
            set
            {
                m_SectionImg.gameObject.SetActive(value);
            }
        }

        public Vector2Int SectionArea
        {
            get
            {
                return _sectionArea;
            }
            // Positions are relative to the block's center. With the defaults, (0,2) puts a
            // left-pivoted bar at -37.5, while (2,5) takes the second branch and puts a
            // right-pivoted bar at 37.5. A middle case like (1,3) sits at -37.5 + 15 = -22.5 with
            // a left pivot. If x is 0 and y is 5, the first branch wins.
            set
            {
                _sectionArea = value;
                var localPos = m_SectionImg.rectTransform.localPosition;
                if (value.x == 0)
                {
                    localPos.x = -PerGraduationItemLength / 2;
                    m_SectionImg.rectTransform.pivot = new Vector2(0, 0.5f);
                }
                else if (value.y == 5)
                {
                    localPos.x = PerGraduationItemLength / 2;
                    m_SectionImg.rectTransform.pivot = new Vector2(1, 0.5f);
                }
                else
                {
                    // A section inside the block starts at its own tick offset.
                    localPos.x = -PerGraduationItemLength / 2 + value.x * m_PerGraduationLength;
                    m_SectionImg.rectTransform.pivot = new Vector2(0, 0.5f);
                }
                m_SectionImg.rectTransform.localPosition = localPos;

                var sizeDelta = m_SectionImg.rectTransform.sizeDelta;
                // Width is the tick count times the tick length: (1,3) gives 2 × 15 = 30, and
                // (2,5) gives 45, which grows leftward from the right pivot.
                sizeDelta.x = (value.y - value.x) * m_PerGraduationLength;
                m_SectionImg.rectTransform.sizeDelta = sizeDelta;
            }
        }

        void Start()
        {

        }
    }
}
