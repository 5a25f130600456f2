// AVPro Movie Capture stand-in: counts the frames captured on the frame loop and writes a small output file on stop.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
    public class CaptureBase : MonoBehaviour
    {
        [SerializeField] private string m_OutputFolderPath = "";
        [SerializeField] private string m_FilenamePrefix = "MovieCapture";
        [SerializeField] private float m_FrameRate = 30f;

        private bool _prepared;
        private bool _capturing;
        private bool _paused;
        private int _frames;
        private int _width;
        private int _height;

        /// <summary>Raised on stop (unless pending file writes are ignored) with the handler of the file being finished.</summary>
        public Action<FileWritingHandler> BeginFinalFileWritingAction;

        public string OutputFolderPath { get => m_OutputFolderPath; set => m_OutputFolderPath = value; }

        public string FilenamePrefix { get => m_FilenamePrefix; set => m_FilenamePrefix = value; }

        public string LastFilePath { get; private set; }

        public bool IsCapturing() => _capturing;

        public bool IsPaused() => _paused;

        public bool PrepareCapture()
        {
            _prepared = true;
            return true;
        }

        /// <summary>Starts capturing the whole screen, or the given area when partial.</summary>
        public bool StartCapture(bool partial = false, int x = 0, int y = 0, int width = 0, int height = 0)
        {
            if (_capturing) return false;
            if (!_prepared) PrepareCapture();
            _width = partial && width > 0 ? width : Screen.width;
            _height = partial && height > 0 ? height : Screen.height;
            var folder = string.IsNullOrEmpty(m_OutputFolderPath) ? Application.persistentDataPath : m_OutputFolderPath;
            Directory.CreateDirectory(folder);
            LastFilePath = Path.Combine(folder, $"{m_FilenamePrefix}_{_width}x{_height}.mp4").Replace('\\', '/');
            _frames = 0;
            _paused = false;
            _capturing = true;
            return true;
        }

        public void PauseCapture()
        {
            if (_capturing) _paused = true;
        }

        public void ResumeCapture() => _paused = false;

        /// <summary>Writes the output file (a text header naming the frames, size and rate).</summary>
        public void StopCapture(bool skipPendingFrames = false, bool ignorePendingFileWrites = false)
        {
            if (!_capturing) return;
            _capturing = false;
            _paused = false;
            _prepared = false;
            File.WriteAllText(LastFilePath, $"capture frames={_frames} resolution={_width}x{_height} fps={m_FrameRate}\n");
            if (!ignorePendingFileWrites) BeginFinalFileWritingAction?.Invoke(new FileWritingHandler(LastFilePath));
        }

        private void LateUpdate()
        {
            if (_capturing && !_paused) _frames++;
        }
    }

    /// <summary>The file being finished after a stop; ready two frames later.</summary>
    public sealed class FileWritingHandler : IDisposable
    {
        private readonly string m_Path;
        private readonly int m_ReadyFrame;

        internal FileWritingHandler(string path)
        {
            m_Path = path;
            m_ReadyFrame = Time.frameCount + 2;
        }

        public bool IsFileReady() => Time.frameCount >= m_ReadyFrame && File.Exists(m_Path);

        public void Dispose() { }

        /// <summary>Disposes and removes the handlers whose file is ready; true when any was removed.</summary>
        public static bool Cleanup(List<FileWritingHandler> handlers)
        {
            return handlers.RemoveAll(h =>
            {
                if (!h.IsFileReady()) return false;
                h.Dispose();
                return true;
            }) > 0;
        }
    }

    public class CaptureFromCamera : CaptureBase
    {
        [SerializeField] private Camera m_Camera;

        public void SetCamera(Camera camera) => m_Camera = camera;
    }
}
