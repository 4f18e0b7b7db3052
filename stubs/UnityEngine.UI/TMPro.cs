// Stand-in for TextMesh Pro's text components (not on this machine): they hold their text; nothing is
// drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";

        public virtual string text { get => m_text; set { if (m_text == value) return; m_text = value ?? ""; SetVerticesDirty(); } }
    }

    public class TextMeshPro : TMP_Text { }
}
