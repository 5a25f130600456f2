// Unity engine stand-in: TextAsset (a text asset keeps its text; loaded through the asset catalog).
namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text ?? ""; }

        public string text { get; }
    }
}
