/*
 * Drives an edit panel for moving or rotating the transform on `LCCCtrlMgr.Instance` with an
 * `AxisController` gizmo, and for resetting or saving that transform. `Start` wires the four
 * buttons, the gizmo events and an observer on `RecordView.PATH`. `OnClose` undoes those
 * registrations and removes the gizmo. `ShowEditor` sets `_isShow`, and every gizmo handler checks
 * that flag before touching the model or the camera. `_isMove` and `_isRotate` track which mode
 * button is highlighted; the gizmo exists only while one of them is on and the editor is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using DordaTra.LCC.App;
using DordaTra.LCC.Axis.Controller;
using DordaTra.LCC.UI.View;
using DordaTra.LCC.Localization;
using RuntimeGizmos;

namespace DordaTra.LCC.UI.View
{
    public class PLYView : BaseView
    {
        public const string PATH = "ui/ply/ply_view";

        [SerializeField]
        private RectTransform m_EditRoot;

        [SerializeField]
        private Button m_MoveBtn;
        [SerializeField]
        private Button m_RotateBtn;
        [SerializeField]
        private Button m_ResetBtn;
        [SerializeField]
        private Button m_SaveBtn;

		[SerializeField]
		private Image m_MoveSelectedImg;
		[SerializeField]
		private Image m_RotateSelectedImg;

		/// <summary>
		/// Checked first by all three axis handlers, so gizmo events arriving while the editor is
		/// hidden change neither the model nor camera input.
		/// </summary>
		private bool _isShow;
		/// <summary>
		/// At most one of `_isMove` and `_isRotate` is true; both become false only after the
		/// active mode button is clicked again, which also removes the gizmo.
		/// </summary>
		private bool _isMove;
		private bool _isRotate;

		public static PLYView OpenView()
        {
            return Open<PLYView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;

		/// <summary>
		/// Starts in move mode with the move highlight on, matching the `TransformType.Move` that
		/// `CreateAxis` sets; the gizmo itself is created only by `ShowEditor(true)` or a mode
		/// click.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();
			_isMove = true;
			_isRotate = false;
			m_MoveSelectedImg.gameObject.SetActive(true);
			m_RotateSelectedImg.gameObject.SetActive(false);
		}

		private void Start()
		{
			m_MoveBtn.onClick.AddListener(OnMoveBtnClickHandler);
			m_RotateBtn.onClick.AddListener(OnRotateBtnClickHandler);
			m_ResetBtn.onClick.AddListener(OnResetBtnClickHandler);
			m_SaveBtn.onClick.AddListener(OnSaveBtnClickHandler);
			AxisController.Instance.OnAxisChangedHandler += OnAxisChangedHandler;
			AxisController.Instance.OnAxisOperateStartHandler += OnAxisOperateStartHandler;
			AxisController.Instance.OnAxisOperateFinishHandler += OnAxisOperateFinishHandler;
			Common.Observers.Facade.Instance.RegisterObserver(RecordView.PATH, OnViewChangedHandler);
		}

		public override void OnClose()
		{
			base.OnClose();
			AxisController.Instance.OnAxisChangedHandler -= OnAxisChangedHandler;
			AxisController.Instance.OnAxisOperateStartHandler -= OnAxisOperateStartHandler;
			AxisController.Instance.OnAxisOperateFinishHandler -= OnAxisOperateFinishHandler;
			Common.Observers.Facade.Instance.RemoveObserver(RecordView.PATH, OnViewChangedHandler);
			RemoveAxis();
		}

		/// <summary>
		/// A `RecordView` open notice hides the editor and its gizmo, and a close notice brings
		/// both back; other notice types are ignored.
		/// </summary>
		private void OnViewChangedHandler(Common.Observers.Interfaces.INotification note)
		{
			switch (note.Type)
			{
				case Const.OPEN:
					ShowEditor(false);
					break;
				case Const.CLOSE:
					ShowEditor(true);
					break;
			}
		}

		/// <summary>
		/// Always attaches the gizmo in move mode with scaling off; `OnRotateBtnClickHandler`
		/// switches the type to rotate after this call.
		/// </summary>
		private void CreateAxis()
		{
			AxisController.Instance.CreateAxis(LCCCtrlMgr.Instance.transform);
			AxisController.Instance.TransformType = TransformType.Move;
			AxisController.Instance.Scalable = false;
		}

		/// <summary>
		/// Copies position and rotation into the model; scale is dropped, which fits the gizmo
		/// being non-scalable.
		/// </summary>
		private void OnAxisChangedHandler(Vector3 pos, Quaternion rotation, Vector3 scale)
		{
			if (_isShow == false)
				return;
			LCCCtrlMgr.Instance.Position = pos;
			LCCCtrlMgr.Instance.Rotation = rotation;
		}

		/// <summary>
		/// Camera operation is turned off for the length of a gizmo drag and turned back on by
		/// `OnAxisOperateFinishHandler`.
		/// </summary>
		private void OnAxisOperateStartHandler()
		{
			if (_isShow == false)
				return;
			AppMgr.Instance.CameraOperateEnable = false;
		}

		private void OnAxisOperateFinishHandler()
		{
			if (_isShow == false)
				return;
			AppMgr.Instance.CameraOperateEnable = true;
		}

		private void RemoveAxis()
		{
			AxisController.Instance.RemoveAxis(LCCCtrlMgr.Instance.transform);
		}

		public void ShowEditor(bool show)
        {
			_isShow = show;
			if (show)
			{
				CreateAxis();
                m_EditRoot.gameObject.SetActive(true);
			}
			else
			{
				RemoveAxis();
                m_EditRoot.gameObject.SetActive(false);
            }
		}

		/// <summary>
		/// Clicking the active Move button turns it off and removes the gizmo, leaving
		/// `TransformType` as it was. Otherwise `_isMove` is false here, so the gizmo is rebuilt
		/// when the type is still Move, or when it is Rotate with rotate off. For example, Move
		/// toggled off and then clicked again rebuilds it. Switching from an active Rotate keeps
		/// the existing gizmo and only changes its type.
		/// </summary>
		private void OnMoveBtnClickHandler()
		{
			if (_isMove)
			{
				RemoveAxis();
				_isMove = false;
				m_MoveSelectedImg.gameObject.SetActive(false);
				return;
			}
			else if(_isMove == false && AxisController.Instance.TransformType == TransformType.Move ||
				_isRotate == false && AxisController.Instance.TransformType == TransformType.Rotate) 
			{
				CreateAxis();
			}

			m_MoveSelectedImg.gameObject.SetActive(true);
			m_RotateSelectedImg.gameObject.SetActive(false);
			AxisController.Instance.TransformType = TransformType.Move;
			_isMove = true;
			_isRotate = false;
		}

		/// <summary>
		/// Mirror of the Move handler with the roles swapped: an active Rotate toggles off, and
		/// otherwise the gizmo is rebuilt only if no mode is currently live.
		/// </summary>
		private void OnRotateBtnClickHandler()
		{
			if (_isRotate)
			{
				RemoveAxis();
				_isRotate = false;
				m_RotateSelectedImg.gameObject.SetActive(false);
				return;
			}
			else if(_isRotate == false && AxisController.Instance.TransformType == TransformType.Rotate ||
				_isMove == false && AxisController.Instance.TransformType == TransformType.Move)
			{
				CreateAxis();
			}
			m_MoveSelectedImg.gameObject.SetActive(false);
			m_RotateSelectedImg.gameObject.SetActive(true);

			AxisController.Instance.TransformType = TransformType.Rotate;
			_isRotate = true;
			_isMove = false;
		}

		/// <summary>
		/// The transform is reset first, and `SynchronousAxis` runs after it.
		/// </summary>
		private void OnResetBtnClickHandler()
		{
			LCCCtrlMgr.Instance.ResetLCCTransform();
			AxisController.Instance.SynchronousAxis();
		}

		/// <summary>
		/// `SavePLYTransform` returns whether the save worked; success shows a short prompt, and
		/// failure shows an OK box under the common error title.
		/// </summary>
		private void OnSaveBtnClickHandler()
		{
			if (LCCCtrlMgr.Instance.SavePLYTransform())
			{
				MessageBoxView.ShowPrompt(LocalizationManager.GetTranslation("COMMON_DATA_SAVED"));
			}
			else
			{
				MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_ERROR_TIP, LocalizationManager.GetTranslation("COMMON_DATA_SAVE_FAIL"));
			}
		}
	}
}
