using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Raises onClick on every click and onDoubleClick on the second click of a double click;
    /// a disabled button raises neither.
    /// </summary>
    public class MultifunctionButton : DoubleClickButton
    {
        public UnityEvent onClick = new UnityEvent();

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (enabled && eventData.button == PointerEventData.InputButton.Left)
            {
                onClick.Invoke();
                base.OnPointerClick(eventData);
            }
        }
    }
}
