/*
 * Stand-in for the text library (TextMesh Pro): text components that hold what the plug-in sets.
 */
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset { }

    public enum TextAlignmentOptions { Midline }

    public class TMP_Text : Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public TextAlignmentOptions alignment;
        public bool enableAutoSizing;
        public float fontSizeMin, fontSizeMax;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
