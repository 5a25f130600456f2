/*
 * Label for one measured value. The Number setter formats a length or an area in the unit chosen
 * in AppMgr's info, adds a localized suffix, then forces the layout and the TextMeshAdaptor to
 * update. Pointer enter and exit on its hover group are reported with Index when Hoverable is set.
 * Callers switch the background between the normal and hover heights.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DordaTra.LCC.App;

namespace DordaTra.LCC.UI.View
{
    public class NumberItem : MonoBehaviour
    {
        [SerializeField]
        Image m_BgImg;

        [SerializeField]
        TextMeshProUGUI m_NumberTMP;

        [SerializeField]
        TextMeshAdaptor m_TextMeshAdaptor;

        [SerializeField]
        HoverBoundsGroup m_HoverBoundsGroup;

        [SerializeField]
        HoverBounds m_HoverBounds;

        /// <summary>
        /// Background height in the normal state; SetHoverHeight swaps it for m_HoverHeight.
        /// </summary>
        [SerializeField]
        float m_NormalHeight = 35f;

        [SerializeField]
        float m_HoverHeight = 80f;

        /// <summary>
        /// Last raw value given to Number, kept so RefreshMeasureUnit can format it again.
        /// </summary>
        float _number;

        /// <summary>
        /// Carries Index, with true on enter and false on exit.
        /// </summary>
        public event Action<int, bool> OnHoverHandler;

        public MeasureType MeasureType { get; set; }

        public int GroupIndex { get; set; }

        public int Index { get; set; }

        public bool Hoverable { get; set; }

        /// <summary>
        /// Write-only; places the label in its parent's local space.
        /// </summary>
        public Vector3 Center { set
            {
                transform.localPosition = value;
            } 
        }

        /// <summary>
        /// MeasureType must be set before assigning, because the format depends on it; with None or
        /// an unmatched unit the text stays as it was.
        /// </summary>
        public float Number { set
            {
                _number = value;

                switch (MeasureType)
                {
                    case MeasureType.Distance:
                        {
                            switch (SingletonMono<AppMgr>.Instance.Info.measurementUnitCategory)
                            {
                                case (int)DordaTra.LCC.App.MeasurementUnitCategory.Meter:
                                    // For example, 2.456 in meters shows as 2.46 followed by the
                                    // translated meter suffix.
                                    m_NumberTMP.text = $"{value:F2}{I2.Loc.LocalizationManager.GetTranslation("MEASURE_METER", true, 0, true)}";
                                    break;
                                case (int)DordaTra.LCC.App.MeasurementUnitCategory.Centimeter:
                                    m_NumberTMP.text = $"{DordaTra.Common.Utils.MathematicsUtil.Meter2Centimeter(value):F2}{I2.Loc.LocalizationManager.GetTranslation("MEASURE_CENTIMETER", true, 0, true)}";
                                    break;
                                case (int)DordaTra.LCC.App.MeasurementUnitCategory.Feet:
                                    m_NumberTMP.text = $"{DordaTra.Common.Utils.MathematicsUtil.Meter2Feet(value):F2}{I2.Loc.LocalizationManager.GetTranslation("MEASURE_FEET", true, 0, true)}";
                                    break;
                                case (int)DordaTra.LCC.App.MeasurementUnitCategory.Inch:
                                    // Inch values get three decimals; all other units get two.
                                    m_NumberTMP.text = $"{DordaTra.Common.Utils.MathematicsUtil.Meter2Inch(value):F3}{I2.Loc.LocalizationManager.GetTranslation("MEASURE_INCH", true, 0, true)}";
                                    break;
                                default:
                                    break;
                            }
                            break;
                        }
                    case MeasureType.Area:
                        {
                            switch (SingletonMono<AppMgr>.Instance.Info.measurementUnitCategory)
                            {
                                case (int)DordaTra.LCC.App.MeasurementUnitCategory.Meter:
                                    // Area values follow the same unit choice, using the square
                                    // conversions.
                                    m_NumberTMP.text = $"{value:F2}{I2.Loc.LocalizationManager.GetTranslation("MEASURE_SQUARE_METER", true, 0, true)}";
                                    break;
                                case (int)DordaTra.LCC.App.MeasurementUnitCategory.Centimeter:
                                    m_NumberTMP.text = $"{DordaTra.Common.Utils.MathematicsUtil.SquareMeter2SquareCentimeter(value):F2}{I2.Loc.LocalizationManager.GetTranslation("MEASURE_SQUARE_CENTIMETER", true, 0, true)}";
                                    break;
                                case (int)DordaTra.LCC.App.MeasurementUnitCategory.Feet:
                                    m_NumberTMP.text = $"{DordaTra.Common.Utils.MathematicsUtil.SquareMeter2SquareFeet(value):F2}{I2.Loc.LocalizationManager.GetTranslation("MEASURE_SQUARE_FEET", true, 0, true)}";
                                    break;
                                case (int)DordaTra.LCC.App.MeasurementUnitCategory.Inch:
                                    m_NumberTMP.text = $"{DordaTra.Common.Utils.MathematicsUtil.SquareMeter2SquareInch(value):F3}{I2.Loc.LocalizationManager.GetTranslation("MEASURE_SQUARE_INCH", true, 0, true)}";
                                    break;
                                default:
                                    break;
                            }

                            break;
                        }
                    default:
                        break;
                }

                // Rebuilt immediately so the text size is current before the adaptor updates.
                LayoutRebuilder.ForceRebuildLayoutImmediate(m_NumberTMP.rectTransform);
                m_TextMeshAdaptor.ForceUpdate();
            }
        }

        /// <summary>
        /// Read from m_HoverBounds, not from the m_HoverBoundsGroup field that Start subscribes to.
        /// </summary>
        public HoverBoundsGroup HoverBoundsGroup { get { return m_HoverBounds.HoverBoundsGroup; } }

        void Start()
        {
            // The text itself does not catch pointer events.
            m_NumberTMP.raycastTarget = false;

            m_HoverBoundsGroup.onPointerEnter.AddListener(OnPointEnterHandler);
            m_HoverBoundsGroup.onPointerExit.AddListener(OnPointExitHandler);
        }

        void OnDestroy()
        {
            m_HoverBoundsGroup.onPointerEnter.RemoveListener(OnPointEnterHandler);
            m_HoverBoundsGroup.onPointerExit.RemoveListener(OnPointExitHandler);
        }

        public void SetHoverHeight()
        {
            var size = m_BgImg.rectTransform.sizeDelta;
            size.y = m_HoverHeight;
            m_BgImg.rectTransform.sizeDelta = size;
        }

        public void SetNormalHeight()
        {
            var size = m_BgImg.rectTransform.sizeDelta;
            size.y = m_NormalHeight;
            m_BgImg.rectTransform.sizeDelta = size;
        }

        /// <summary>
        /// Re-runs the Number setter on the stored value, which formats it in the unit currently
        /// set in AppMgr.
        /// </summary>
        public void RefreshMeasureUnit(MeasurementUnitCategory measurementUnitCategory)
        {
            Number = _number;
        }

        void OnPointEnterHandler(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Hover events are dropped unless Hoverable is set.
            if (Hoverable)
            {
                OnHoverHandler?.Invoke(Index, true);
            }
        }

        void OnPointExitHandler(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (Hoverable)
            {
                OnHoverHandler?.Invoke(Index, false);
            }
        }
    }
}
