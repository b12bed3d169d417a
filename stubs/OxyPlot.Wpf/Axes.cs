// Stand-in for the axis classes of the OxyPlot.Wpf library (DateTimeAxis, LinearAxis,
// LogarithmicAxis): they keep the settings the program gives them and hand a new OxyPlot.Core
// axis to each model the plot builds. InternalAxis is the axis of the latest model, whose
// ActualMinimum/ActualMaximum OxyPlot.Core computed; values are on the program's time scale,
// one day before real time for dates.
using System.Windows.Media;
using OxyPlot.Axes;

namespace OxyPlot.Wpf
{
    public abstract class Axis
    {
        protected Axis()
        {
            Position = AxisPosition.Left;
            Minimum = double.NaN;
            Maximum = double.NaN;
            IntervalLength = 60;
            MajorGridlineStyle = LineStyle.None;
            MinorGridlineStyle = LineStyle.None;
            CreateInternalAxis();
        }

        public AxisPosition Position { get; set; }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double IntervalLength { get; set; }

        public LineStyle MajorGridlineStyle { get; set; }

        public LineStyle MinorGridlineStyle { get; set; }

        public Color TitleColor { get; set; }

        public string Unit { get; set; }

        public OxyPlot.Axes.Axis InternalAxis { get; private set; }

        internal OxyPlot.Axes.Axis CreateInternalAxis()
        {
            OxyPlot.Axes.Axis a = CreateAxis();
            a.Position = Position;
            a.Minimum = Minimum;
            a.Maximum = Maximum;
            a.IntervalLength = IntervalLength;
            a.MajorGridlineStyle = MajorGridlineStyle;
            a.MinorGridlineStyle = MinorGridlineStyle;
            a.TitleColor = Plot.ToOxyColor(TitleColor);
            a.Unit = Unit;
            InternalAxis = a;
            return a;
        }

        internal abstract OxyPlot.Axes.Axis CreateAxis();
    }

    public class DateTimeAxis : Axis
    {
        public DateTimeIntervalType IntervalType { get; set; }

        internal override OxyPlot.Axes.Axis CreateAxis()
        {
            return new OxyPlot.Axes.DateTimeAxis { IntervalType = IntervalType };
        }
    }

    public class LinearAxis : Axis
    {
        internal override OxyPlot.Axes.Axis CreateAxis()
        {
            return new OxyPlot.Axes.LinearAxis();
        }
    }

    public class LogarithmicAxis : Axis
    {
        public bool UseSuperExponentialFormat { get; set; }

        internal override OxyPlot.Axes.Axis CreateAxis()
        {
            return new OxyPlot.Axes.LogarithmicAxis { UseSuperExponentialFormat = UseSuperExponentialFormat };
        }
    }
}
