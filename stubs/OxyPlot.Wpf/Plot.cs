// Stand-in for the Plot control of the OxyPlot.Wpf library. It keeps the series, axes, title and
// legend settings that the program sets, and InvalidatePlot/ResetAllAxes build an OxyPlot.Core
// PlotModel from them and let OxyPlot.Core update it, so ActualModel and each axis' InternalAxis
// hold the ranges OxyPlot.Core computes. It draws no curves: the control is an empty surface.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    // The legend enums live here so that "using OxyPlot; using OxyPlot.Wpf;" finds them; their
    // values match those of OxyPlot.Legends, which the model is given.
    public enum LegendPlacement { Inside, Outside }

    public enum LegendPosition
    {
        TopLeft, TopCenter, TopRight, BottomLeft, BottomCenter, BottomRight,
        LeftTop, LeftMiddle, LeftBottom, RightTop, RightMiddle, RightBottom
    }

    public enum LegendOrientation { Horizontal, Vertical }

    public class Plot : Control
    {
        public Plot()
        {
            IsLegendVisible = true;
            LegendPlacement = LegendPlacement.Inside;
            LegendPosition = LegendPosition.RightTop;
            LegendOrientation = LegendOrientation.Vertical;
            ActualModel = new PlotModel();
            // ApplicationCommands.Copy executed on the plot puts its bitmap on the clipboard.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, (s, e) => Clipboard.SetImage(ToBitmap())));
        }

        private readonly Collection<Series> series = new Collection<Series>();
        private readonly Collection<Axis> axes = new Collection<Axis>();

        public Collection<Series> Series
        {
            get { return series; }
        }

        public Collection<Axis> Axes
        {
            get { return axes; }
        }

        public string Title { get; set; }

        public bool IsLegendVisible { get; set; }

        public LegendPlacement LegendPlacement { get; set; }

        public LegendPosition LegendPosition { get; set; }

        public LegendOrientation LegendOrientation { get; set; }

        public PlotModel ActualModel { get; private set; }

        /// <summary>
        /// Builds a new model from the current series (re-reading their items) and axes.
        /// </summary>
        public void InvalidatePlot(bool updateData)
        {
            UpdateModel();
        }

        /// <summary>
        /// The rebuilt model's axes start from their Minimum/Maximum (or the data), so no
        /// earlier zoom or pan is kept.
        /// </summary>
        public void ResetAllAxes()
        {
            UpdateModel();
        }

        public BitmapSource ToBitmap()
        {
            RenderTargetBitmap bmp = new RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(ActualWidth)),
                Math.Max(1, (int)Math.Ceiling(ActualHeight)), 96, 96, PixelFormats.Pbgra32);
            bmp.Render(this);
            return bmp;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A transparent surface, so that mouse events reach the control.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }

        private void UpdateModel()
        {
            PlotModel model = new PlotModel();
            model.Title = Title;
            model.IsLegendVisible = IsLegendVisible;
            model.Legends.Add(new OxyPlot.Legends.Legend
            {
                LegendPlacement = (OxyPlot.Legends.LegendPlacement)LegendPlacement,
                LegendPosition = (OxyPlot.Legends.LegendPosition)LegendPosition,
                LegendOrientation = (OxyPlot.Legends.LegendOrientation)LegendOrientation
            });
            foreach (Axis axis in Axes) model.Axes.Add(axis.CreateInternalAxis());
            foreach (Series series in Series) model.Series.Add(series.CreateInternalSeries());
            ((IPlotModel)model).Update(true);
            ActualModel = model;
        }

        /// <summary>
        /// An unset colour (all components 0) leaves the colour to OxyPlot.Core.
        /// </summary>
        internal static OxyColor ToOxyColor(Color color)
        {
            return color == default(Color) ? OxyColors.Automatic : OxyColor.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
