// Stand-in for Syncfusion.XForms.Graphics (Syncfusion Xamarin, not served here): gradient brushes
// and a gradient view. Nothing paints them; the stops are only kept.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.Graphics
{
    public abstract class SfGradientBrush : Element
    {
    }

    public class SfLinearGradientBrush : SfGradientBrush
    {
        public GradientStopCollection GradientStops { get; set; } = new GradientStopCollection();

        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; } = new Point(1, 0);
    }

    public class GradientStopCollection : ObservableCollection<SfGradientStop>
    {
    }

    public class SfGradientStop : Element
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(SfGradientStop), Color.Default);

        public static readonly BindableProperty OffsetProperty =
            BindableProperty.Create(nameof(Offset), typeof(double), typeof(SfGradientStop), 0.0);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }
    }

    public class SfGradientView : View
    {
        public static readonly BindableProperty BackgroundBrushProperty =
            BindableProperty.Create(nameof(BackgroundBrush), typeof(SfGradientBrush), typeof(SfGradientView), null);

        public SfGradientBrush BackgroundBrush
        {
            get { return (SfGradientBrush)GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }
    }
}
