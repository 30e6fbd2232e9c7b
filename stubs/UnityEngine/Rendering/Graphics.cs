// Stand-in for UnityEngine.Graphics, Gizmos, Light and UnityEngine.Rendering.OnDemandRendering: a renderer that draws nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Draw calls of the renderer. Nothing is drawn, so the targets keep their contents.
    /// </summary>
    public class Graphics
    {
        public static GraphicsTier activeTier
        {
            get { return GraphicsTier.Tier3; }
        }

        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
        }
    }

    /// <summary>
    /// Scene-view drawing aids; only the colour is kept.
    /// </summary>
    public class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    /// <summary>
    /// A light of the scene; it keeps its settings.
    /// </summary>
    public class Light : Behaviour
    {
        [SerializeField] private int _cullingMask = -1;
        [SerializeField] private float _intensity = 1f;

        public int cullingMask
        {
            get { return _cullingMask; }
            set { _cullingMask = value; }
        }

        public float intensity
        {
            get { return _intensity; }
            set { _intensity = value; }
        }
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Renders only every renderFrameInterval-th frame while the loop keeps updating. The device
    /// rate without a set target is 30 frames a second, the loop's default step.
    /// </summary>
    public class OnDemandRendering
    {
        private const int DeviceFrameRate = 30;
        private static int _renderFrameInterval = 1;

        public static int renderFrameInterval
        {
            get { return _renderFrameInterval; }
            set { _renderFrameInterval = System.Math.Max(1, value); }
        }

        public static int effectiveRenderFrameRate
        {
            get { return (Application.targetFrameRate > 0 ? Application.targetFrameRate : DeviceFrameRate) / _renderFrameInterval; }
        }

        public static bool willCurrentFrameRender
        {
            get { return Time.frameCount % _renderFrameInterval == 0; }
        }
    }
}
