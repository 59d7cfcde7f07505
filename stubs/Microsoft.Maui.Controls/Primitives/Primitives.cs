// Stand-in for .NET MAUI's layout primitives (Thickness, CornerRadius, LayoutOptions, GridLength and small enums).
using Microsoft.Maui.Primitives;

namespace Microsoft.Maui.Primitives
{
    public enum LayoutAlignment { Start, Center, End, Fill }
}

namespace Microsoft.Maui
{
    public interface IView { }

    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public struct CornerRadius
    {
        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
        public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight)
        { TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight; }
    }
}

namespace Microsoft.Maui.Controls
{
    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions EndAndExpand = new(LayoutAlignment.End, true);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public static readonly GridLength Auto = new(1, GridUnitType.Auto);
        public static readonly GridLength Star = new(1, GridUnitType.Star);
    }

    /// <summary>
    /// MAUI's FontAttributes also has Italic = 2. This stub has only None and Bold.
    /// </summary>
    [Flags] public enum FontAttributes { None = 0, Bold = 1 }
    /// <summary>
    /// MAUI also has Horizontal; only Vertical exists here.
    /// </summary>
    public enum StackOrientation { Vertical }
    /// <summary>
    /// MAUI defines End as 3, after MakeVisible, Start and Center. Here End is the only member, so
    /// its value is 0.
    /// </summary>
    public enum ScrollToPosition { End }
    public enum EditorAutoSizeOption { Disabled, TextChanges }
}
