/*
 * Option enums used by the library's controls: side placement, the direction of numeric stepping,
 * the position of a vertical axis title, and thumb and track styles for slider-like controls.
 */
using System.Windows;

namespace TL_WPF_UserControls.UserControlClasses
{
    public enum Location
    {
        Left,
        Right
    }
    public enum NumericIncrementDirection
    {
        Increase,
        Decrease
    }
    public enum VerticalAxisTitlePositionEnum
    {
        Top,
        Left
    }
    public enum RangeThumbStyleEnum
    {
        Bottom,
        Top,
        BottomAndTop
    }
    public enum ThumbStyleEnum
    {
        RoundThumb,
        RectangularThumb
    }
    /// <summary>
    /// NotSpecified is the zero member, so an unset value of this type reads as NotSpecified.
    /// </summary>
    public enum TrackBackgroundStyleEnum
    {
        NotSpecified,
        LinearGradientFill,
        SelectionRangeFill
    }
    public enum TrackStyleEnum
    {
        TriangularTrack,
        RectangularTrack
    }
}
