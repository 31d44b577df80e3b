// Stand-in for Unity's UI and TextMeshPro components: plain holders of the values that the
// plug-in reads and writes. Nothing is drawn, and layout groups do not move their children.
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public RectTransform rectTransform => GetComponent<RectTransform>();
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class LayoutElement : Behaviour
    {
        public bool ignoreLayout { get; set; }
    }

    public abstract class LayoutGroup : Behaviour
    {
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        public string text { get; set; } = "";
    }
}
