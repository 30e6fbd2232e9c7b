using UnityEngine;
using System.Collections.Generic;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Constants used by the model viewer.
    /// </summary>
    public static class Constants
    {
        #region Shader properties
        /// <summary>
        /// Shader color property ID.
        /// </summary>
        public static readonly int SHADER_COLOR = Shader.PropertyToID("_Color");

        /// <summary>
        /// Shader main texture property ID.
        /// </summary>
        public static readonly int SHADER_MAIN_TEX = Shader.PropertyToID("_MainTex");

        /// <summary>
        /// Shader cube texture property ID.
        /// </summary>
        public static readonly int SHADER_CUBE_TEX = Shader.PropertyToID("_Cube");

        /// <summary>
        /// Shader bump map property ID.
        /// </summary>
        public static readonly int SHADER_BUMP_MAP = Shader.PropertyToID("_BumpMap");

        /// <summary>
        /// Shader paint map property ID.
        /// </summary>
        public static readonly int SHADER_PAINT_MAP = Shader.PropertyToID("_PaintMap");

        /// <summary>
        /// Shader noise size property ID.
        /// </summary>
        public static readonly int SHADER_NOISE_SIZE = Shader.PropertyToID("_NoiseSizeCoeff");

        /// <summary>
        /// Shader noise density property ID.
        /// </summary>
        public static readonly int SHADER_NOISE_DENSITY = Shader.PropertyToID("_NoiseDensity");

        /// <summary>
        /// Shader specular highlights property ID.
        /// </summary>
        public static readonly int SHADER_SPECULAR_HIGHLIGHTS = Shader.PropertyToID("_SpecularHighlights");

        /// <summary>
        /// Shader offset property ID.
        /// </summary>
        public static readonly int SHADER_OFFSET = Shader.PropertyToID("_Offset");

        /// <summary>
        /// Shader mode property ID.
        /// </summary>
        public static readonly int SHADER_MODE = Shader.PropertyToID("_Mode");

        /// <summary>
        /// Shader source blend property ID.
        /// </summary>
        public static readonly int SHADER_SRC_BLEND = Shader.PropertyToID("_SrcBlend");

        /// <summary>
        /// Shader destination blend property ID.
        /// </summary>
        public static readonly int SHADER_DST_BLEND = Shader.PropertyToID("_DstBlend");

        /// <summary>
        /// Shader color mask property ID.
        /// </summary>
        public static readonly int SHADER_COLOR_MASK = Shader.PropertyToID("_ColorMask");

        /// <summary>
        /// Shader z write property ID.
        /// </summary>
        public static readonly int SHADER_Z_WRITE = Shader.PropertyToID("_ZWrite");

        /// <summary>
        /// Property ID for the shader's cull mode. The value is only an int handle, so it must be
        /// passed to a shader that declares "_CullMode".
        /// </summary>
        public static readonly int SHADER_CULL_MODE = Shader.PropertyToID("_CullMode");

        /// <summary>
        /// Shader stencil mask property ID.
        /// </summary>
        public static readonly int SHADER_STENCIL_MASK = Shader.PropertyToID("_Stencil");

        /// <summary>
        /// Shader stencil operation property ID.
        /// </summary>
        public static readonly int SHADER_STENCIL_OP = Shader.PropertyToID("_StencilOp");

        /// <summary>
        /// Shader stencil comparison operation property ID.
        /// </summary>
        public static readonly int SHADER_STENCIL_COMP = Shader.PropertyToID("_StencilComp");

        /// <summary>
        /// Shader specular selector property ID.
        /// </summary>
        public static readonly int SHADER_SPEC_SELECTOR = Shader.PropertyToID("_SpecSelector");

        /// <summary>
        /// Shader mark property ID.
        /// </summary>
        public static readonly int SHADER_MARK = Shader.PropertyToID("_Mark");

        /// <summary>
        /// Shader mask property ID.
        /// </summary>
        public static readonly int SHADER_MASK = Shader.PropertyToID("_Mask");

        /// <summary>
        /// Shader bl factor property ID.
        /// </summary>
        public static readonly int SHADER_BL_FACTOR = Shader.PropertyToID("_BLFactor");

        /// <summary>
        /// Shader transparency emittance property ID.
        /// </summary>
        public static readonly int SHADER_TR_EMITTANCE = Shader.PropertyToID("_TrEmittance");

        /// <summary>
        /// Shader transparency fresnel property ID.
        /// </summary>
        public static readonly int SHADER_TR_FRESNEL = Shader.PropertyToID("_TrFresnel");

        /// <summary>
        /// Shader transparency transmittance property ID.
        /// </summary>
        public static readonly int SHADER_TR_TRANSMITTANCE = Shader.PropertyToID("_TrTransmittance");

        /// <summary>
        /// Shader alpha property ID.
        /// </summary>
        public static readonly int SHADER_ALPHA = Shader.PropertyToID("_Alpha");

        /// <summary>
        /// Shader flashing property ID.
        /// </summary>
        public static readonly int SHADER_FLASHING = Shader.PropertyToID("_Flashing");

        /// <summary>
        /// Shader bump factor property ID.
        /// </summary>
        public static readonly int SHADER_BUMP_FACTOR = Shader.PropertyToID("_BumpFactor");

        /// <summary>
        /// Shader z-test property ID.
        /// </summary>
        public static readonly int SHADER_Z_TEST = Shader.PropertyToID("_ZTest");

        /// <summary>
        /// Shader glow stencil texture property ID.
        /// </summary>
        public static readonly int SHADER_GLOW_STENCIL_TX = Shader.PropertyToID("_StencilTex");

        /// <summary>
        /// Shader texel size property ID.
        /// </summary>
        public static readonly int SHADER_TEXEL_SIZE = Shader.PropertyToID("_TexelSize");

        /// <summary>
        /// Shader foil color property ID.
        /// </summary>
        public static readonly int SHADER_FOIL_COLOR = Shader.PropertyToID("_FoilColor");

        /// <summary>
        /// Shader depth peeling prev tex property ID.
        /// </summary>
        public static readonly int SHADER_DP_PREV_TEX = Shader.PropertyToID("_PrevDepthTex");

        /// <summary>
        /// Shader depth peeling main depth property ID.
        /// </summary>
        public static readonly int SHADER_DP_MAIN_DEPTH = Shader.PropertyToID("_MainDepthTex");

        /// <summary>
        /// Shader depth peeling normal texture property ID.
        /// </summary>
        public static readonly int SHADER_DP_NORMAL = Shader.PropertyToID("_NormalTex");

        /// <summary>
        /// Shader depth peeling depth0 texture property ID.
        /// </summary>
        public static readonly int SHADER_DP_DEPTH0_TEX = Shader.PropertyToID("_Depth0Tex");

        /// <summary>
        /// Shader depth peeling depth1 texture property ID.
        /// </summary>
        public static readonly int SHADER_DP_DEPTH1_TEX = Shader.PropertyToID("_Depth1Tex");

        /// <summary>
        /// Shader depth peeling depth2 texture property ID.
        /// </summary>
        public static readonly int SHADER_DP_DEPTH2_TEX = Shader.PropertyToID("_Depth2Tex");

        /// <summary>
        /// Shader depth peeling depth3 texture property ID.
        /// </summary>
        public static readonly int SHADER_DP_DEPTH3_TEX = Shader.PropertyToID("_Depth3Tex");

        /// <summary>
        /// Shader depth peeling layer0 texture property ID.
        /// </summary>
        public static readonly int SHADER_DP_LAYER0_TEX = Shader.PropertyToID("_Layer0Tex");

        /// <summary>
        /// Shader depth peeling layer1 texture property ID.
        /// </summary>
        public static readonly int SHADER_DP_LAYER1_TEX = Shader.PropertyToID("_Layer1Tex");

        /// <summary>
        /// Shader depth peeling layer2 texture property ID.
        /// </summary>
        public static readonly int SHADER_DP_LAYER2_TEX = Shader.PropertyToID("_Layer2Tex");

        /// <summary>
        /// Shader depth peeling layer3 texture property ID.
        /// </summary>
        public static readonly int SHADER_DP_LAYER3_TEX = Shader.PropertyToID("_Layer3Tex");

        /// <summary>
        /// Shader depth peeling mark texture property ID.
        /// </summary>
        public static readonly int SHADER_DP_MARK_TEX = Shader.PropertyToID("_MarkTex");

        /// <summary>
        /// Shader depth peeling outline color property ID.
        /// </summary>
        public static readonly int SHADER_DP_OUTLINE_COLOR = Shader.PropertyToID("_OutlineColor");

        /// <summary>
        /// Shader depth peeling mark property ID.
        /// </summary>
        public static readonly int SHADER_DP_MARK = Shader.PropertyToID("_Mark");

        /// <summary>
        /// Shader depth peeling mark y property ID.
        /// </summary>
        public static readonly int SHADER_DP_MARK_Y = Shader.PropertyToID("_MarkY");

        /// <summary>
        /// Shader depth viewport property ID.
        /// </summary>
        public static readonly int SHADER_VIEWPORT = Shader.PropertyToID("_Viewport");

        /// <summary>
        /// Shader rect property ID.
        /// </summary>
        public static readonly int SHADER_RECT = Shader.PropertyToID("_Rect");

        /// <summary>
        /// Shader view space light dir property ID.
        /// </summary>
        public static readonly int SHADER_VIEW_SPACE_LIGHT_DIR = Shader.PropertyToID("_ViewSpaceLightDir");

        /// <summary>
        /// Shader shadow view matrix property ID.
        /// </summary>
        public static readonly int SHADER_SHADOW_VIEW = Shader.PropertyToID("_ShadowView");

        /// <summary>
        /// Shader shadow projection matrix property ID.
        /// </summary>
        public static readonly int SHADER_SHADOW_PROJ = Shader.PropertyToID("_ShadowProj");

        /// <summary>
        ///  Shader shadow map property ID.
        /// </summary>
        public static readonly int SHADER_SHADOW_MAP = Shader.PropertyToID("_ShadowMap");

        /// <summary>
        ///  Shader shadow color property ID.
        /// </summary>
        public static readonly int SHADER_SHADOW_COLOR = Shader.PropertyToID("_ShadowColor");

        /// <summary>
        /// Shader shadow base tex property ID.
        /// </summary>
        public static readonly int SHADER_SHADOW_BASE_TEX = Shader.PropertyToID("_ShadowBaseTex");

        /// <summary>
        /// Shader shadow proj params property ID.
        /// </summary>
        public static readonly int SHADER_SHADOW_PROJ_PARAMS = Shader.PropertyToID("_ShadowProjParams");

        /// <summary>
        /// Shader blur radius property ID.
        /// </summary>
        public static readonly int SHADER_BLUR_RADIUS = Shader.PropertyToID("_Radius");

        /// <summary>
        /// Shader shadow intensity property ID.
        /// </summary>
        public static readonly int SHADER_SHADOW_INTENSITY = Shader.PropertyToID("_ShadowIntensity");

        /// <summary>
        /// Shader round corners radius property ID.
        /// </summary>
        public static readonly int SHADER_ROUND_CORNERS_RADIUS = Shader.PropertyToID("_WidthHeightRadius");

        /// <summary>
        /// Shader bkg color property ID.
        /// </summary>
        public static readonly int SHADER_BKG_COLOR = Shader.PropertyToID("_BkgColor");

        /// <summary>
        /// Shader outline color property ID.
        /// </summary>
        public static readonly int SHADER_OUTLINE_COLOR = Shader.PropertyToID("_OutlineColor");

        /// <summary>
        /// Shader button color property ID.
        /// </summary>
        public static readonly int SHADER_BUTTON_COLOR = Shader.PropertyToID("_ButtonColor");

        /// <summary>
        /// Shader extra data property ID.
        /// </summary>
        public static readonly int SHADER_EXTRA_DATA = Shader.PropertyToID("_ExtraData");

        /// <summary>
        /// Shader second icon texture id.
        /// </summary>
        public static readonly int SHADER_ICON_TEX2 = Shader.PropertyToID("_IconTex2");

        /// <summary>
        /// Shader first icon texture id.
        /// </summary>
        public static readonly int SHADER_ICON_TEX1 = Shader.PropertyToID("_IconTex1");

        /// <summary>
        /// Shader second button fade property id.
        /// </summary>
        public static readonly int SHADER_BUTTON2_FADE = Shader.PropertyToID("_Button2Fade");

        /// <summary>
        /// Shader first button fade property id.
        /// </summary>
        public static readonly int SHADER_BUTTON1_FADE = Shader.PropertyToID("_Button1Fade");

        /// <summary>
        /// Shader sinus and cosinus of angle between icons property id.
        /// </summary>
        public static readonly int SHADER_SIN_COS = Shader.PropertyToID("_SinCos");

        /// <summary>
        /// Property ID for the shader's fade amount. Like every ID here, it is resolved once when
        /// the class is first used and reused afterwards.
        /// </summary>
        public static readonly int SHADER_FADE = Shader.PropertyToID("_Fade");
        /// <summary>
        /// Property ID for the extra button value set on the button shader.
        /// </summary>
        public static readonly int SHADER_EXTRA_BUTTON = Shader.PropertyToID("_ExtraButton");
      
        #endregion

        #region Shader names

        /// <summary>
        /// Depth peeling first layer shader name.
        /// </summary>
        public static readonly string SN_DP_FIRST_LAYER = "Hidden/FirstLayerThickShader";

        /// <summary>
        /// Depth peeling first layer depth shader name.
        /// </summary>
        public static readonly string SN_DP_FIRST_LAYER_DEPTH = "Hidden/FirstLayerDepthShader";

        /// <summary>
        /// Depth peeling second layer shader name.
        /// </summary>
        public static readonly string SN_DP_SECOND_LAYER = "Hidden/SecondLayerShader";

        /// <summary>
        /// Depth peeling blend shader name.
        /// </summary>
        public static readonly string SN_DP_BLEND = "Hidden/DpBlend";

        /// <summary>
        /// Depth peeling transparent outline shader name.
        /// </summary>
        public static readonly string SN_DP_TRANSPARENT_OUTLINE = "Hidden/DpTransparentOutline";

        /// <summary>
        /// Depth peeling ghost shader name.
        /// </summary>
        public static readonly string SN_DP_GHOST = "Hidden/DpGhost";

        /// <summary>
        /// Depth peeling blend ghosts shader name.
        /// </summary>
        public static readonly string SN_DP_BLEND_GHOSTS = "Hidden/DpBlendGhosts";

        /// <summary>
        /// Depth peeling arrow.
        /// </summary>
        public static readonly string SN_DP_ARROW = "Hidden/DpArrow";

        /// <summary>
        /// Non physical blend of ghosts.
        /// </summary>
        public static readonly string SN_NP_BLEND_GHOSTS = "Hidden/NpBlendGhosts";

        /// <summary>
        /// Non physical clear pass.
        /// </summary>
        public static readonly string SN_NP_CLEAR = "Hidden/NpClear";

        /// <summary>
        /// Non physical mark pass.
        /// </summary>
        public static readonly string SN_NP_MARK = "Hidden/NpMark";

        /// <summary>
        /// Non physical outline shader.
        /// </summary>
        public static readonly string SN_NP_OUTLINE = "Hidden/NpOutline";

        /// <summary>
        /// Non physical stencil shader.
        /// </summary>
        public static readonly string SN_NP_STENCIL = "Hidden/NpStencilColor";

        /// <summary>
        /// Non physical ghost pass.
        /// </summary>
        public static readonly string SN_NP_GHOST = "Hidden/NpGhost";

        /// <summary>
        /// Shader to copy image to texture.
        /// </summary>
        public static readonly string SN_COPY_RECT = "Hidden/CopyRect";

        /// <summary>
        /// Shader to adjust the alpha channel of a render texture.
        /// </summary>
        public static readonly string SN_ADJUST_ALPHA = "Hidden/AdjustAlpha";

        /// <summary>
        /// Shader to blend end of pipe render texture with full render texture.
        /// </summary>
        public static readonly string SN_EOP_BLEND = "Hidden/EopBlend";

        /// <summary>
        /// Shader to create shadow map.
        /// </summary>
        public static readonly string SN_SHADOW_MAP = "Hidden/ShadowMap";

        /// <summary>
        /// Shader for shadow color.
        /// </summary>
        public static readonly string SN_SHADOW_COLOR = "Hidden/ShadowColor";

        /// <summary>
        /// Shader for shadow base texture.
        /// </summary>
        public static readonly string SN_SHADOW_BASE = "Hidden/ShadowBase";

        /// <summary>
        /// Shader for shadow base texture version 2.
        /// </summary>
        public static readonly string SN_SHADOW_BASE2 = "Hidden/ShadowBase2";

        /// <summary>
        ///  Shader to blur shadow textures.
        /// </summary>
        public static readonly string SN_SHADOW_BLUR = "Hidden/ShadowBlur";

        /// <summary>
        /// Shader for opaque objects with shadows.
        /// </summary>
        public static readonly string SN_OPAQUE_WITH_SHADOWS = "Hidden/ShadowReplacements";

        /// <summary>
        /// Shader that draws objects using specified zwrite and ztest values.
        /// </summary>
        public static readonly string SN_STANDARD_DEPTH = "Hidden/StandardDepth";

        /// <summary>
        /// Shader for single-pass first layer 
        /// </summary>
        public static readonly string SN_DP_FIRST_LAYER_ST = "Hidden/DpFirstLayerStandard";

        /// <summary>
        /// Shader for single-pass second layer 
        /// </summary>
        public static readonly string SN_DP_SECOND_LAYER_ST = "Hidden/DpSecondLayerStandard";

        /// <summary>
        /// Shader take a part of a texture and blit it into full texture
        /// </summary>
        public static readonly string SN_BLIT_RECT = "Hidden/BlitRect";

        /// <summary>
        /// Shader replaces color and alpha keeping original texture alpha (no DP)
        /// </summary>
        public static readonly string SN_BLEND_COPY = "Hidden/BlendCopy";

        /// <summary>
        /// Shader for rounding corners in button images
        /// </summary>
        public static readonly string SN_ROUNDED_CORNERS = "UI/RoundedCorners";

        /// <summary>
        /// Shader for combining end of pipe texture, shadow and background with environment (end-of-pipe)
        /// </summary>
        public static readonly string SN_EOP_BACKGROUND = "Hidden/EopBackground";

        /// <summary>
        /// Shader for rendering outlines in ODR mode
        /// </summary>
        public static readonly string SN_ODR_OUTLINE = "Hidden/ODROutline";

        /// <summary>
        /// Shader for rendering background-backlight foil in double-sided mode
        /// </summary>
        public static readonly string SN_FOIL_DOUBLE_SIDED = "Hidden/FoilDoubleSided";

        /// <summary>
        /// Shader for rendering background-backlight foil in one-sided mode
        /// </summary>
        public static readonly string SN_FOIL_ONE_SIDED = "Hidden/FoilOneSided";

        /// <summary>
        /// Order-independent texture clear shader
        /// </summary>
        public static readonly string SN_TEX_CLEAR = "Hidden/TexClear";

        #endregion

        #region Shader Keywords

        /// <summary>
        /// Shader keyword to enable the normal map.
        /// </summary>
        public static readonly string KW_NORMALMAP = "_NORMALMAP";

        /// <summary>
        /// Shader keyword to enable glitter effect on materials.
        /// </summary>
        public static readonly string KW_GLITTER = "_GLITTER";

        /// <summary>
        ///  Shader keyword to enable alpha test.
        /// </summary>
        public static readonly string KW_ALPHATEST_ON = "_ALPHATEST_ON";

        /// <summary>
        /// Shader keyword to enable alpha blend.
        /// </summary>
        public static readonly string KW_ALPHABLEND_ON = "_ALPHABLEND_ON";

        /// <summary>
        /// Shader keyword to enable alpha premultiply.
        /// </summary>
        public static readonly string KW_ALPHAPREMULTIPLY_ON = "_ALPHAPREMULTIPLY_ON";

        /// <summary>
        /// Shader keyword to disable specular highlights.
        /// </summary>
        public static readonly string KW_SPECULARHIGHLIGHTS_OFF = "_SPECULARHIGHLIGHTS_OFF";

        /// <summary>
        /// Shader keyword to enable foil effect.
        /// </summary>
        public static readonly string KW_FOIL_EFFECT = "FOIL_EFFECT";

        /// <summary>
        /// Shader keyword to enable color on both sides.
        /// </summary>
        public static readonly string KW_COLOR_ON_BOTH_SIDES = "COLOR_ON_BOTH_SIDES";

        /// <summary>
        /// Shader keyword to enable outline.
        /// </summary>
        public static readonly string KW_USE_OUTLINE = "USE_OUTLINE";

        /// <summary>
        /// Shader keyword to enable third layer.
        /// </summary>
        public static readonly string KW_USE_LAYER3 = "USE_LAYER3";

        /// <summary>
        /// Shader keyword to enable fourth layer.
        /// </summary>
        public static readonly string KW_USE_LAYER4 = "USE_LAYER4";

        /// <summary>
        /// Shader keyword to keep alpha.
        /// </summary>
        public static readonly string KW_KEEP_ALPHA = "KEEP_ALPHA";

        /// <summary>
        /// Shader keyword to enable blending of background brightness.
        /// </summary>
        public static readonly string KW_BLEND_BACKGROUND = "BLEND_BACKGROUND";

        /// <summary>
        /// Shader keyword to use fade in environment world shader
        /// </summary>
        public static readonly string KW_USE_FADE = "USE_FADE";

        /// <summary>
        /// Shader keyword to use ghosts in environment world shader
        /// </summary>
        public static readonly string KW_USE_GHOSTS = "USE_GHOSTS";

        /// <summary>
        /// Shader keyword to offset depth on decoration parts
        /// </summary>
        public static readonly string KW_USE_DECO_OFFSET = "USE_DECO_OFFSET";

        #endregion

        #region Material properties
        /// <summary>
        /// Material property block shared string value.
        /// </summary>
        public static readonly string MP_SHARED = "shared";

        /// <summary>
        /// Material property block decoration replacement string value.
        /// </summary>
        public static readonly string MP_DECORATION = "decoration_";

        /// <summary>
        /// Material property block paint replacement string value.
        /// </summary>
        public static readonly string MP_PAINT = "_paint_";

        /// <summary>
        /// Material property block shell replacement string value.
        /// </summary>
        public static readonly string MP_SHELL = "_shell";

        /// <summary>
        /// Material property block knobs replacement string value.
        /// </summary>
        public static readonly string MP_KNOBS = "knobs";

        /// <summary>
        /// Material property block tubes pins replacement string value.
        /// </summary>
        public static readonly string MP_TUBES_PINS = "tubespins";

        /// <summary>
        /// Material property block surface replacement string value.
        /// </summary>
        public static readonly string MP_SURFACE = "_surface_";

        /// <summary>
        /// Material property block flashing replacement string value.
        /// </summary>
        public static readonly string MP_FLASHING = "_flashing";

        /// <summary>
        /// Material property block stencil replacement string value.
        /// </summary>
        public static readonly string MP_STENCIL = "_stencil";

        /// <summary>
        /// Material property block mark replacement string value.
        /// </summary>
        public static readonly string MP_MARK = "_mark_";

        /// <summary>
        /// Material property block ghost replacement string value.
        /// </summary>
        public static readonly string MP_GHOST = "_ghost";

        /// <summary>
        /// Material property block bag replacement string value.
        /// </summary>
        public static readonly string MP_BAG = "_bag";

        #endregion

        #region NPS Tutorial
        /// <summary>
        /// The file path to the NPS tutorial video that uses the low res texture
        /// </summary>
        public static readonly string NPS_RESOURCE_VIDEO_LOW = "NpsVideo/Get_Parents_01_Music_And_SFX_low";
        /// <summary>
        /// The file path to the NPS tutorial video that uses the high res texture
        /// </summary>
        public static readonly string NPS_RESOURCE_VIDEO_HIGH = "NpsVideo/Get_Parents_01_Music_And_SFX_high";
        #endregion

        #region Miscellaneous
        /// <summary>
        /// Path of the skeleton object, relative to the model's root transform.
        /// </summary>
        public static readonly string SKELETON_NAME = "Rig/Skeleton";

        /// <summary>
        /// Names of the parts shared across models. The field is readonly but the list is not, so
        /// any change to its contents is seen by every caller.
        /// </summary>
        public static readonly List<string> COMMON_PARTS_NAMES = new List<string> { "Knobs", "Pins", "Tubes" };

        /// <summary>
        /// Non physical ghost alpha.
        /// </summary>
        public static readonly float N_GHOST_ALPHA = 0.25f;

        /// <summary>
        /// Base width for selecting the outline size base on the current screen width.
        /// </summary>
        public static readonly float BASE_WIDTH_FOR_OUTLINE = 640.0f;

        /// <summary>
        /// Stencil id for selection.
        /// </summary>
        public static readonly float SELECTION_STENCIL_ID = 1.0f;

        /// <summary>
        /// Orthographic frame maximun percentage of frame height for frame mode. 
        /// </summary>
        public static readonly float ORTHO_MAX_PERCENTAGE_OF_SCREEN_HEIGHT_FOR_FRAME = 0.2f;

        /// <summary>
        /// Orthographic frame minimun horizontal space for checkmark button in perspective mode.
        /// </summary>
        public static readonly float ORTHO_MIN_HORIZONTAL_SPACE_FOR_CHECKMARK = 0.2f;

        /// <summary>
        /// Orthographic frame minimun horizontal space in perspective mode.
        /// </summary>
        public static readonly float ORTHO_MIN_HORIZONTAL_SPACE = 0.05f;

        /// <summary>
        /// Orthographic frame minimun vertical space in perspective mode.
        /// </summary>
        public static readonly float ORTHO_MIN_VERTICAL_SPACE = 0.05f;

        /// <summary>
        /// Orthographic frame bar horizontal size.
        /// </summary>
        public static readonly float ORTHO_FRAME_HORIZONTAL_SIZE = 0.3f;

        /// <summary>
        /// Orthographic frame bar vertical size.
        /// </summary>
        public static readonly float ORTHO_FRAME_VERTICAL_SIZE = 0.2f;

        /// <summary>
        /// Orthographic fade animation duration.
        /// </summary>
        public static readonly float ORTHO_FADE_ANIMATION_DURATION = 0.8f;

        #endregion
    }
}
