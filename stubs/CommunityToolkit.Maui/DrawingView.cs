// Stand-in for CommunityToolkit.Maui's DrawingView and drawing lines: nothing is drawn on screen; lines are added by a host or test and GetImageStream renders them to a PNG.
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Core
{
    public interface IDrawingLine
    {
        ObservableCollection<PointF> Points { get; set; }
        Color LineColor { get; set; }
        float LineWidth { get; set; }
    }
}

namespace CommunityToolkit.Maui.Views
{
    using CommunityToolkit.Maui.Core;

    public class DrawingLine : IDrawingLine
    {
        public ObservableCollection<PointF> Points { get; set; } = new();
        public Color LineColor { get; set; } = Colors.Black;
        public float LineWidth { get; set; } = 5f;
    }

    public class DrawingView : View
    {
        public static readonly BindableProperty LineColorProperty =
            BindableProperty.Create(nameof(LineColor), typeof(Color), typeof(DrawingView), Colors.Black);
        public static readonly BindableProperty LineWidthProperty =
            BindableProperty.Create(nameof(LineWidth), typeof(float), typeof(DrawingView), 5f);
        public static readonly BindableProperty IsMultiLineModeEnabledProperty =
            BindableProperty.Create(nameof(IsMultiLineModeEnabled), typeof(bool), typeof(DrawingView), false);

        public Color LineColor { get => (Color)GetValue(LineColorProperty); set => SetValue(LineColorProperty, value); }
        public float LineWidth { get => (float)GetValue(LineWidthProperty); set => SetValue(LineWidthProperty, value); }
        public bool IsMultiLineModeEnabled { get => (bool)GetValue(IsMultiLineModeEnabledProperty); set => SetValue(IsMultiLineModeEnabledProperty, value); }

        public ObservableCollection<IDrawingLine> Lines { get; } = new();

        public void Clear() => Lines.Clear();

        // A PNG of exactly desiredWidth x desiredHeight with the lines scaled to fit (aspect kept, centred) on BackgroundColor (transparent when unset).
        public ValueTask<Stream> GetImageStream(double desiredWidth, double desiredHeight, CancellationToken token = default)
        {
            var lines = Lines.Select(l => (l.Points.ToArray(), l.LineColor ?? LineColor ?? Colors.Black, l.LineWidth)).ToArray();
            var background = BackgroundColor;
            int w = Math.Max(1, (int)Math.Round(desiredWidth)), h = Math.Max(1, (int)Math.Round(desiredHeight));
            return new ValueTask<Stream>(Task.Run(() => (Stream)new MemoryStream(PngRenderer.Render(lines, background, w, h, token)), token));
        }
    }
}
