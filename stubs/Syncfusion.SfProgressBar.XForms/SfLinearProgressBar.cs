// Stand-in for Syncfusion's SfLinearProgressBar (Syncfusion.SfProgressBar.XForms; a paid licence, so
// not used): a plain Xamarin.Forms view holding a bound progress value (0-100) and the track height.
using Xamarin.Forms;

namespace Syncfusion.XForms.ProgressBar
{
    public class SfLinearProgressBar : View
    {
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(double), typeof(SfLinearProgressBar), 0d,
                coerceValue: (b, v) => System.Math.Max(0d, System.Math.Min(100d, (double)v)));

        public double Progress
        {
            get => (double)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        public double TrackHeight { get; set; } = 5;

        public Thickness Padding { get; set; }
    }
}
