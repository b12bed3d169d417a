// Stand-in for the gauges of the Codeplex.Dashboarding library (Dashboard, PlainThermometer,
// Dial180North): each shows its Value as a progress bar between Minimum and Maximum and as a
// number in ValueTextColor. No gauge is drawn.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Codeplex.Dashboarding
{
    public abstract class Dashboard : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double), typeof(Dashboard), new PropertyMetadata(0.0, OnValueChanged));

        private readonly ProgressBar bar = new ProgressBar();
        private readonly TextBlock text = new TextBlock { Text = "0", HorizontalAlignment = HorizontalAlignment.Center };
        private Color valueTextColor = Colors.Black;

        protected Dashboard(Orientation orientation)
        {
            bar.Orientation = orientation;
            bar.Width = orientation == Orientation.Vertical ? 16 : 100;
            bar.Height = orientation == Orientation.Vertical ? 100 : 16;
            StackPanel panel = new StackPanel();
            panel.Children.Add(bar);
            panel.Children.Add(text);
            Content = panel;
        }

        public double Minimum
        {
            get { return bar.Minimum; }
            set { bar.Minimum = value; }
        }

        public double Maximum
        {
            get { return bar.Maximum; }
            set { bar.Maximum = value; }
        }

        public Color ValueTextColor
        {
            get { return valueTextColor; }
            set
            {
                valueTextColor = value;
                text.Foreground = new SolidColorBrush(value);
            }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Dashboard dashboard = (Dashboard)d;
            double value = (double)e.NewValue;
            dashboard.bar.Value = value;
            dashboard.text.Text = value.ToString(CultureInfo.CurrentCulture);
        }
    }

    public class PlainThermometer : Dashboard
    {
        public PlainThermometer() : base(Orientation.Vertical)
        {
        }
    }

    public class Dial180North : Dashboard
    {
        public Dial180North() : base(Orientation.Horizontal)
        {
        }
    }
}
