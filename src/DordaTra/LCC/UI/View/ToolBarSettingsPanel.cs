/*
 * Settings panel that copies the stored values in AppMgr.Instance.Info into its toggles and
 * sliders on every enable, without raising change events, and forwards user edits to
 * ToolBarController. Listeners are attached once in Start, which runs after the first OnEnable.
 * The collision and acquisition trajectory toggles appear on only when the matching data exists,
 * and switching them on without that data shows a message and turns them back off. While a clip
 * box is open, ClipMgr's status event disables the collision toggle. Metric/imperial buttons write
 * the unit type and category and then redraw the selection sprites from Info. The empty button
 * hides the panel and raises ToolBarSettingsPanelActiveHandler with false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using DordaTra.LCC.App;
using DordaTra.LCC.Clip;
using DordaTra.LCC.Config;
using DordaTra.LCC.Localization;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    /// <summary>
    /// 工具栏设置面板
    /// </summary>
    public class ToolBarSettingsPanel : MonoBehaviour
    {
        [SerializeField] private Toggle m_EnvironmentDataTgl;
        [SerializeField] private Toggle m_DetailsTgl;
        [SerializeField] private Toggle m_CollisionTgl;
        [SerializeField] private Toggle m_GridPlaneTgl;
        [SerializeField] private Toggle m_AcquisitionTrajectoryTgl;
        [SerializeField] private Slider m_MoveSpeedSlider;
        [SerializeField] private Slider m_TranslationSpeedSlider;
        [SerializeField] private Slider m_HeightSlider;
        [SerializeField] private Toggle m_PerformanceTgl;
        [SerializeField] private Toggle m_BalanceTgl;
        [SerializeField] private Toggle m_UltraTgl;

        [SerializeField] private Button m_EmptyBtn;

        [SerializeField] private Button m_MetricBtn;
        [SerializeField] private Button m_ImperialBtn;

        [SerializeField] private RectTransform m_MetricRoot;
        [SerializeField] private Button m_MeterBtn;
        [SerializeField] private Button m_CentimeterBtn;

        [SerializeField] private RectTransform m_ImperialRoot;
        [SerializeField] private Button m_FeetBtn;
        [SerializeField] private Button m_InchBtn;

        /// <summary>
        /// Raised with false when OnEmptyBtnClickHandler hides the panel; this class never raises
        /// it with true.
        /// </summary>
        public event Action<bool> ToolBarSettingsPanelActiveHandler; 

        private void OnEnable()
        {
            // The WithoutNotify setters used below keep the listeners added in Start from firing,
            // so displaying the stored settings does not send them back through ToolBarController.
            LCCInfo info = AppMgr.Instance.Info;

            this.m_EnvironmentDataTgl.SetIsOnWithoutNotify(info.environmentDataEnable);
            this.m_DetailsTgl.SetIsOnWithoutNotify(info.isDetailsRendering);
            // Shown on only when the setting is enabled and collision data is present. For
            // example, isCollision true with HasCollision false displays off without changing the
            // stored setting.
            this.m_CollisionTgl.SetIsOnWithoutNotify(info.isCollision && LCCCtrlMgr.Instance.HasCollision);
            // Start subscribes to clip box changes only on the first show, so a clip box opened
            // before that is read here.
            OnClipBoxStatusChangedHandler(ClipMgr.Instance.ClipBoxStatus);
            this.m_GridPlaneTgl.SetIsOnWithoutNotify(info.showGridPlane);
            // Uses the same rule as collision, with HasPose as the data check.
            this.m_AcquisitionTrajectoryTgl.SetIsOnWithoutNotify(info.acquisitionTrajectory && LCCCtrlMgr.Instance.HasPose);
            this.m_MoveSpeedSlider.SetValueWithoutNotify(info.movingSpeed);
            this.m_HeightSlider.SetValueWithoutNotify(info.height);
            this.m_TranslationSpeedSlider.SetValueWithoutNotify(info.translationSpeed);
            // Values other than the RenderQualityType members leave all three quality toggles
            // unchanged from their last state.
            switch (info.renderQuality)
            {
                // 性能
                case (int)RenderQualityType.Performance:
                    // Each case sets all three toggles, so exactly one quality toggle shows as on
                    // for a recognised value.
                    this.m_PerformanceTgl.SetIsOnWithoutNotify(true);
                    this.m_BalanceTgl.SetIsOnWithoutNotify(false);
                    this.m_UltraTgl.SetIsOnWithoutNotify(false);
                    break;
                // 平衡
                case (int)RenderQualityType.Balance:
                    this.m_PerformanceTgl.SetIsOnWithoutNotify(false);
                    this.m_BalanceTgl.SetIsOnWithoutNotify(true);
                    this.m_UltraTgl.SetIsOnWithoutNotify(false);
                    break;
                // 极致
                case (int)RenderQualityType.Ultra:
                    this.m_PerformanceTgl.SetIsOnWithoutNotify(false);
                    this.m_BalanceTgl.SetIsOnWithoutNotify(false);
                    this.m_UltraTgl.SetIsOnWithoutNotify(true);
                    break;
            }
            
            // The unit choices are buttons rather than toggles, so their selection is shown by
            // sprites redrawn from Info.
            this.UpdateMeasurementStatus();
        }

        private void Start()
        {
            // Runs once, after the first OnEnable has filled in the values, so that initial fill
            // cannot trigger these listeners either way.
            this.m_EnvironmentDataTgl.onValueChanged.AddListener(ToolBarController.Instance.SetEnvironmentData);
            this.m_DetailsTgl.onValueChanged.AddListener(ToolBarController.Instance.SetDetailsRendering);
            // Collision and trajectory go through local handlers rather than directly to the
            // controller, because turning them on must first check that data exists.
            this.m_CollisionTgl.onValueChanged.AddListener(SetCollisionHandler);
            this.m_GridPlaneTgl.onValueChanged.AddListener(ToolBarController.Instance.SetGridPlane);
            this.m_AcquisitionTrajectoryTgl.onValueChanged.AddListener(SetAcquisitionTrajectoryHandler);
            this.m_MoveSpeedSlider.onValueChanged.AddListener(ToolBarController.Instance.SetMovingSpeed);
            this.m_HeightSlider.onValueChanged.AddListener(ToolBarController.Instance.SetHeight);
            this.m_TranslationSpeedSlider.onValueChanged.AddListener(ToolBarController.Instance.SetTranslationSpeed);
            this.m_EmptyBtn.onClick.AddListener(OnEmptyBtnClickHandler);
            // A toggle's onValueChanged fires for both on and off. The quality handlers act only
            // on true, so an off event never changes the quality.
            this.m_PerformanceTgl.onValueChanged.AddListener(OnPerformanceTglChangeHandler);
            this.m_BalanceTgl.onValueChanged.AddListener(OnBalanceTglChangeHandler);
            this.m_UltraTgl.onValueChanged.AddListener(OnUltraTglChangeHandler);
            
            this.m_MetricBtn.onClick.AddListener(OnMetricBtnClickHandler);
            this.m_ImperialBtn.onClick.AddListener(OnImperialBtnClickHandler);
            this.m_MeterBtn.onClick.AddListener(OnMeterBtnClickHandler);
            this.m_CentimeterBtn.onClick.AddListener(OnCentimeterBtnClickHandler);
            this.m_FeetBtn.onClick.AddListener(OnFeetBtnClickHandler);
            this.m_InchBtn.onClick.AddListener(OnInchBtnClickHandler);

            // The subscription lasts while the GameObject is inactive, so the collision toggle's
            // interactable state keeps tracking clip box changes while the panel is hidden; it is
            // removed in OnDestroy.
            ClipMgr.Instance.OnClipBoxStatusChangedHandler += OnClipBoxStatusChangedHandler;
        }

        private void OnDestroy()
        {
            ClipMgr.Instance.OnClipBoxStatusChangedHandler -= OnClipBoxStatusChangedHandler;
        }
        
        /// <summary>
        /// 碰撞体开关状态;裁剪框开启状态下碰撞体开关不能打开「碰撞功能」
        /// </summary>
        private void OnClipBoxStatusChangedHandler(ClipBoxStatus clipBoxStatus)
        {
            // Only ClipBoxStatus.None makes the toggle interactable. Any other status locks it but
            // changes neither its isOn value nor the collision setting.
            if (clipBoxStatus == ClipBoxStatus.None)
            {
                m_CollisionTgl.interactable = true;
            }
            else
            {
                m_CollisionTgl.interactable = false;
            }
        }
        
        /// <summary>
        /// Redraws both the measurement system choice and the unit within it from Info. The
        /// selected button gets the "btn-hover-bg" sprite, the other gets "transparent@4x4", and
        /// only the chosen system's root is shown. An unrecognised type leaves everything
        /// unchanged. A category from the other system, such as Metric with Feet, leaves the unit
        /// buttons as they were.
        /// </summary>
        private void UpdateMeasurementStatus()
        {
            LCCInfo info = AppMgr.Instance.Info;

            switch (info.measurementUnitType)
            {
                // 公制
                case (int)MeasurementUnitType.Metric:
                    m_MetricBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                    m_ImperialBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                    m_MetricRoot.gameObject.SetActive(true);
                    m_ImperialRoot.gameObject.SetActive(false);
                    switch (info.measurementUnitCategory)
                    {
                        // 米
                        case (int)MeasurementUnitCategory.Meter:
                            m_MeterBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                            m_CentimeterBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                            break;
                        // 厘米
                        case (int)MeasurementUnitCategory.Centimeter:
                            m_MeterBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                            m_CentimeterBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                            break;
                    }
                    break;
                // 英制
                case (int)MeasurementUnitType.Imperial:
                    m_MetricBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                    m_ImperialBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                    m_MetricRoot.gameObject.SetActive(false);
                    m_ImperialRoot.gameObject.SetActive(true);
                    switch (info.measurementUnitCategory)
                    {
                        // 英尺
                        case (int)MeasurementUnitCategory.Feet:
                            m_FeetBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                            m_InchBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                            break;
                        // 英寸
                        case (int)MeasurementUnitCategory.Inch:
                            m_FeetBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "transparent@4x4");
                            m_InchBtn.image.sprite = ResMgr.Instance.LoadSprite("main", "btn-hover-bg");
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Turning the toggle on without collision data makes no controller call. The message box
        /// callback then sets the toggle back off without notification, so SetCollision(false) is
        /// not sent either. The toggle shows on until the message is dismissed.
        /// </summary>
        private void SetCollisionHandler(bool isOn)
        {
            if (isOn)
            {
                if (LCCCtrlMgr.Instance.HasCollision)
                {
                    ToolBarController.Instance.SetCollision(true);
                }
                else
                {
                    MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP,
                        LocalizationManager.GetTranslation("SETTING_MISS_COLLISION_FILE"),
                        () =>
                        {
                            m_CollisionTgl.SetIsOnWithoutNotify(false);
                        }, false);
                }
            }
            else
            {
                ToolBarController.Instance.SetCollision(false);
            }
        }
        
        /// <summary>
        /// Uses the same rule as SetCollisionHandler, keyed on HasPose and the missing-poses
        /// message.
        /// </summary>
        private void SetAcquisitionTrajectoryHandler(bool isOn)
        {
            if (isOn)
            {
                if (LCCCtrlMgr.Instance.HasPose)
                {
                    ToolBarController.Instance.SetAcquisitionTrajectory(true);
                }
                else
                {
                    MessageBoxView.ShowOKMessage(ScriptLocalization.COMMON_TIP,
                        LocalizationManager.GetTranslation("SETTING_MISS_POSES_FILE"),
                        () =>
                        {
                            m_AcquisitionTrajectoryTgl.SetIsOnWithoutNotify(false);
                        }, false);
                }
            }
            else
            {
                ToolBarController.Instance.SetAcquisitionTrajectory(false);
            }
        }

        /// <summary>
        /// Hides the panel's own GameObject. The next time it is shown, OnEnable reloads every
        /// control from Info.
        /// </summary>
        private void OnEmptyBtnClickHandler()
        {
            gameObject.SetActive(false);
            ToolBarSettingsPanelActiveHandler?.Invoke(false);
        }

        /// <summary>
        /// Ignores the off event, so only the toggle that turns on sets the quality.
        /// </summary>
        private void OnPerformanceTglChangeHandler(bool isOn)
        {
            if (isOn)
            {
                ToolBarController.Instance.SetRenderQualityType(RenderQualityType.Performance);
            }
        }
        
        private void OnBalanceTglChangeHandler(bool isOn)
        {
            if (isOn)
            {
                ToolBarController.Instance.SetRenderQualityType(RenderQualityType.Balance);
            }
        }
        
        private void OnUltraTglChangeHandler(bool isOn)
        {
            if (isOn)
            {
                ToolBarController.Instance.SetRenderQualityType(RenderQualityType.Ultra);
            }
        }
        
        #region Measurement

        /// <summary>
        /// Switching system always resets the category to that system's first unit, Meter here. The
        /// type is written before the category, and the redraw comes last so it reads both new
        /// values.
        /// </summary>
        private void OnMetricBtnClickHandler()
        {
            ToolBarController.Instance.SetMeasurementUnitType(MeasurementUnitType.Metric);
            ToolBarController.Instance.SetMeasurementUnitCategory(MeasurementUnitCategory.Meter);
            
            this.UpdateMeasurementStatus();
        }

        private void OnImperialBtnClickHandler()
        {
            // Imperial resets the category to Feet, mirroring the Meter default for metric.
            ToolBarController.Instance.SetMeasurementUnitType(MeasurementUnitType.Imperial);
            ToolBarController.Instance.SetMeasurementUnitCategory(MeasurementUnitCategory.Feet);
            
            this.UpdateMeasurementStatus();
        }

        private void OnMeterBtnClickHandler()
        {
            // The unit buttons change only the category and leave the measurement system as it is.
            ToolBarController.Instance.SetMeasurementUnitCategory(MeasurementUnitCategory.Meter);
            
            this.UpdateMeasurementStatus();
        }

        private void OnCentimeterBtnClickHandler()
        {
            ToolBarController.Instance.SetMeasurementUnitCategory(MeasurementUnitCategory.Centimeter);
            
            this.UpdateMeasurementStatus();
        }

        private void OnFeetBtnClickHandler()
        {
            // Like the metric unit buttons, this writes only the category and then redraws from
            // Info.
            ToolBarController.Instance.SetMeasurementUnitCategory(MeasurementUnitCategory.Feet);
            
            this.UpdateMeasurementStatus();
        }

        private void OnInchBtnClickHandler()
        {
            ToolBarController.Instance.SetMeasurementUnitCategory(MeasurementUnitCategory.Inch);
            
            this.UpdateMeasurementStatus();
        }

        #endregion
    }
}
