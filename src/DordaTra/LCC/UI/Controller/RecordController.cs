/*
 * Records the main camera's output to video and draws a recorded path as a line with arrow
 * objects. Start points a CaptureFromCamera at the main camera, ensures a "videos" sandbox folder
 * exists, and hands both to a VideoRecorder whose completion event feeds RecordCompleteHandler, so
 * Start has to run before any recording. StartRecord enables the recorder and builds a
 * per-sequence temp path, and StopRecord marks the take as successful. On completion the file is
 * copied to TEMP_RECORD_PATH, listeners are told only if StopRecord ran since the last
 * StartRecord, and the recorder is disabled again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Com.Dordatra.Record;
using RenderHeads.Media.AVProMovieCapture;
using UnityEngine;
using DordaTra.LCC.App;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.View;

namespace DordaTra.LCC.UI.Controller
{
    public class RecordController : SingletonMono<RecordController>
    {
        public event Action<string, double> OnRecordCompleteHandler;

        public string LastRecordPath { set; get; }
        public double LastRecordDuration { set; get; }

        /// <summary>
        /// Static and rebuilt on each StartRecord; empty before the first recording.
        /// </summary>
        public static string TEMP_RECORD_PATH = string.Empty;

        [SerializeField] private VideoRecorder m_VideoRecorder;
        [SerializeField] private CaptureFromCamera m_CaptureFromCamera;
        [SerializeField] private GameObject m_ArrowTemplate;
        [SerializeField] private LineRenderer m_LineRenderer;

        public RecordStatus RecordStatus
        {
            set => _recordStatus = value;
            get => _recordStatus;
        }

        public bool RecordingEnable => _recordStatus != RecordStatus.None;
        public bool IsRecording => _recording;
        /// <summary>
        /// Public field not read or written by this class.
        /// </summary>
        public bool HasPauseRecord = false;

        public int SequenceId { get; set; }

        private RecordStatus _recordStatus = RecordStatus.None;

        private bool _recording = false;

        private bool _isRecordSuccess = false;

        private bool _playing = false;

        private string _targetDir;

        #region 生命周期事件

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            // The path line stays hidden until DrawPointsAndArrows supplies points.
            m_LineRenderer.gameObject.SetActive(false);
            SequenceId = 0;
            m_CaptureFromCamera.SetCamera(AppMgr.Instance.MainCamera);
            _targetDir = ResUtil.GetSandBoxPath("videos");
            if (!Directory.Exists(_targetDir))
            {
                Directory.CreateDirectory(_targetDir);
            }

            Debugger.Log("video temp dir:" + _targetDir);
            m_VideoRecorder.InitVideoRecorder(m_CaptureFromCamera, _targetDir);
            m_VideoRecorder.OnRecordCompleteHandler += RecordCompleteHandler;
            // The recorder stays disabled until StartRecord, and is disabled again after each
            // completed recording.
            m_VideoRecorder.enabled = false;
        }

        private void OnDestroy()
        {
            m_VideoRecorder.OnRecordCompleteHandler -= RecordCompleteHandler;
        }

        #endregion


        /// <summary>
        /// 打开录制界面
        /// </summary>
        public void OpenRecordView()
        {
            RecordView.OpenView();
        }

        /// <summary>
        /// 退出录制界面
        /// </summary>
        public void QuitRecordView()
        {
            BaseView.Close<RecordView>(App.LayerType.UI);
        }

        #region 路径线与路径点

        public void ClearPoints()
        {
            m_LineRenderer.positionCount = 0;
            this.m_LineRenderer.gameObject.SetActive(false);
        }

        public void ClearArrows()
        {
            // Stopped by name, matching how DrawPointsAndArrows starts it, so no more arrows are
            // added while the list is cleared.
            StopCoroutine("DrawArrowsCoroutine");
            int i = 0, count = _arrows.Count;
            for (; i < count; i++)
            {
                Destroy(_arrows[i]);
            }

            _arrows.Clear();
        }

        private readonly List<Vector3> _points = new List<Vector3>();

        private readonly List<Quaternion> _rotations = new List<Quaternion>();

        private readonly List<GameObject> _arrows = new List<GameObject>();

        /// <summary>
        /// 绘制点
        /// </summary>
        /// <param name="points"></param>
        public void DrawPointsAndArrows(List<Vector3> points, List<Quaternion> quaternions)
        {
            // The points and rotations are copied, so the caller may change its lists afterwards
            // without affecting the drawing.
            ClearArrows();


            _points.Clear();
            _points.AddRange(points);

            _rotations.Clear();
            _rotations.AddRange(quaternions);

            this.m_LineRenderer.gameObject.SetActive(true);
            this.m_LineRenderer.positionCount = points.Count;
            // The line gets all points in one call, while arrows are spread over frames by the
            // coroutine.
            this.m_LineRenderer.SetPositions(points.ToArray());

            StopCoroutine("DrawArrowsCoroutine");
            StartCoroutine("DrawArrowsCoroutine");
        }


        private IEnumerator DrawArrowsCoroutine()
        {
            // Loops over the rotation count and indexes _points with the same i, so there must be
            // at least as many points as rotations.
            for (int i = 0, count = _rotations.Count; i < count; i++)
            {
                var go = m_ArrowTemplate.GenerateCopy(transform);

                go.transform.position = _points[i];
                go.transform.localRotation = _rotations[i];

                _arrows.Add(go);

                // i % 3000 == 0 is true at i = 0, so the first frame places one arrow. Example
                // with 7000 rotations: arrow 0, then 1 to 3000, then 3001 to 6000, then 6001 to
                // 6999 over four frames.
                if (i % 3000 == 0)
                {
                    //一帧最多处理3000个
                    yield return null;
                }
            }
        }

        #endregion

        #region 录制控制方法

        /// <summary>
        /// 开始录制
        /// </summary>
        public void StartRecord(bool partRecord = false, Rect recorderArea = default)
        {
            m_VideoRecorder.enabled = true;
            var dateStr = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            // The sequence number prefix keeps file names distinct when two recordings start
            // within the same second.
            SequenceId++;
            TEMP_RECORD_PATH = $"{_targetDir}/{SequenceId}_temp_{dateStr}.mp4";
            // Cleared so no stale path is read before the completion callback sets a new one.
            LastRecordPath = string.Empty;
            m_CaptureFromCamera.FilenamePrefix = $"{SequenceId}_MovieCapture";
            Debugger.Log("开始录制，path = " + TEMP_RECORD_PATH);
            // Rect values are truncated to int. With the default Rect, all four are zero.
            m_VideoRecorder.StartRecord(partRecord, (int)recorderArea.x, (int)recorderArea.y, (int)recorderArea.width, (int)recorderArea.height);
            _recording = true;
            // Reset so a completion that arrives without StopRecord does not notify listeners.
            _isRecordSuccess = false;
        }

        /// <summary>
        /// Returns true whether or not a recorder is assigned.
        /// </summary>
        public bool PrepareRecord()
        {
            if (m_VideoRecorder != null)
            {
                m_VideoRecorder.PrepareRecord();
            }

            return true;
        }


        /// <summary>
        /// 暂停录制
        /// </summary>
        public void PauseRecord()
        {
            if (m_VideoRecorder != null)
            {
                m_VideoRecorder.PauseRecord();
            }
        }

        /// <summary>
        /// 恢复录制
        /// </summary>
        /// <returns></returns>
        public bool ResumeRecord()
        {
            if (m_VideoRecorder != null)
            {
                m_VideoRecorder.ResumeRecord();
            }

            return true;
        }

        /// <summary>
        /// 停止录制
        /// </summary>
        public void StopRecord()
        {
            if (m_VideoRecorder != null)
            {
                m_VideoRecorder.StopRecord();
            }

            _recording = false;
            // RecordCompleteHandler checks this flag before raising OnRecordCompleteHandler.
            _isRecordSuccess = true;
        }

        /// <summary>
        /// 保存录制视频
        /// </summary>
        /// <param name="filePath"></param>
        private void RecordCompleteHandler(string filePath, double duration)
        {
            Debugger.Log("录制结束 recordPath:" + filePath);
            LastRecordPath = filePath;
            LastRecordDuration = duration;
            try
            {
                // The old temp file is removed before the copy. A failure in either step is logged
                // and not rethrown.
                if (File.Exists(TEMP_RECORD_PATH))
                {
                    File.Delete(TEMP_RECORD_PATH);
                }

                File.Copy(filePath, TEMP_RECORD_PATH, true);
            }
            catch (Exception e)
            {
                Debugger.LogError($"record video copy fail!!" + e);
            }

            // Listeners get the recording itself, so they hear of it even when the copy failed.
            if (this._isRecordSuccess)
            {
                OnRecordCompleteHandler?.Invoke(filePath, duration);
            }

            // Runs whatever the copy outcome, leaving the recorder off until the next StartRecord.
            m_VideoRecorder.enabled = false;
        }

        #endregion
    }
}
