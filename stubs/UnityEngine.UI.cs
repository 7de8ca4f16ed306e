/*
 * Stand-in for the engine's UI library (UnityEngine.UI and UnityEngine.EventSystems): the
 * components the plug-in and the stand-in game use, holding their settings and drawing nothing.
 */
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class LayoutGroup : UIBehaviour { }

    public class HorizontalLayoutGroup : LayoutGroup { }

    public class LayoutElement : UIBehaviour
    {
        public bool ignoreLayout;
    }

    public class Graphic : UIBehaviour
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
