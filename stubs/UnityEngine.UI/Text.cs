// Stand-in for UnityEngine.UI's Text with UnityEngine's Font and TextAnchor (Unity is not on this
// machine): the text holds its string and style; its preferred size is measured as if every character
// were half as wide as the font size, wrapping at the rect's width; no glyphs are drawn.
using System.Linq;

namespace UnityEngine
{
    public class Font : Object { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";

        public virtual string text { get => m_Text; set { if (m_Text == value) return; m_Text = value ?? ""; SetVerticesDirty(); } }
        [field: SerializeField] public Font font { get; set; }
        [field: SerializeField] public int fontSize { get; set; } = 14;
        [field: SerializeField] public TextAnchor alignment { get; set; }

        float CharWidth => fontSize * 0.5f;
        string[] Lines => m_Text.Split('\n');

        public virtual float preferredWidth => Lines.Max(l => l.Length) * CharWidth;

        public virtual float preferredHeight
        {
            get
            {
                float width = rectTransform.rect.width;
                return Lines.Sum(l => width > 0 ? Mathf.Max(1, Mathf.CeilToInt(l.Length * CharWidth / width)) : 1) * fontSize;
            }
        }

        // No glyphs: the text's mesh is empty.
        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }
}
