// TextMeshPro stand-in: TMP_Text/TextMeshProUGUI keep their text; preferred sizes follow a plain rule
// (width = characters of the longest line * fontSize * 0.5, height = lines * fontSize * 1.2).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }

        public float fontSize { get => m_fontSize; set => m_fontSize = value; }

        public Vector2 GetPreferredValues(string text)
        {
            if (string.IsNullOrEmpty(text)) return Vector2.zero;
            var lines = text.Split('\n');
            int longest = 0;
            foreach (var line in lines) longest = Mathf.Max(longest, line.Length);
            return new Vector2(longest * m_fontSize * 0.5f, lines.Length * m_fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
