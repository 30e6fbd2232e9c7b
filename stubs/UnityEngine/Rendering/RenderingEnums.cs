// Stand-in for the engine's rendering enums (UnityEngine and UnityEngine.Rendering), with the values this project names.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7, RFloat = 14 }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14,
        PVRTC_RGBA2 = 31, PVRTC_RGBA4 = 33, ETC2_RGBA1 = 46, ETC2_RGBA8 = 47
    }

    public enum FilterMode { Point = 0, Bilinear = 1 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public enum SpriteMeshType { FullRect = 0 }

    public enum LineTextureMode { Stretch = 0, Tile = 1 }

    public enum PrimitiveType { Plane = 4 }

    public enum MotionVectorGenerationMode { Object = 1, ForceNoMotion = 2 }

    public enum TransparencySortMode { Orthographic = 2 }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unity also defines Alpha (1) and All (15); masks built here hold colour channels only.
    /// </summary>
    [System.Flags]
    public enum ColorWriteMask { Blue = 2, Green = 4, Red = 8 }

    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }

    public enum RenderQueue { Geometry = 2000, Transparent = 3000 }

    public enum CompareFunction { Always = 8 }

    public enum StencilOp { Keep = 0 }

    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public enum LightProbeUsage { Off = 0, BlendProbes = 1 }

    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }

    public enum ShadowCastingMode { Off = 0, On = 1 }

    public enum GraphicsTier { Tier3 = 2 }
}
