using System.Numerics;

namespace LEGO.DBILib.Internal
{
/// <summary>
/// The camera settings a sub-build or view gives in the file. DerivedDataGenerator turns them into
/// the View.Camera that readers use.
/// </summary>
internal class BICamera
{
    public enum Type
    {
        /// <summary>The custom camera, placed by the focus point and distance when a distance is given.</summary>
        Standard,
        /// <summary>The camera of the enclosing sub-build.</summary>
        Inherited,
        /// <summary>An orthographic camera looking at the focus point from the front (along -Z).</summary>
        OrthographicFront
    }

    public CameraInfo CustomCamera { get; set; }
    public Type CameraType { get; set; }
    public Vector3 FocusPoint { get; set; }
    /// <summary>
    /// 0 when the file gives none, and then the custom camera keeps its own placement.
    /// </summary>
    public float CameraDistance { get; set; }
    public float? ScaleFactor { get; set; }
}
}
