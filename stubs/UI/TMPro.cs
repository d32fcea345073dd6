// Stand-in for TextMeshPro (TMPro): TMP_Text, TextMeshProUGUI, TextMeshPro (package not shipped).
// Headless: the text is kept as given (rich-text tags included) and nothing is rendered.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, Midline = 4610, Justified = 544
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void SetText(string sourceText, bool syncTextInputBox)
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

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        /// <summary>Rough size estimate (half an em per character, 1.2 em per line): no font metrics headless.</summary>
        public float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in m_text.Split('\n'))
                {
                    longest = Mathf.Max(longest, line.Length);
                }
                return longest * m_fontSize * 0.5f;
            }
        }

        public float preferredHeight
        {
            get { return m_text.Length == 0 ? 0f : m_text.Split('\n').Length * m_fontSize * 1.2f; }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
