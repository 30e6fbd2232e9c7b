// Stand-in for TMPro.TMP_TextInfo, TMPro.TMP_LinkInfo and TMPro.TMP_CharacterInfo (TextMesh Pro): the links read from a
// text's tags and where its characters were laid out.
namespace TMPro
{
    /// <summary>What was read from a text: its links, in the order they appear, and its visible characters.</summary>
    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo;
        public TMP_CharacterInfo[] characterInfo;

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

    /// <summary>A visible character and its corners in the text's local space.</summary>
    public struct TMP_CharacterInfo
    {
        public char character;
        public UnityEngine.Vector3 bottomLeft;
        public UnityEngine.Vector3 topRight;
    }
}
