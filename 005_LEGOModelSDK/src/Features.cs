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
        All = (Outline | Arrows | Ghosts)
    };
}
