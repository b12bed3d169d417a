// Stand-in for the Series and LineSeries classes of the OxyPlot.Wpf library: they keep the
// settings and the ItemsSource the program gives them, and hand an OxyPlot.Core LineSeries to
// the plot's model. A DateTime value goes into the model as ToOADate() - 1, the time scale that
// all the program's axis values use; a NaN value stays NaN, which OxyPlot.Core leaves as a gap.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public abstract class Series : FrameworkElement
    {
        public Color Color { get; set; }

        public string Title { get; set; }

        public IEnumerable ItemsSource { get; set; }

        /// <summary>
        /// The items of ItemsSource as they are now.
        /// </summary>
        public IEnumerable Items
        {
            get { return ItemsSource ?? new object[0]; }
        }

        internal abstract OxyPlot.Series.Series CreateInternalSeries();
    }

    public class LineSeries : Series
    {
        public LineSeries()
        {
            MarkerSize = 3;
            StrokeThickness = 2;
        }

        public string DataFieldX { get; set; }

        public string DataFieldY { get; set; }

        public MarkerType MarkerType { get; set; }

        public Color MarkerFill { get; set; }

        public double MarkerSize { get; set; }

        public double StrokeThickness { get; set; }

        internal override OxyPlot.Series.Series CreateInternalSeries()
        {
            OxyPlot.Series.LineSeries s = new OxyPlot.Series.LineSeries
            {
                Title = Title,
                Color = Plot.ToOxyColor(Color),
                MarkerFill = Plot.ToOxyColor(MarkerFill),
                MarkerType = MarkerType,
                MarkerSize = MarkerSize,
                StrokeThickness = StrokeThickness,
                IsVisible = Visibility == Visibility.Visible
            };
            Type itemType = null;
            PropertyInfo fieldX = null;
            PropertyInfo fieldY = null;
            foreach (object item in Items)
            {
                if (item.GetType() != itemType)
                {
                    itemType = item.GetType();
                    fieldX = itemType.GetProperty(DataFieldX);
                    fieldY = itemType.GetProperty(DataFieldY);
                }
                s.Points.Add(new DataPoint(ToDouble(fieldX.GetValue(item, null)), ToDouble(fieldY.GetValue(item, null))));
            }
            return s;
        }

        private static double ToDouble(object value)
        {
            if (value is DateTime) return ((DateTime)value).ToOADate() - 1;
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}
