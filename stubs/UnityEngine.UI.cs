/*
 * Stand-in for the engine's UI library (UnityEngine.UI): the components the plug-in and the
 * stand-in game use, holding their settings and drawing nothing.
 */
namespace UnityEngine.UI
{
    public class LayoutGroup : MonoBehaviour { }

    public class HorizontalLayoutGroup : LayoutGroup { }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout;
    }

    public class Graphic : MonoBehaviour
    {
        public Color color;
        public bool raycastTarget = true;
    }

    public class Image : Graphic { }

    public struct Navigation
    {
        public Mode mode;
        public enum Mode { Automatic }
    }
}
