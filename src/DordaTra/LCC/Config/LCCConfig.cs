/*
 * Loads and saves application settings as JSON in config.ini in the app's base directory. Instance
 * loads through GetConfigData on first access and caches the result. SaveConfigData writes that
 * cached object back, so changes made through Instance are what get persisted. Neither load nor
 * save throws: failures are logged, and loading falls back to defaults.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;

namespace DordaTra.LCC.Config
{
    [Serializable]
    public class ConfigData
    {
        private const string CONFIG_FILE_NAME = "config.ini";
        private static ConfigData _instance;

        public static string ConfigPath
        {
            get
            {
                var rootDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);

                // This logs the directory on every read of ConfigPath, and GetConfigData reads it
                // more than once per call.
                Debugger.Log(rootDir.FullName);
                return Path.Combine(rootDir.FullName, CONFIG_FILE_NAME);
            }
        }

        public static ConfigData Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = GetConfigData();
                }

                return _instance;
            }
        }

        public bool debug { get; set; }
        public LCCInfo lccInfo { get; set; }

        public static ConfigData GetConfigData()
        {
            try
            {
                if (File.Exists(ConfigPath))
                {
                    var json = File.ReadAllText(ConfigPath);
                    var res = JsonConvert.DeserializeObject<ConfigData>(json);
                    // A file without an lccInfo key leaves the property null; replacing it means
                    // lccInfo is non-null on both the loaded and default return paths.
                    if (res.lccInfo == null)
                    {
                        res.lccInfo = new LCCInfo();
                    }

                    return res;
                }
            }
            catch (Exception e)
            {
                Debugger.LogError("read config " + ConfigPath + " fail!");
                Debugger.LogException(e);
            }

            return new ConfigData()
            {
                lccInfo = new LCCInfo()
            };
        }

        public static bool SaveConfigData()
        {
            //保存到文件
            try
            {
                // Serializing Instance loads the file first if nothing has been read yet, so
                // saving before any load writes back whatever was on disk or the defaults.
                var json = JsonConvert.SerializeObject(Instance);
                File.WriteAllText(ConfigPath, json);

                return true;
            }
            catch (Exception e)
            {
                Debugger.LogError("write config " + ConfigPath + " fail!");
                Debugger.LogException(e);
            }

            return false;
        }
    }

    [SerializeField]
    public class LCCInfo
    {
        /// <summary>
        /// Newtonsoft constructs LCCInfo with these initializers and overwrites only keys present
        /// in the JSON, so a file lacking translationSpeed still ends up with 0.12.
        /// </summary>
        public bool environmentDataEnable = true;
        public bool isDetailsRendering = false;
        public bool isCollision = false;
        public bool showGridPlane = false;
        public bool acquisitionTrajectory = false;

        public float translationSpeed = 0.12f;
        public float movingSpeed = 0f;
        public float height = 0f;
        public int renderQuality = 1;
        public int measurementUnitType = 1;
        public int measurementUnitCategory = 1;
    }
}
