using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Raises onDoubleClick on the second click of a double click.
    /// </summary>
    public class DoubleClickButton : MonoBehaviour, IPointerClickHandler
    {
        public UnityEvent onDoubleClick = new UnityEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (enabled && eventData.button == PointerEventData.InputButton.Left && eventData.clickCount == 2)
            {
                onDoubleClick.Invoke();
            }
        }
    }
}
