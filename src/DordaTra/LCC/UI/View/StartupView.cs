/*
 * Shows the startup screen, where a file is chosen either through a file dialog from the select
 * button or by dropping it onto the window. Both routes end in ToolBarController.LoadFile. On
 * success the view logs, closes itself and opens ToolBarView. Paths ending with
 * Const.PLY_EXTENSION first show a continue/cancel message box, and loading happens only if the
 * user continues. The drop subscription made in Start is removed in OnDestroy. Errors reported by
 * the file dialog are shown in the error message object, which is hidden on start and again at
 * each new selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DordaTra.LCC.App;
using DordaTra.LCC.Localization;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    /// <summary>
    /// Orders Vector2Int values by x first and uses y only to break ties. For example, (1,5) sorts
    /// before (2,0), and (1,2) sorts before (1,3). It returns 0 only when both components are
    /// equal.
    /// </summary>
    internal class Vector2IntComparer : IComparer<Vector2Int>
    {
        public int Compare(Vector2Int x, Vector2Int y)
        {
            if (x.x < y.x)
            {
                return -1;
            }
            else if (x.x > y.x)
            {
                return 1;
            }

            if (x.y < y.y)
            {
                return -1;
            }
            else if (x.y > y.y)
            {
                return 1;
            }

            return 0;
        }
    }

    public class StartupView : BaseView
    {
        public const string PATH = "ui/startup/startup_view";

        /// <summary>
        /// 选择文件按钮
        /// </summary>
        [SerializeField] private Button m_SelectBtn;

        [SerializeField] private GameObject m_ErrorMsgGo;

        [SerializeField] private TextMeshProUGUI m_ErrorMsgTmp;

        public static StartupView OpenView()
        {
            return Open<StartupView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;

        /// <summary>
        /// Hides any error text, wires the select button and subscribes to the shared drop event.
        /// </summary>
        private void Start()
        {
            m_ErrorMsgGo.SetActive(false);
            
            m_SelectBtn.onClick.AddListener(OnBtnSelect);

            // DragDropHandler.instance outlives this view, so the matching removal in OnDestroy
            // keeps drops from reaching a destroyed view.
            DragDropHandler.instance.fileDropEvent += FileDragDropHandler;
        }

        private void OnDestroy()
        {
            DragDropHandler.instance.fileDropEvent -= FileDragDropHandler;
        }
        
        /// <summary>
        /// Only the first path of a multi-file drop is used. A null array, an empty array or a
        /// null/empty first path returns without loading anything and without showing an error.
        /// </summary>
        private void FileDragDropHandler(string[] filePaths)
        {
            if (filePaths != null)
            {
                if (filePaths.Length > 0)
                {
                    string path = filePaths[0];
                    
                    if (string.IsNullOrEmpty(path))
                    {
                        return;
                    }
                    
                    // For PLY files the load runs only from the continue callback. The cancel
                    // callback is null, so cancelling leaves the startup view open and nothing
                    // loaded.
                    if (path.EndsWith(Const.PLY_EXTENSION))
                    {
                        MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_TIP,
                            LocalizationManager.GetTranslation("PLY_IMPORT_WARNING"),
                            LocalizationManager.GetTranslation("COMMON_CONTINUE_TO_IMPORT"),
                            ScriptLocalization.COMMON_CANCEL, () =>
                            {
                                if (ToolBarController.Instance.LoadFile(path))
                                {
                                    Debugger.Log("进入主场景");
                                    Close();
                                    ToolBarView.OpenView();
                                }
                            }, null);
                    }
                    else
                    {
                        // When LoadFile returns false the view simply stays open; no error message
                        // is set on this path.
                        if (ToolBarController.Instance.LoadFile(path))
                        {
                            Debugger.Log("进入主场景");
                            Close();
                            ToolBarView.OpenView();
                        } 
                    }
                }
            }
        }

        /// <summary>
        /// Clears the previous error before opening the dialog. OpenSelectFile receives the success
        /// callback with the chosen path and SetErrorMsg as the callback for error text.
        /// </summary>
        private void OnBtnSelect()
        {
            m_ErrorMsgGo.SetActive(false);
                    
            LCCCtrlMgr.Instance.OpenSelectFile(path =>
            {
                // This follows the same PLY-confirm-then-load flow as FileDragDropHandler, but the
                // path here is not checked for null or empty first.
                if (path.EndsWith(Const.PLY_EXTENSION))
                {
                    MessageBoxView.ShowWhetherMessage(ScriptLocalization.COMMON_TIP,
                        LocalizationManager.GetTranslation("PLY_IMPORT_WARNING"),
                        LocalizationManager.GetTranslation("COMMON_CONTINUE_TO_IMPORT"),
                        ScriptLocalization.COMMON_CANCEL, () =>
                        {
                            if (ToolBarController.Instance.LoadFile(path))
                            {
                                Debugger.Log("进入主场景");
                                Close();
                                ToolBarView.OpenView();
                            }
                        }, null);
                }
                else
                {
                    if (ToolBarController.Instance.LoadFile(path))
                    {
                        Debugger.Log("进入主场景");
                        Close();
                        ToolBarView.OpenView();
                    }   
                }
            }, SetErrorMsg);
        }

        /// <summary>
        /// Sets the text before activating the object, so the message is current when it appears.
        /// It stays visible until the next OnBtnSelect hides it.
        /// </summary>
        private void SetErrorMsg(string msg)
        {
            m_ErrorMsgTmp.text = msg;
            m_ErrorMsgGo.SetActive(true);
        }
    }
}
