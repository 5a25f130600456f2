/*
 * Boots the application: a singleton that lives across scene loads and, on Start, sets up logging
 * and language. It then parses the process command line into AppMgr, LCCCtrlMgr,
 * TransitionController, NetConfig and PublishController state, applies the debug settings from
 * ConfigData, and chooses the first screen. AppInitialize must finish before Startup, because
 * Startup branches on the IsCommandLineStart flag, and only the argument parsing sets it. A
 * command-line start reaches EntryMain after a short delay, and EntryMain opens the view that
 * matches the LCCMode and saved file path left by parsing; any other launch shows a notice whose
 * confirmation quits.
 */
using System;
using UnityEngine;
using I2.Loc;
using Dordatra.Log;
using DordaTra.LCC.App;
using DordaTra.LCC.Config;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Network;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;
using DordaTra.LCC.UI.View;
using System.Collections.Generic;
using Com.Unity.Common.Utils;
using Com.Dordatra.Monitor;

namespace DordaTra.LCC.App
{
    public class AppEntry : SingletonMono<AppEntry>
    {
        /// <summary>
        /// Build number and time are only written to the log at startup; they come from these
        /// serialized fields or from the BuildNO and BuildTime setters.
        /// </summary>
        [Tooltip("build号")]
        [SerializeField] private string m_BuildNO;                                   //build号
        [Tooltip("build时间")]
        [SerializeField] private string m_BuildTime;                                 //build时间

        public string BuildNO
        {
            get => m_BuildNO;
            set => m_BuildNO = value;
        }

        public string BuildTime
        {
            get => m_BuildTime;
            set => m_BuildTime = value;
        }

        private void Awake()
        {
            // Assigns the singleton before any Start runs; DontDestroyOnLoad keeps this object,
            // and the Invoke calls it schedules later, alive across scene loads.
            Instance = this;

            DontDestroyOnLoad(gameObject);
        }

        private void Start()
        {
            AppInitialize();
            Startup();
        }

