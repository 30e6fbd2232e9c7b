// Stand-in for TMPro.TextMeshProUGUI (TextMesh Pro): the UI text component.
namespace TMPro
{
    /// <summary>Text on a canvas; measured and kept as <see cref="TMP_Text"/> describes.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
