using System;

namespace LEGO.ModelSDK.Model
{
    /// <summary>
    /// Describes the visibility state of a brick as requested by the external API
    /// call UpdateBrickInstanceVisibility(), and used by the renderer to alter
    /// brick material properties for highlighting and blurriness. This type is a
    /// simplification of the ModelRenderer MaterialState enum, which is used for
    /// internal state tracking and has additional "HighlightedX" states to indicate
    /// that bricks are tinted with a highlight color due to selection.
    /// </summary>
    [Serializable]
    public enum SceneBrickVisibility
    {
        /// <summary>
        /// Visible is the default value, so an unset visibility shows the brick.
        /// </summary>
        Visible,
        Ghosted,
        Hidden,
        /// <summary>
        /// Further names for the three states.
        /// </summary>
        IsVisible = Visible,
        NO_GHOSTING = Visible,
        Faded = Ghosted,
        SemiTransparent = Ghosted,
        Unfocus = Ghosted,
        None = Hidden,
        IsTransparent = Hidden,
        DontShowOnStepForInfoScreen = Hidden,
    }
}
