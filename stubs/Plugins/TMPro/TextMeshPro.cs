// Stand-in for TMPro.TextMeshPro (TextMesh Pro): the text component placed in the 3D scene.
namespace TMPro
{
    /// <summary>Text in the scene, where one world unit holds ten points of font size.</summary>
    public class TextMeshPro : TMP_Text
    {
        internal override float UnitsPerPoint
        {
            get { return 0.1f; }
        }
    }
}
