namespace LEGO.ModelSDK
{
    /// <summary>
    /// Zero means success, so a default-initialised code reads as no error.
    /// </summary>
    public enum ModelErrorLoadCode
    {
        None = 0,
        MissingModelRecipe, // instance file missing or invalid
        BadBrickDownload, // brick file download failed or invalid
        InconsistentData, // partsdb doesn't match layouts
        Unsupported, // model cannot be loaded from current db
        Cancelled, // load manually cancelled
        Unknown, // some other error
    }

    /// <summary>
    /// the backend to use for getting model content
    /// </summary>
    public enum ModelSDKBricksAndDecoBackend
    {
        /// <summary>
        /// Each value is cast from WebBackend, so its number always matches the WebBackend member
        /// of the same name; reordering WebBackend changes these values too.
        /// </summary>
        LIVE = (int)WebBackend.LIVE,
        CONTENT = (int)WebBackend.CONTENT
    }

    /// <summary>
    /// Members are ordered row by row, top to bottom and left to right, so the value divided by
    /// three gives the row and the remainder gives the column; for example MiddleRight is 5, which
    /// is row 1, column 2.
    /// </summary>
    public enum PivotPresets
    {
        TopLeft,
        TopCenter,
        TopRight,

        MiddleLeft,
        MiddleCenter,
        MiddleRight,

        BottomLeft,
        BottomCenter,
        BottomRight,
    }

    /// <summary>
    /// The available ODR pipeline stages. These are used to optimize debug rendering.
    /// </summary>
    public enum RenderStage
    {
        /// <summary>
        /// Values follow declaration order, so inserting a stage shifts the numbers of every later
        /// stage.
        /// </summary>
        Opaque,
        Transparent,
        Selection,
        Arrows,
        Ghosts,
        UI,
        Combined
    };

    /// <summary>
    /// the backend to use for getting model content
    /// </summary>
    public enum WebBackend
    {
        /// <summary>
        /// Members have implicit values 0 to 4; ModelSDKBricksAndDecoBackend copies LIVE and
        /// CONTENT by number, so insert new members only after CONTENT.
        /// </summary>
        NONE,
        DEV,
        WEBQA,
        LIVE,
        CONTENT,
        Prod = LIVE
    }
}
