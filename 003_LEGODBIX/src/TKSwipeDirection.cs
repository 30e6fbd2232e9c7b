/*
 * Swipe direction bit flags: one bit for each of the four cardinal and four diagonal directions,
 * plus named unions for testing a swipe against groups of directions.
 */
using System;

[Flags]
public enum TKSwipeDirection
{
    Left = 1 << 0,
    Right = 1 << 1,
    Up = 1 << 2,
    Down = 1 << 3,

    UpLeft = 1 << 4,
    DownLeft = 1 << 5,
    UpRight = 1 << 6,
    DownRight = 1 << 7,

    Horizontal = Left | Right,
    Vertical = Up | Down,
    Cardinal = Horizontal | Vertical,

    DiagonalUp = UpLeft | UpRight,
    DiagonalDown = DownLeft | DownRight,
    DiagonalLeft = UpLeft | DownLeft,
    DiagonalRight = UpRight | DownRight,
    Diagonal = DiagonalUp | DiagonalDown,

    /// <summary>
    /// Each side group joins the cardinal bit with both diagonals on that side: RightSide = 2 | 64
    /// | 128 = 194.
    /// </summary>
    RightSide = Right | DiagonalRight,
    LeftSide = Left | DiagonalLeft,
    TopSide = Up | DiagonalUp,
    BottomSide = Down | DiagonalDown,

    /// <summary>
    /// All sets all eight direction bits, value 255.
    /// </summary>
    All = Horizontal | Vertical | Diagonal
}
