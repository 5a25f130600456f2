// UI stand-in: the layout names the code uses. There is no layout pass: rebuilding does nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class ContentSizeFitter : UIBehaviour { }
}
