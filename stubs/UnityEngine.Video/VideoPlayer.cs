// Unity Video stand-in: VideoPlayer prepares its url on the next frame (error if no such file) and its time advances while playing; no decoding, length 0.
using System;
using System.IO;

namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        [SerializeField] private string m_Url = string.Empty;
        /// <summary>
        /// This stub only stores the texture and never draws into it, whereas Unity renders video
        /// frames into it in RenderTexture mode.
        /// </summary>
        [SerializeField] private RenderTexture m_TargetTexture;
        private bool _preparing;
        private int _prepareFrame;

        public event EventHandler prepareCompleted;

        public event ErrorEventHandler errorReceived;

        /// <summary>Setting another url stops the player.</summary>
        public string url
        {
            get => m_Url;
            set
            {
                value = value ?? string.Empty;
                if (value == m_Url) return;
                Stop();
                m_Url = value;
            }
        }

        public RenderTexture targetTexture
        {
            get => m_TargetTexture;
            set => m_TargetTexture = value;
        }

        public bool isPrepared { get; private set; }

        public bool isPlaying { get; private set; }

        public bool isPaused { get; private set; }

        public double time { get; private set; }

        /// <summary>The stand-in does not decode video, so the length is unknown (0).</summary>
        public double length => 0;

        public void Prepare()
        {
            if (isPrepared || _preparing) return;
            _preparing = true;
            _prepareFrame = Time.frameCount;
        }

        public void Play()
        {
            isPlaying = true;
            isPaused = false;
            Prepare();
        }

        public void Pause()
        {
            isPlaying = false;
            isPaused = true;
            Prepare();
        }

        public void Stop()
        {
            isPlaying = isPaused = isPrepared = _preparing = false;
            time = 0;
        }

        private void Update()
        {
            if (_preparing && Time.frameCount > _prepareFrame)
            {
                _preparing = false;
                string path = m_Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(m_Url).LocalPath : m_Url;
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    isPrepared = true;
                    prepareCompleted?.Invoke(this);
                }
                else
                {
                    isPlaying = isPaused = false;
                    errorReceived?.Invoke(this, "Can't play movie [" + m_Url + "]");
                    return;
                }
            }
            // Time grows without limit while playing, whereas Unity stops or loops at the end of
            // the clip and raises loopPointReached, which this stub does not have.
            if (isPrepared && isPlaying) time += Time.deltaTime;
        }

        private void OnDisable() => Stop();
    }
}
