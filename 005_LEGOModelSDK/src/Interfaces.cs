using System;
using LEGO.ModelSDK.Assets;
using UnityEngine;

namespace LEGO.ModelSDK
{
    /// <summary>
    /// Maps bundle assets to their cached entries; the entries come from an XML asset.
    /// </summary>
    public interface ICacheManifest
    {
        CachedAssetBundle GetBundleEntry(BundleAsset asset);

        /// <summary>
        /// Entries are read from this XML asset, so lookups may only reflect what has been loaded
        /// through it.
        /// </summary>
        void LoadFromAsset(XmlAsset asset);
    }

    public interface IContentChecker
    {
        /// <summary>
        /// Writes out issues with the content
        /// </summary>
        /// <param name="errorType">Type of content error</param>
        /// <param name="errorMessage">Message to display when error encountered</param>
        void RecordError(ContentErrorType errorType, string errorMessage);
    }

    /// <summary>
    /// An interface for classes that want to generate REST calls. Classes should implement the SendRESTRequest function so
    /// that GameManagerRemote can recieve the request as an event, then start a coroutine to handle the response from the server.
    /// </summary>
    public interface IRESTRequestListener
    {
        /// <summary>
        /// Send the RESTful request as an event. Then, the class that sent the request should handle the response itself.
        /// GameManager.Instance.StartCoroutine(HandleRESTRequest(...));
        /// </summary>
        /// <param name="guid">associates request with class by passing and retrieving guid</param>
        /// <param name="url">url for the rest call.</param>
        /// <param name="requestType">GET, POST, DELETE</param>
        /// <param name="postData">POST data to be sent</param>
        void SendRESTRequest(string guid, string url, string requestType, string postData);
    }

    /// <summary>
    /// Rendering instruction base class
    /// </summary>
    public interface IRenderingInstruction
    {
        /// <summary>
        /// Identifies the concrete rendering instruction behind this interface.
        /// </summary>
        RenderingInstruction GetRenderingInstruction();

        /// <summary>
        /// Reads from source and writes into destination for the given camera.
        /// </summary>
        void Render(RenderTexture source, RenderTexture destination, Camera currentCamera);

        /// <summary>
        /// Returns the texture this pass wrote, so later passes can take it as their input.
        /// </summary>
        RenderTexture GetOutputRT();
    }

    /// <summary>
    /// An RI which blends two sources together, such as UI and a 3D background
    /// </summary>
    public interface IRenderingInstructionBlend : IRenderingInstruction
    {
        void SetOutline(bool on);

        void SetOutlineColor(Color color);

        void SetTexelSize(Vector2 texelSize);

        void SetOutlineThickness(float thickness);

        void SetLayers(int layers);

        void SetGhost(bool on);

        /// <summary>
        /// When on, the blended result is kept so it can be reused rather than computed again.
        /// </summary>
        void CacheOutput(bool on);
    }

    /// <summary>
    /// An RI which blends a source with alpha compositing
    /// </summary>
    public interface IRenderingInstructionBlendAlpha : IRenderingInstruction
    {
        void SetLayers(int layers);

        void SetAlpha(float alpha);

        /// <summary>
        /// Chooses whether the pass writes into the pipeline's shared render texture.
        /// </summary>
        void UsePipelineRT(bool use);
    }

    /// <summary>
    /// Allows us to optionally not blend the previews immediately with the background
    /// </summary>
    public interface IRenderingInstructionBlendAlphaSnapshot : IRenderingInstructionBlendAlpha, IRenderingInstruction
    {
        /// <summary>
        /// When off, previews stay unblended so the background can be composited later.
        /// </summary>
        void SetBlendBackground(bool on);
    }

    /// <summary>
    /// Simply copies the viewport and puts it into an RT for other passes to use
    /// </summary>
    public interface IRenderingInstructionCopyViewport : IRenderingInstruction
    {
        void SetFlipImage(bool on);

        /// <summary>
        /// The mesh used to draw the copied viewport.
        /// </summary>
        void SetCopyMesh(Mesh mesh);

        void SetSourceTexture(RenderTexture texture);
    }

    /// <summary>
    /// Calculates and samples from a shadow map
    /// </summary>
    public interface IRenderingInstructionDepthPeeling
    {
        /// <summary>
        /// The soft-shadow camera and base plane are used together with the main shadow camera when
        /// the map is built.
        /// </summary>
        void RenderShadowMap(Camera shadowCamera, Camera softShadowCamera, GameObject basePlaneObject);
    }

    /// <summary>
    /// An RI which anti-aliases the final output for screenshots
    /// </summary>
    public interface IRenderingInstructionODR : IRenderingInstruction
    {
        void EnableGhosts(bool on);

        void SetOutlineColor(Color color);

        void SetTexelSize(Vector2 texelSize);

        void SetOutlineThickness(float thickness);
    }

    /// <summary>
    /// An RI which draws all objects in the scene that are opaque in a single pass.
    /// </summary>
    public interface IRenderingInstructionOpaque : IRenderingInstruction
    {
        /// <summary>
        /// Clear the depth texture attached to the output
        /// </summary>
        /// <param name="on"></param>
        void SetClearDepthTexture(bool on);

