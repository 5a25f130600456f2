// HighlightPlus stand-in: highlight effect, its profile and the selection manager keep their state; nothing is drawn.
using UnityEngine;

namespace HighlightPlus
{
    public class HighlightProfile : ScriptableObject { }

    public class HighlightEffect : MonoBehaviour
    {
        public HighlightProfile profile;

        public bool highlighted { get; private set; }

        public void ProfileLoad(HighlightProfile profile) => this.profile = profile;

        public void SetHighlighted(bool state) => highlighted = state;
    }

    // One selection at a time: selecting another object unselects the current one.
    public class HighlightManager : MonoBehaviour
    {
        private Transform _selected;

        public void SelectObject(Transform t)
        {
            if (_selected != null && _selected != t) UnselectObject(_selected);
            _selected = t;
            var effect = t.GetComponent<HighlightEffect>();
            if (effect == null) effect = t.gameObject.AddComponent<HighlightEffect>();
            effect.SetHighlighted(true);
        }

        public void UnselectObject(Transform t)
        {
            var effect = t != null ? t.GetComponent<HighlightEffect>() : null;
            if (effect != null) effect.SetHighlighted(false);
            if (_selected == t) _selected = null;
        }
    }
}
