using UnityEngine;

namespace Com.Dordatra.Monitor
{
    /// <summary>
    /// Debug monitor: once enabled it measures the frames per second over real time, refreshed
    /// every half second. Created on first use when the fps monitor prefab does not bring one.
    /// </summary>
    public class FpsMonitorManager : SingletonMonoNewGO<FpsMonitorManager>
    {
        public enum ModuleState
        {
            Off,
            On,
            Automatic
        }

        private const float SAMPLE_SECONDS = 0.5f;

        [SerializeField] private ModuleState m_AudioModuleState = ModuleState.Off;

        private bool _enabled;
        private int _frames;
        private float _sampleStart;

        /// <summary>
        /// The audio listener the audio module follows.
        /// </summary>
        public AudioListener AudioListener { get; set; }

        public ModuleState AudioModuleState
        {
            get => m_AudioModuleState;
            set => m_AudioModuleState = value;
        }

        /// <summary>
        /// Frames per second of the last sample; 0 until the first sample ends.
        /// </summary>
        public float Fps { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        public void Enable()
        {
            _enabled = true;
            _frames = 0;
            _sampleStart = Time.realtimeSinceStartup;
            Debugger.Log($"fps monitor enabled, audio module:{m_AudioModuleState}");
        }

        private void Update()
        {
            if (!_enabled) return;
            _frames++;
            float elapsed = Time.realtimeSinceStartup - _sampleStart;
            if (elapsed >= SAMPLE_SECONDS)
            {
                Fps = _frames / elapsed;
                _frames = 0;
                _sampleStart = Time.realtimeSinceStartup;
            }
        }
    }
}