        /// <summary>
        /// Render shadows from shadow casters
        /// </summary>
        /// <param name="on"></param>
        void SetRenderShadows(bool on);

        void SetUseCameraData(bool on);

        void SetBackgroundData(Texture tex, Color bkgColor, Color overlayColor);
    }

    /// <summary>
    /// The opaque pass for ghosted bricks, with optional arrows.
    /// </summary>
    public interface IRenderingInstructionOpaqueGhost : IRenderingInstruction
    {
        void IncludeArrows(bool include);

        void SetBackgroundData(Texture tex, Color bkgColor, Color overlayColor);
    }

    /// <summary>
    /// A reduced opaque pass that takes only background data.
    /// </summary>
    public interface IRenderingInstructionOpaqueLite : IRenderingInstruction
    {
        void SetBackgroundData(Texture tex, Color bkgColor, Color overlayColor);
    }

    /// <summary>
    /// An RI which draws all objects in the scene that are opaque in a single pass.
    /// This is the pathway for LoadModelHelper
    /// </summary>
    public interface IRenderingInstructionOpaqueLiteEop : IRenderingInstructionOpaqueLite, IRenderingInstruction
    {
        RenderTexture GetRenderTexture();
    }

    /// <summary>
    /// An RI used for snapshot and video generation. Designed to be a single RI that handles most
    /// of the background and opaque geometry processing.
    /// </summary>
    public interface IRenderingInstructionOpaqueSnapshot : IRenderingInstructionOpaqueLite, IRenderingInstruction
    {
        void SetCullingMask(int mask);

        /// <summary>
        /// A layer mask added to the culling mask on low tiers.
        /// </summary>
        void SetLowTierExtraLayers(int lowTierMask);

        void SetClearColor(Color c);

        void SetClearFlags(CameraClearFlags clearFlags);

        /// <summary>
        /// Resets alpha in the destination so that later alpha blending starts from a known value.
        /// </summary>
        void ClearAlpha(RenderTexture destination);
    }

    public interface IRenderingInstructionShadow : IRenderingInstruction
    {
        void SetRenderShadows(bool on);
    }

    /// <summary>
    /// An RI which draws all objects in the scene that are transparent in a single pass.
    /// </summary>
    public interface IRenderingInstructionTransparent : IRenderingInstruction
    {
        void SetLayers(int layers);

        void SetRenderStandardObjects(bool on);
    }

    /// <summary>
    /// Generic rendering instruction for things like video and snapshot generation
    /// </summary>
    public interface IRenderingInstructionTransparentSnapshot : IRenderingInstructionTransparent, IRenderingInstruction
    {
        void SetCullingMask(int mask);
    }

    public interface IRenderingInstructionUI : IRenderingInstruction
    {
        void SetBlendTexture(RenderTexture texture);
    }

    /// <summary>
    /// Marks the instructions of the simple pipeline, which finds them through this interface.
    /// </summary>
    public interface IRenderingInstructionSimple
    {
    }

    /// <summary>
    /// Draws the outline of the highlighted bricks.
    /// </summary>
    public interface IRenderingInstructionOutline : IRenderingInstruction
    {
    }

    /// <summary>
    /// Draws the step's arrows.
    /// </summary>
    public interface IRenderingInstructionArrows : IRenderingInstruction
    {
    }

    /// <summary>
    /// The reduced opaque pass for generated images.
    /// </summary>
    public interface IRenderingInstructionOpaqueLiteGen : IRenderingInstructionOpaqueLite
    {
    }

    /// <summary>
    /// The reduced opaque pass for the element list.
    /// </summary>
    public interface IRenderingInstructionOpaqueLiteEList : IRenderingInstructionOpaqueLite
    {
    }

    /// <summary>
    /// The transparent pass for the bricks of the current step.
    /// </summary>
    public interface IRenderingInstructionTransparentStep : IRenderingInstructionTransparent
    {
    }

    /// <summary>
    /// The transparent pass for ghosted bricks.
    /// </summary>
    public interface IRenderingInstructionTransparentGhost : IRenderingInstructionTransparent
    {
    }

    /// <summary>
    /// The transparent pass for the parts panel.
    /// </summary>
    public interface IRenderingInstructionTransparentEop : IRenderingInstructionTransparent
    {
    }

    /// <summary>
    /// Alpha blending of the ghosted bricks over the scene.
    /// </summary>
    public interface IRenderingInstructionBlendAlphaGhost : IRenderingInstructionBlendAlpha
    {
    }

    /// <summary>
    /// Alpha blending for generated images.
    /// </summary>
    public interface IRenderingInstructionBlendAlphaGen : IRenderingInstructionBlendAlpha
    {
    }

    /// <summary>
    /// Records asset errors, tagged with the expected type and the arguments used in the request.
    /// </summary>
    public interface ITracking
    {
        void RecordMissingAssetError(Type type, AssetArgs args);
        /// <summary>
        /// Used when an asset is found but is not of the expected type.
        /// </summary>
        void RecordWrongAssetError(Type type, AssetArgs args);
    }
}
