// UI stand-in: the layout names the code uses. Rebuilding does nothing; the one layout pass is a horizontal group's.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class ContentSizeFitter : UIBehaviour { }

    /// <summary>The layout pass of a horizontal group (child size not controlled, middle left): the active children side by
    /// side from the left edge, each keeping its own width, run in LateUpdate so it is done by the end of the frame.</summary>
    public class HorizontalLayoutGroup : UIBehaviour
    {
        protected virtual void LateUpdate()
        {
            var rect = ((RectTransform)transform).rect;
            float x = rect.xMin;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf || !(child is RectTransform rt)) continue;
                var size = rt.rect.size;
                rt.localPosition = new Vector3(x + size.x * rt.pivot.x, rect.center.y + size.y * (rt.pivot.y - 0.5f), rt.localPosition.z);
                x += size.x;
            }
        }
    }
}
