/*
 * Copies every message Unity logs into a text file and, while logScreen is on, into a short
 * in-memory list for display. The single instance subscribes to
 * Application.logMessageReceivedThreaded in its constructor, so messages can arrive on any thread,
 * and the file and the list are touched only under one lock. Messages logged before baseDir is
 * assigned reach no file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Dordatra.Log
{
    /// <summary>
    /// 文件日志 Writes every log line to a file under baseDir and keeps the recent lines for the
    /// screen while logScreen is on.
    /// </summary>
    public class OutLogger
    {
        private const int MAX_SCREEN_LINES = 50;

        public static OutLogger instance { get; } = new OutLogger();

        private readonly object _lock = new object();
        private readonly Queue<string> _screenLines = new Queue<string>();
        private string _baseDir;
        private string _logFile;

        private OutLogger()
        {
            Application.logMessageReceivedThreaded += OnLogMessageReceived;
        }

        /// <summary>
        /// 日志目录 The log file is created there when it is set.
        /// </summary>
        public string baseDir
        {
            get => _baseDir;
            set
            {
                _baseDir = value;
                string dir = Path.Combine(value, "logs");
                Directory.CreateDirectory(dir);
                // Every assignment starts a new file named from the local time to the second, so
                // two assignments within the same second share one file and append to it.
                _logFile = Path.Combine(dir, $"log_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
            }
        }

        /// <summary>
        /// 是否在屏幕上显示日志
        /// </summary>
        public bool logScreen { get; set; }

        public string LogFile => _logFile;

        public string[] ScreenLines
        {
            get
            {
                lock (_lock)
                {
                    // A copy is returned so callers can read it without holding the lock while
                    // messages keep arriving.
                    return _screenLines.ToArray();
                }
            }
        }

        private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            string line = $"[{DateTime.Now:HH:mm:ss.fff}][{type}] {condition}";
            lock (_lock)
            {
                if (_logFile != null)
                {
                    File.AppendAllText(_logFile, line + Environment.NewLine);
                }
                if (logScreen)
                {
                    _screenLines.Enqueue(line);
                    // Only the newest 50 lines survive.
                    while (_screenLines.Count > MAX_SCREEN_LINES)
                    {
                        _screenLines.Dequeue();
                    }
                }
            }
        }
    }
}
