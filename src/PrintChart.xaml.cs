/*
 * Shows a print preview of an OxyPlot chart and prints it. The portrait and landscape handlers set
 * the print ticket's orientation, render the plot at the printable-area size into Img1, and refit
 * the preview page inside border1. Four margin percentages are shared by the text boxes, the grid
 * splitters and printing. On screen they size the rows and columns around the image, and on paper
 * they become blank bands around it. Splitter drags write into the boxes, and the text-change
 * handler clamps and stores each value and then redraws the bands. ScrollBarConverter negates
 * numeric strings for a binding.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Drawing.Printing;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;

namespace mn2
{
    /// <summary>
    /// Логика взаимодействия для PrintChart.xaml
    /// </summary>
    public partial class PrintChart : Window
    {
        /// <summary>
        /// The chart being previewed. Its size is forced only while a bitmap is taken, then
        /// returned to automatic.
        /// </summary>
        OxyPlot.Wpf.Plot source_plot;
        /// <summary>
        /// One dialog lasts for the window's life, so its ticket orientation and printable area are
        /// shared by the preview bitmap and by Prnt_Click.
        /// </summary>
        System.Windows.Controls.PrintDialog pd = new System.Windows.Controls.PrintDialog();

        /// <summary>
        /// Each margin is a percent of its page side, from 0 to 100. These defaults fill the boxes
        /// at load and are later replaced by perc_text_changed or FitScreen_but_Click.
        /// </summary>
        int left_shift = 5;
        int right_shift = 5;
        int top_shift = 5;
        int bottom_shift = 5;
        public PrintChart(OxyPlot.Wpf.Plot plot)
        {
            InitializeComponent();
            source_plot = plot;
            // Portrait is the starting orientation. The matching Checked handler skips size_calc
            // until the window is loaded.
            book_but.IsChecked = true;
            border1.SizeChanged += border1_SizeChanged;
        }

        private int top_row_height
        {
            get;
            set;
        }


        /// <summary>
        /// Converts percentages into grid row and column sizes, using the page's measured size less
        /// 2 and adding 1 to each band. For example, a 502-high page with top_prc 5 gives 500 / 100
        /// * 5 + 1 = 26 for top_row. border_doc must already be measured, which is why size_calc
        /// calls UpdateLayout first.
        /// </summary>
        private void set_bound(int top_prc, int bottom_prc, int left_prc, int right_prc)
        {
            double document_height = border_doc.ActualHeight-2;
            double document_width = border_doc.ActualWidth-2;

            top_row.Height = new GridLength(document_height / 100 * top_prc+1);
            bottom_row.Height = new GridLength(document_height / 100 * bottom_prc+1);

            left_column.Width = new GridLength(document_width / 100 * left_prc+1);
            right_column.Width = new GridLength(document_width / 100 * right_prc+1);
        }

        /// <summary>
        /// Sizing the plot to the printable area gives the bitmap the printed page's proportions.
        /// The NaN width and height then return the plot to sizing from its container. Each
        /// UpdateLayout makes the new size take effect, first before ToBitmap and then after the
        /// restore.
        /// </summary>
        private void refr_image()
        {
            source_plot.Width = pd.PrintableAreaWidth;
            source_plot.Height = pd.PrintableAreaHeight;
            source_plot.UpdateLayout();
            Img1.Source = source_plot.ToBitmap();

            source_plot.Width = double.NaN;
            source_plot.Height = double.NaN;
            source_plot.UpdateLayout();
        }
        private void Settings_button_Click(object sender, RoutedEventArgs e)
        {
            // Shows the location text of the dialog's current print queue.
            MessageBox.Show(pd.PrintQueue.Location.ToString());
        }

        
        private void border1_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            size_calc();
        }

        /// <summary>
        /// Fits the page preview inside border1, less 30 on each axis, while keeping a fixed ratio
        /// of long side to short side. It then lays out the margin bands.
        /// </summary>
        private void size_calc()
        {
            double widthMax = border1.ActualWidth - 30;
            double heightMax = border1.ActualHeight - 30;

            
            // In portrait the height is the long side. For example, with 600 by 500 available, 500
            // < 600 * 1.414… holds, so the height is 500 and the width is about 353.5.
            if ( book_but.IsChecked==true)
            {
                if (heightMax < widthMax * 1.4142857142857144)
                {
                    border_doc.Height = heightMax;
                    border_doc.Width = heightMax / 1.4142857142857144;
                }
                else
                {
                    border_doc.Width = widthMax;
                    border_doc.Height = widthMax * 1.4142857142857144;
                }
            }
            else
            {
                // Landscape mirrors this with width as the long side. With 600 by 500 available,
                // 600 < 707.1 holds, so the width is 600 and the height is about 424.2.
                if (widthMax < heightMax * 1.4142857142857144)
                {
                    border_doc.Width = widthMax;
                    border_doc.Height = widthMax / 1.4142857142857144;
                }
                else
                {
                    border_doc.Height = heightMax;
                    border_doc.Width = heightMax * 1.4142857142857144;
                }
            }

            // set_bound reads ActualWidth and ActualHeight, which change only after layout, so
            // layout is forced before the bands are sized.
            border_doc.UpdateLayout();
            set_bound(top_shift,bottom_shift,left_shift,right_shift);
        }

        private void book_but_Checked(object sender, RoutedEventArgs e)
        {
            // The orientation alters the printable area, so the preview bitmap is taken again.
            pd.PrintTicket.PageOrientation = System.Printing.PageOrientation.Portrait;

             refr_image();

            // Before load the borders have no measured size. The first fit comes from border1's
            // SizeChanged instead.
            if (this.IsLoaded)
            {

                size_calc();
            }
        }

        private void land_but_Checked(object sender, RoutedEventArgs e)
        {
            pd.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
            refr_image();
            if (this.IsLoaded)
            {
                size_calc();

            }
        }

        /// <summary>
        /// The bitmap held by Img1 is stretched into the printable area less the margins, rather
        /// than the plot being drawn again.
        /// </summary>
        private void Prnt_Click(object sender, RoutedEventArgs e)
        {
                if (pd.ShowDialog() == true)
                {
                    

                    DrawingVisual dv = new DrawingVisual();
                    using (DrawingContext dc = dv.RenderOpen())
                    {

                        double printableAreaWidth = pd.PrintableAreaWidth;
                        double printableAreaHeight = pd.PrintableAreaHeight;

                        // Margins are percentages of the printable area. For example, a width of
                        // 816 with left_shift 5 gives a 40.8 left band.
                        double printAreaTopShift = printableAreaHeight / 100 * top_shift;
                        double printAreaBottomShift = printableAreaHeight / 100 * bottom_shift;
                        double printAreaLeftShift = printableAreaWidth / 100 * left_shift;
                        double printAreaRightShift = printableAreaWidth / 100 * right_shift;
                        
                        // Margins that add up to more than the page leave no room, not a negative size.
                        Rect chart_size = new Rect(printAreaLeftShift, printAreaTopShift, Math.Max(0, printableAreaWidth - printAreaLeftShift - printAreaRightShift), Math.Max(0, printableAreaHeight - printAreaTopShift - printAreaBottomShift));
                        dc.DrawImage(Img1.Source, chart_size);
                    }

                    pd.PrintVisual(dv, "Печать...");
                }
        }

        /// <summary>
        /// Shows the current margin fields in the four boxes.
        /// </summary>
        private void cont_grid_Loaded(object sender, RoutedEventArgs e)
        {
            tb_top.Text = top_shift.ToString();
            tb_bottom.Text = bottom_shift.ToString();
            tb_left.Text = left_shift.ToString();
            tb_right.Text = right_shift.ToString();
        }

        private void perc_text_preview(object sender, TextCompositionEventArgs e)
        {

            // Passes only a single digit per typed composition. Text that arrives another way is
            // corrected in perc_text_changed.
            Regex regex = new Regex(@"^[0-9]$");
            Match match = regex.Match(e.Text);
            if (!match.Success) e.Handled = true;
        }

        /// <summary>
        /// An empty box becomes 0, and anything over 100 or pasted text that is not a number
        /// becomes 100; reassigning Text raises this handler again with the corrected value before
        /// the margin is stored.
        /// </summary>
        private void perc_text_changed(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb.Text.Length == 0) tb.Text = "0";
            else
            {
                UInt16 val;
                if (!UInt16.TryParse(tb.Text, out val) || val > 100) tb.Text = "100";
            }

           // After the correction above, the text is between "0" and "100", so Parse succeeds. The
           // sender is compared with each box to choose which margin it sets.
           if (tb.Equals(tb_top)) top_shift = UInt16.Parse(tb.Text);
           else if (tb.Equals(tb_bottom)) bottom_shift = UInt16.Parse(tb.Text);
           else if (tb.Equals(tb_left)) left_shift = UInt16.Parse(tb.Text);
           else if (tb.Equals(tb_right)) right_shift = UInt16.Parse(tb.Text);   

            set_bound(top_shift, bottom_shift, left_shift, right_shift);
        }

        /// <summary>
        /// Zero margins let the chart fill the whole printable area. Rewriting the boxes keeps them
        /// matching the fields.
        /// </summary>
        private void FitScreen_but_Click(object sender, RoutedEventArgs e)
        {

            top_shift = 0;
            bottom_shift = 0;
            left_shift = 0;
            right_shift = 0;
            tb_top.Text = top_shift.ToString();
            tb_bottom.Text = bottom_shift.ToString();
            tb_left.Text = left_shift.ToString();
            tb_right.Text = right_shift.ToString();
        }

        /// <summary>
        /// Converts the dragged left column width into a rounded percent of cont_grid's width and
        /// clamps it to 0–100. For example, a 35-wide column in a 700-wide grid gives 35 / 7 = 5.
        /// Writing the box passes the value on to the text handler.
        /// </summary>
        private void GridSplitter_DragDelta_left(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            int left_shift_my = Convert.ToInt16(Math.Round(left_column.Width.Value / (cont_grid.ActualWidth / 100)));

            if (left_shift_my < 0) left_shift_my = 0;
            else if (left_shift_my > 100) left_shift_my = 100;

            tb_left.Text = left_shift_my.ToString();
        }

        /// <summary>
        /// Uses the right column's width as a percent of the page width, truncated. For example,
        /// 35.9 / (500 / 100) = 7.18 gives 7.
        /// </summary>
        private void GridSplitter_DragDelta_right(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            int right_shift_my = (int)(right_column.ActualWidth/(border_doc.ActualWidth/100));

            if (right_shift_my < 0) right_shift_my = 0;
            else if (right_shift_my > 100) right_shift_my = 100;
      
            tb_right.Text = right_shift_my.ToString();
        }

        /// <summary>
        /// Top band height as a truncated percent of the page height, clamped to 0–100.
        /// </summary>
        private void GridSplitter_DragDelta_top(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            int top_shift_my = (int)(top_row.ActualHeight / (border_doc.ActualHeight / 100));

            if (top_shift_my < 0) top_shift_my = 0;
            else if (top_shift_my > 100) top_shift_my = 100;

            tb_top.Text = top_shift_my.ToString();
        }

        /// <summary>
        /// Bottom band height as a truncated percent of the page height, clamped to 0–100.
        /// </summary>
        private void GridSplitter_DragDelta_bottom(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            int bottom_shift_my = (int)(bottom_row.ActualHeight / (border_doc.ActualHeight / 100));

            if (bottom_shift_my < 0) bottom_shift_my = 0;
            else if (bottom_shift_my > 100) bottom_shift_my = 100;

            tb_bottom.Text = bottom_shift_my.ToString();
        }
    }

    /// <summary>
    /// Convert parses a string and returns its negative. Anything unparsable, including a
    /// non-string value, gives UnsetValue. ConvertBack negates a value that must be a boxed double,
    /// otherwise the cast throws.
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class ScrollBarConverter : System.Windows.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string strValue = value as string;
            double resultValue;
            if (double.TryParse(strValue, out resultValue))
            {
                return -resultValue;
            }
            return DependencyProperty.UnsetValue;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return -(double)value;
        }
        
        #endregion
    }
}
