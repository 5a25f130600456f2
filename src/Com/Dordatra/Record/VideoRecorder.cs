/*
 * Wraps an AVPro Movie Capture CaptureBase so callers can prepare, start, pause, resume, stop or
 * cancel a recording and learn when the file is finished. InitVideoRecorder must run first: it
 * binds the capture, sets its output folder and subscribes to BeginFinalFileWritingAction, which
 * adds each FileWritingHandler to a list. Update polls that list every frame and raises
 * OnRecordCompleteHandler with the last file path and the measured length. Each control method
 * does nothing while no capture is bound; StartRecord also logs a warning then.
 */
using RenderHeads.Media.AVProMovieCapture;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Com.Dordatra.Record {

    public class VideoRecorder : MonoBehaviour
    {

        /// <summary>
        /// Filled by the capture callback and drained by FileWritingHandler.Cleanup in Update;
        /// OnDestroy disposes whatever is left.
        /// </summary>
        private List<FileWritingHandler> _fileWritingHandlers = new List<FileWritingHandler>(4);

        // 接收开始文件写入指示
        private CaptureBase _captureBase;

        /// <summary>
        /// Stays 15 seconds until StopRecord runs; after that it holds real elapsed seconds, e.g.
        /// start at 10.0 and stop at 22.5 gives 12.5.
        /// </summary>
        private float _recordLength = 15.0f;
        /// <summary>
        /// Receives the output path and the recording length in seconds, widened from float to
        /// double.
        /// </summary>
        public event Action<string, double> OnRecordCompleteHandler;

        private void Awake()
        {
        }

        // 开始文件写入
        void OnBeginFinalFileWriting(FileWritingHandler handler)
        {
            _fileWritingHandlers.Add(handler);
        }
        private float _startTime;
        private void Update()
        {
            // 如果没有句柄就可以宣布录制完成，否则会报错
            if (FileWritingHandler.Cleanup(_fileWritingHandlers) && _fileWritingHandlers.Count == 0)
            {
                Debugger.Log("copy_All pending file writes completed");
                OnRecordCompleteHandler?.Invoke(GetLastRecordPath(), _recordLength);
            }
        }

        private void OnDestroy()
        {

            if (_captureBase!=null)
            {
                // Unsubscribing keeps the capture from calling back into a destroyed component.
                _captureBase.BeginFinalFileWritingAction -= OnBeginFinalFileWriting;
            }
            foreach (FileWritingHandler handler in _fileWritingHandlers)
            {
                handler.Dispose();
            }
        }

        /// <summary>
        /// 开始录制方法
        /// </summary>
        public void StartRecord(bool partRecorder = false, int posx = 0, int posy = 0, int width = 0, int height = 0)
        {
            if (_captureBase == null)
            {
                Debugger.LogWarning("video recorder 没有初始化!!!");
                return;
            }
            // Real time ignores Time.timeScale, so the length is not skewed by slowed or paused
            // game time.
            _startTime = Time.realtimeSinceStartup;
            Debugger.Log("-----> recode:开始录制时间：" + _startTime);
            _captureBase.StartCapture(partRecorder, posx, posy,width,height);
        }

        public void PrepareRecord()
        {
            if (_captureBase == null)
            {
                return;
            }
            if (!_captureBase.IsCapturing())
            {
                _captureBase.PrepareCapture();
                Debugger.Log("-----> 准备录制");
            }
        }
        /// <summary>
        /// 停止录制
        /// </summary>
        public void StopRecord()
        {
            if (_captureBase == null)
            {
                return;
            }
            // Set before the IsCapturing check, so calling this when idle still overwrites the
            // length; paused time is not subtracted.
            _recordLength = Time.realtimeSinceStartup - _startTime;
            Debugger.Log("recode:录制时长：" + _recordLength);
            if (_captureBase.IsCapturing())
            {
                _captureBase.StopCapture(false, false);
                Debugger.Log("-----> 停止录制");
            }
        }

        /// <summary>
        /// 暂停录制
        /// </summary>
        public void PauseRecord()
        {
            if (_captureBase == null)
            {
                return;
            }
            if (_captureBase.IsCapturing())
            {
                _captureBase.PauseCapture();
                Debugger.Log("-----> 暂停录制");
            }
        }

        /// <summary>
        /// 恢复录制
        /// </summary>
        public void ResumeRecord()
        {
            if (_captureBase == null)
            {
                return;
            }
            // Resume only applies to a capture that is both running and paused.
            if (_captureBase.IsCapturing() && _captureBase.IsPaused())
            {
                _captureBase.ResumeCapture();
                Debugger.Log("-----> 恢复录制");
            }
        }

        /// <summary>
        /// 取消录制
        /// </summary>
        public void CancelRecord()
        {
            if (_captureBase == null || !_captureBase.IsCapturing())
            {
                return;
            }

            // A paused capture is stopped with both flags true and skips StopRecord, so
            // _recordLength keeps its earlier value on this path.
            if (_captureBase.IsPaused())
            {
                _captureBase.StopCapture(true, true);
                Debugger.Log("取消录制");
            }
            else
            {
                // A running capture is stopped through StopRecord, which also records the elapsed
                // length.
                StopRecord();
                Debugger.Log("----->  停止录制");
            }
        }

        /// <summary>
        /// 获取本地最新录制文件路径
        /// </summary>
        /// <returns></returns>
        public string GetLastRecordPath()
        {
            // An empty string is returned while no capture is bound.
            string lastRecordPath = string.Empty;

            if (_captureBase != null)
            {
                // AVProMovieCapture 只会存在一个路径，传入的为文件夹
                lastRecordPath = _captureBase.LastFilePath;
            }

            Debugger.Log("GetLastRecordPath:" + lastRecordPath);
            return lastRecordPath;
        }

        public void InitVideoRecorder(CaptureBase captureBase, string targetDir)
        {
            Debugger.Log("InitVideoRecorder====");
            _captureBase = captureBase;
            _captureBase.OutputFolderPath = targetDir;

            // Handlers only reach the list once this subscription is made, so Update reports
            // nothing before initialization.
            _captureBase.BeginFinalFileWritingAction += OnBeginFinalFileWriting;
        }
    }
}
