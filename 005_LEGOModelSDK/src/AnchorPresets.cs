/*
 * Names the anchor positions an element can use: nine fixed points on a three-by-three grid, plus
 * eight stretch modes along one or both axes.
 */
namespace LEGO.ModelSDK
{
    public enum AnchorPresets {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottonCenter,
        BottomRight,
        BottomStretch,
        VerticalStretchLeft,
        VerticalStretchRight,
        VerticalStretchCenter,
        HorizontalStretchTop,
        HorizontalStretchMiddle,
        HorizontalStretchBottom,
        StretchAll
    }
}
