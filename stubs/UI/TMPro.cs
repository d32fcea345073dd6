// Stand-in for TextMeshPro (TMPro): TMP_Text, TextMeshProUGUI, TextMeshPro (package not shipped).
// Headless: the text is kept as given (rich-text tags included) and nothing is rendered.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        /// <summary>Alpha of the vertex color.</summary>
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
