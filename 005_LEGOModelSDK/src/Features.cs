namespace LEGO.ModelSDK
{
    /// <summary>
    /// Bit flags that can be combined; All covers the three defined features.
    /// </summary>
    public enum Features {
        None = 0,
        Outline = (1 << 0),
        Arrows = (1 << 1),
        Ghosts = (1 << 2),
        All = (Outline | Arrows | Ghosts),
        OUTLINE = Outline,
        RenderingOutline = Outline,
        ARROWS = Arrows,
        RenderingAction = Arrows,
        GHOSTS = Ghosts,
        RenderingGhost = Ghosts,
        GhostingFeature = Ghosts,
        /// <summary>
        /// Switches kept by the rendering cameras for their own passes; All leaves them out.
        /// </summary>
        SELECTION = (1 << 3),
        SSAO = (1 << 4),
        EDGEDETECTION = (1 << 5),
        ANTIALIASING = (1 << 6),
        NoAA = (1 << 7),
        EdgeDisplay = (1 << 8),
        AnimationBrickSilhouette = (1 << 9),
        HighlightOverlay = (1 << 10),
        Ar = (1 << 11),
        UseCameraAlphaChannel = (1 << 12)
    };
}
