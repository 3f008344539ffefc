// Stand-in for UnityEngine.UI (Unity UI package): Graphic, Image and Text. Not Unity's code.
// Nothing is drawn: each keeps what it is given. Text.preferredWidth is a plain estimate:
// half the font size per character.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
        public TextAnchor alignment = TextAnchor.UpperLeft;
        public int fontSize = 14;

        public float preferredWidth => text.Length * fontSize * 0.5f;
    }
}
