// Stand-in for TMPro.TMP_Text (TextMesh Pro): keeps the text and works out its links and layout; draws nothing.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Base of the text components. Nothing is drawn: the text is kept as set, its rich-text tags are read for
    /// links, and its layout is measured with a fixed advance (each character 0.5 em wide, lines 1.2 em high,
    /// words wrapped at the width of the rect, starting at its top-left corner) for link hits and bounds.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        internal const float CharacterAdvance = 0.5f;
        internal const float LineHeight = 1.2f;

        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;

        private string _parsedSource;
        private string _visibleText = "";
        private TMP_TextInfo _textInfo;

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        /// <summary>Links found in the text, parsed again whenever the text changed, and its characters as laid out now.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                Parse();
                float em = m_fontSize * UnitsPerPoint;
                Rect area = rectTransform.rect;
                Vector2[] positions = Layout(_visibleText, area.width, em, out float width, out int lines);
                var characters = new TMP_CharacterInfo[positions.Length];
                for (int i = 0; i < positions.Length; i++)
                {
                    characters[i].character = _visibleText[i];
                    characters[i].bottomLeft = new Vector3(area.xMin + positions[i].x, area.yMax - positions[i].y - LineHeight * em, 0f);
                    characters[i].topRight = new Vector3(area.xMin + positions[i].x + CharacterAdvance * em, area.yMax - positions[i].y, 0f);
                }
                _textInfo.characterInfo = characters;
                return _textInfo;
            }
        }

        /// <summary>Bounds of the measured text in local space.</summary>
        public Bounds bounds
        {
            get
            {
                Parse();
                float em = m_fontSize * UnitsPerPoint;
                Rect area = rectTransform.rect;
                Layout(_visibleText, area.width, em, out float width, out int lines);
                float height = lines * LineHeight * em;
                var center = new Vector3(area.xMin + width * 0.5f, area.yMax - height * 0.5f, 0f);
                return new Bounds(center, new Vector3(width, height, 0f));
            }
        }

        /// <summary>Local units per point of font size.</summary>
        internal virtual float UnitsPerPoint
        {
            get { return 1f; }
        }

        public void SetText(string sourceText, bool syncTextInputBox = true)
        {
            text = sourceText;
        }

        /// <summary>
        /// Index of the link whose characters cover the point given in the rect's own units, measured from its
        /// top-left corner (x right, y down); -1 when none does.
        /// </summary>
        internal int LinkAt(float x, float down)
        {
            Parse();
            float em = m_fontSize * UnitsPerPoint;
            Vector2[] positions = Layout(_visibleText, rectTransform.rect.width, em, out float width, out int lines);
            TMP_LinkInfo[] links = _textInfo.linkInfo;
            for (int i = 0; i < links.Length; i++)
            {
                int end = links[i].linkTextfirstCharacterIndex + links[i].linkTextLength;
                for (int c = links[i].linkTextfirstCharacterIndex; c < end; c++)
                {
                    Vector2 p = positions[c];
                    if (x >= p.x && x < p.x + CharacterAdvance * em && down >= p.y && down < p.y + LineHeight * em)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        private void Parse()
        {
            if (_textInfo != null && ReferenceEquals(_parsedSource, m_text))
            {
                return;
            }

            var visible = new StringBuilder();
            var links = new List<TMP_LinkInfo>();
            string linkId = null;
            int linkStart = 0;
            string source = m_text;
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                int close = c == '<' ? source.IndexOf('>', i) : -1;
                if (close > i + 1 && IsTagStart(source[i + 1]))
                {
                    string tag = source.Substring(i + 1, close - i - 1);
                    if (tag.StartsWith("link="))
                    {
                        linkId = tag.Substring(5).Trim('"', '\'');
                        linkStart = visible.Length;
                    }
                    else if (tag == "/link" && linkId != null)
                    {
                        links.Add(new TMP_LinkInfo(linkId, linkStart, visible.Length - linkStart));
                        linkId = null;
                    }
                    i = close;
                    continue;
                }
                visible.Append(c);
            }

            _visibleText = visible.ToString();
            _textInfo = new TMP_TextInfo(links.ToArray());
            _parsedSource = source;
        }

        private static bool IsTagStart(char c)
        {
            return char.IsLetter(c) || c == '/' || c == '#';
        }

        /// <summary>Top-left corner of each character, from the top-left of the text (x right, y down).</summary>
        private static Vector2[] Layout(string visible, float wrapWidth, float em, out float width, out int lines)
        {
            var positions = new Vector2[visible.Length];
            float advance = CharacterAdvance * em;
            float x = 0f;
            int line = 0;
            width = 0f;
            for (int i = 0; i < visible.Length; i++)
            {
                char c = visible[i];
                if (c == '\n')
                {
                    positions[i] = new Vector2(x, line * LineHeight * em);
                    x = 0f;
                    line++;
                    continue;
                }

                bool wordStart = !char.IsWhiteSpace(c) && (i == 0 || char.IsWhiteSpace(visible[i - 1]));
                if (wordStart && x > 0f && wrapWidth > 0f)
                {
                    int wordEnd = i;
                    while (wordEnd < visible.Length && !char.IsWhiteSpace(visible[wordEnd]))
                    {
                        wordEnd++;
                    }
                    if (x + (wordEnd - i) * advance > wrapWidth)
                    {
                        x = 0f;
                        line++;
                    }
                }

                positions[i] = new Vector2(x, line * LineHeight * em);
                x += advance;
                width = Mathf.Max(width, x);
            }
            lines = visible.Length == 0 ? 0 : line + 1;
            return positions;
        }
    }
}
