// Stand-in for TMPro.TMP_TextInfo and TMPro.TMP_LinkInfo (TextMesh Pro): the links read from a text's tags.
namespace TMPro
{
    /// <summary>What was read from a text: its links, in the order they appear.</summary>
    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;

        internal TMP_TextInfo(TMP_LinkInfo[] links)
        {
            linkInfo = links;
        }
    }

    /// <summary>A &lt;link="id"&gt; span: its id and the visible characters it covers.</summary>
    public struct TMP_LinkInfo
    {
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        private readonly string _linkId;

        internal TMP_LinkInfo(string linkId, int firstCharacterIndex, int length)
        {
            _linkId = linkId;
            linkTextfirstCharacterIndex = firstCharacterIndex;
            linkTextLength = length;
        }

        public string GetLinkID()
        {
            return _linkId ?? string.Empty;
        }
    }
}
