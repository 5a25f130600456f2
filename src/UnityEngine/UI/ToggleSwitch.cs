/*
 * Keeps switchTarget's active state tied to the Toggle on this object. With isActiveReverse set,
 * the target is shown while the toggle is off and hidden while it is on; otherwise it follows the
 * toggle. Start applies the current state once, and every value change re-applies it.
 */
using UnityEngine.UI;

namespace UnityEngine.UI
{
    /// <summary>
    /// ToggleSwitch
    /// </summary>
    [RequireComponent(typeof(Toggle))]
    public class ToggleSwitch : MonoBehaviour
    {
        [SerializeField] private bool isActiveReverse = true;
        [SerializeField] private GameObject switchTarget;

        private Toggle _toggle;
        private void Start()
        {
            _toggle = GetComponent<Toggle>();

            if (switchTarget != null)
            {
                switchTarget.SetActive(isActiveReverse ? !_toggle.isOn : _toggle.isOn);
            }

            _toggle.onValueChanged.AddListener(OnToggleValueChangedHandler);
        }

        private void OnToggleValueChangedHandler(bool isOn)
        {
            ToggleValueChangedHandler(isOn);
        }

        /// <summary>
        /// 回调事件
        /// </summary>
        /// <param name="isOn"></param>
        private void ToggleValueChangedHandler(bool isOn)
        {
            if (switchTarget != null)
            {
                switchTarget.SetActive(isActiveReverse ? !isOn : isOn);
            }
        }
    }
}