        /// <summary>
        /// app初始化
        /// </summary>
        private void AppInitialize()
        {
            //文件日志 初始化
            OutLogger.instance.baseDir = Application.persistentDataPath;
            // The system language only sets a default, which a language segment parsed further
            // down overrides; anything other than the Chinese variants or Japanese falls back to
            // English.
            if (Application.systemLanguage == SystemLanguage.Chinese
                || Application.systemLanguage == SystemLanguage.ChineseSimplified
                || Application.systemLanguage == SystemLanguage.ChineseTraditional)
            {
                AppMgr.Instance.SetLanguage(Const.LANGUAGE_KEY_CN);
            }
            else if (Application.systemLanguage == SystemLanguage.Japanese)
            {
                AppMgr.Instance.SetLanguage(Const.LANGUAGE_KEY_JP);
            }
            else
            {
                AppMgr.Instance.SetLanguage(Const.LANGUAGE_KEY_EN);
            }
            Debugger.Log("build version:" + Application.version);
            Debugger.Log("build NO:" + BuildNO);
            Debugger.Log("build time:" + BuildTime);
            Debugger.Log("lcc sdk version:" + LCCCtrlMgr.Instance.GetLCCSDKVersion());

            Loom.Initialize();
            string filePath = string.Empty;

            // Only arguments that start with Const.ARG_TYPE are parsed. Each is split on '|', and
            // Param.ToArg turns each segment into a type/value pair; segments it cannot parse come
            // back null and are skipped. Segments are applied in order, so a later segment
            // overrides an earlier one of the same kind.
            string[] commandLineArgs = System.Environment.GetCommandLineArgs();
            foreach (var item in commandLineArgs)
            {
                Debugger.Log("studio arg:" + item);
                if (!string.IsNullOrEmpty(item) && item.StartsWith(Const.ARG_TYPE))
                {
                    var argList = item.Split("|", StringSplitOptions.None);
                    if (argList != null && argList.Length > 0)
                    {
                        List<Param> paramList = new List<Param>(item.Length);
                        foreach (var s in argList)
                        {
                            paramList.Add(Param.ToArg(s));
                        }

                        foreach (var param in paramList)
                        {
                            if (param != null)
                            {
                                Debugger.Log($"param:{param}");
                                switch (param.type)
                                {
                                    // Marks a command-line start and resets the mode to Normal;
                                    // because segments run in order, this segment coming after a
                                    // successful transition segment overwrites Transition mode.
                                    case Const.ARG_TYPE:
                                        Debugger.Log("program start with command line.");
                                        AppMgr.Instance.IsCommandLineStart = true;
                                        AppMgr.Instance.LCCMode = LCCMode.Normal;
                                        break;

                                    case Const.ARG_LANGUAGE:
                                        Debugger.Log("set language:" + param.value);
                                        // Values other than the three known keys are ignored, so
                                        // the language chosen from the system stays.
                                        switch (param.value)
                                        {
                                            case Const.LANGUAGE_KEY_CN:
                                                AppMgr.Instance.SetLanguage(Const.LANGUAGE_KEY_CN);
                                                break;

                                            case Const.LANGUAGE_KEY_EN:
                                                AppMgr.Instance.SetLanguage(Const.LANGUAGE_KEY_EN);
                                                break;

                                            case Const.LANGUAGE_KEY_JP:
                                                AppMgr.Instance.SetLanguage(Const.LANGUAGE_KEY_JP);
                                                break;
                                        }

                                        break;

                                    case Const.ARG_LCC_URL:
                                        // Only paths ending in .splat or .lcc are taken, and other
                                        // values leave filePath as it was; the last accepted path
                                        // among the URL segments wins.
                                        if (param.value.EndsWith(".splat"))
                                        {
                                            filePath = param.value;
                                        }
                                        else if (param.value.EndsWith(".lcc"))
                                        {
                                            filePath = param.value;
                                        }
                                        break;

                                    // Only paths ending in .ply are taken; EntryMain later asks
                                    // for confirmation before loading them.
                                    case Const.ARG_PLY_URL:
                                        if (param.value.EndsWith(".ply"))
                                        {
                                            filePath = param.value;
                                        }
                                        break;

                                    case Const.ARG_TRANSITION:
                                        {
                                            // The directory must be set before LoadLCCTransition
                                            // is called; on failure an error box is shown and
                                            // LCCMode keeps whatever value earlier segments gave
                                            // it.
                                            TransitionController.Instance.TransitionDir = param.value;
                                            if (TransitionController.Instance.LoadLCCTransition())
                                            {
                                                AppMgr.Instance.LCCMode = LCCMode.Transition;
                                            }
                                            else
                                            {
                                                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP,
                                               LocalizationManager.GetTranslation("TRANSITION_DATA_ERROR"), null);
                                            }
                                        }
                                        break;

                                    case Const.ARG_API_URL:
                                        NetConfig.HttpServer = param.value;
                                        break;

                                    case Const.ARG_COUNTRY:
                                        PublishController.Instance.PublishCountry = param.value;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            // An empty result leaves LCCCtrlMgr.SavedPath untouched, and EntryMain then opens the
            // start view unless something else set that path.
            if (!string.IsNullOrEmpty(filePath))
            {
                Debugger.Log("lcc path:" + filePath);
                LCCCtrlMgr.Instance.SavedPath = filePath;
            }

            //debug commands，调试开启/关闭
            AppMgr.Instance.IsDebug = ConfigData.Instance.debug;
            OutLogger.instance.logScreen = ConfigData.Instance.debug;

            // 是否展示零平面
            AppMgr.Instance.ShowZeroPlane = ConfigData.Instance.lccInfo.showGridPlane;

            //Fps monitor
            if (ConfigData.Instance.debug)
            {
                // A missing prefab only skips the instantiation; InitFpsMonitor is still scheduled
                // half a second later through Invoke.
                var fpsMonitorPrefab = ResMgr.Instance.Load<GameObject>("prefabs/fpsMonitor/fpsMonitor");
                if (fpsMonitorPrefab)
                {
                    GameObject.Instantiate(fpsMonitorPrefab);
                }

                Invoke(nameof(InitFpsMonitor), 0.5f);
            }
        }

        private void InitFpsMonitor()
        {
            // The audio module is switched to Automatic only when the main camera carries an
            // AudioListener; the monitor is enabled either way.
            AudioListener audioListener = AppMgr.Instance.MainCamera.GetComponent<AudioListener>();
            if (audioListener)
            {
                FpsMonitorManager.Instance.AudioListener = audioListener;
                FpsMonitorManager.Instance.AudioModuleState = FpsMonitorManager.ModuleState.Automatic;
            }

            FpsMonitorManager.Instance.Enable();
        }

        private void Startup()
        {
            // The title bar opens on every launch, before the views for the chosen mode.
            TitleBarView.OpenView();

            // A launch without the Const.ARG_TYPE segment shows the start view plus a notice whose
            // OK button quits the application; a command-line launch reaches EntryMain 0.2 s later
            // through Invoke.
            if (AppMgr.Instance.IsCommandLineStart)
            {
                //命令行启动
                Invoke(nameof(EntryMain), 0.2f);
            }
            else
            {
                StartupView.OpenView();

                MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("COMMON_ILLEGAL_LAUNCH_TIP"),
                    () =>
                    {
                        Debugger.Log("application quit !");
                        Application.Quit();
                    });
            }
        }

        private void EntryMain()
        {
            // Reads the state left by argument parsing. For example, a segment for
            // Const.ARG_PLY_URL whose value ends in .ply leaves Normal mode with that path, so the
            // confirmation box appears; Continue loads the file and opens the tool bar, while
            // Cancel falls back to the start view.
            switch (AppMgr.Instance.LCCMode)
            {
                case LCCMode.None:
                    StartupView.OpenView();
                    break;

                case LCCMode.Normal:
                    // Normal mode without a saved path opens the start view instead of the tool
                    // bar.
                    if (!string.IsNullOrEmpty(LCCCtrlMgr.Instance.SavedPath))
                    {
                        if (LCCCtrlMgr.Instance.SavedPath.EndsWith(Const.PLY_EXTENSION))
                        {
                            MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_TIP, LocalizationManager.GetTranslation("PLY_IMPORT_WARNING"),
                                LocalizationManager.GetTranslation("COMMON_CONTINUE_TO_IMPORT"), ScriptLocalization.COMMON_CANCEL,
                                () =>
                                {
                                    LCCCtrlMgr.Instance.SetFilePath(LCCCtrlMgr.Instance.SavedPath);

                                    ToolBarView.OpenView();
                                }, () =>
                                {
                                    StartupView.OpenView();
                                });
                        }
                        else
                        {
                            LCCCtrlMgr.Instance.SetFilePath(LCCCtrlMgr.Instance.SavedPath);

                            ToolBarView.OpenView();
                        }
                    }
                    else
                    {
                        StartupView.OpenView();
                    }
                    break;

                // Transition mode ignores SavedPath and opens the master transition space whose
                // data was loaded during parsing.
                case LCCMode.Transition:
                    //开启transition空间
                    TransitionController.Instance.OpenMasterTransitionSpace();

                    ToolBarView.OpenView();
                    break;
            }
        }
    }
}
