/*
 * Displays time-stamped channel values in an OxyPlot chart with a date-time X axis and two
 * interchangeable Y axes, one linear and one logarithmic. Only one Y axis is in Plot1.Axes at a
 * time, and ScaleBut tracks which one. The shown range can be set by fitting to the data, by step
 * zoom buttons, by preset periods, through a settings panel, or automatically for each incoming
 * record through check_scale_and_shift. Values written to plot_x_axis are the real time minus one
 * day, and values read back from it are moved forward one day before display, so any new code
 * touching the X axis must keep that offset. Many handlers copy each axis's currently shown range
 * into its Minimum and Maximum before calling ResetAllAxes, so that the reset leaves the axes they
 * don't intend to change where the user is looking.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using OxyPlot;
using OxyPlot.Wpf;
using System.Text.RegularExpressions;
using AxisPosition = OxyPlot.Axes.AxisPosition;
using DateTimeIntervalType = OxyPlot.Axes.DateTimeIntervalType;

namespace mn2
{
    public partial class MyChartControl : UserControl
    {
        DevProps source_dp;
        /// <summary>
        /// Linear Y axis, used while ScaleBut is unchecked; it is the axis placed in the plot at
        /// start-up.
        /// </summary>
        public LinearAxis plot_y_axis = new LinearAxis();
        /// <summary>
        /// Logarithmic Y axis, swapped into Plot1.Axes in place of the linear one when ScaleBut is
        /// checked; labels use super-exponential format.
        /// </summary>
        public LogarithmicAxis plot_log_Y_axis = new LogarithmicAxis();
        /// <summary>
        /// Becomes true after the first call to check_first_dot, so the automatic first fit happens
        /// at most once per control.
        /// </summary>
        bool first_dot = false;

        /// <summary>
        /// Sets up both Y axes with the same bounds and style, sets the starting X window, and puts
        /// the panel toggles and combo boxes into their default states.
        /// </summary>
        public MyChartControl(DevProps _source_dp)
        {
            InitializeComponent();
            source_dp = _source_dp;

            plot_y_axis.Position = AxisPosition.Left;
            plot_y_axis.Minimum = -10;
            plot_y_axis.Maximum = 100;
            // IntervalLength is the approximate spacing between major ticks in screen units, not
            // in data units.
            plot_y_axis.IntervalLength = 20;

            // The log axis starts with the same -10 to 100 bounds as the linear one, so switching
            // scales begins from matching limits.
            plot_log_Y_axis.Maximum = plot_y_axis.Maximum;
            plot_log_Y_axis.Minimum = plot_y_axis.Minimum;
            plot_log_Y_axis.IntervalLength = 20;

            plot_y_axis.TitleColor = System.Windows.Media.Color.FromRgb(0, 0, 0);
            plot_log_Y_axis.TitleColor = System.Windows.Media.Color.FromRgb(0, 0, 0);
            plot_log_Y_axis.Position = AxisPosition.Left;
            plot_log_Y_axis.UseSuperExponentialFormat = true;

            plot_y_axis.MajorGridlineStyle = LineStyle.None;
            plot_y_axis.MinorGridlineStyle = LineStyle.None;
            plot_x_axis.MajorGridlineStyle = LineStyle.None;
            plot_x_axis.MinorGridlineStyle = LineStyle.None;
            plot_log_Y_axis.MajorGridlineStyle = LineStyle.None;
            plot_log_Y_axis.MinorGridlineStyle = LineStyle.None;

            // Starting window, held one day back: if now is 12:00, the axis spans 11:50 to 12:50
            // of the real time, ten minutes before now to fifty minutes after.
            DateTime tmp = DateTime.Now;
            tmp = tmp.AddDays(-1);
            tmp = tmp.AddMinutes(-10);
            plot_x_axis.Minimum = tmp.ToOADate();
            tmp = tmp.AddHours(1);
            plot_x_axis.Maximum = tmp.ToOADate();

            ScaleBut.IsChecked = false;

            // Only the linear axis is added here; the log axis enters the plot only through
            // ScaleBut_Checked.
            Plot1.Axes.Add(plot_y_axis);
            Plot1.InvalidatePlot(true);
            
            int_combobox.SelectedIndex = 0;
            LegBut.IsChecked = true;
            LegendComboBox.SelectedIndex = 0;
            GridBut.IsChecked = true;

            // Drives the value-and-time readout under the cursor.
            Plot1.PreviewMouseMove += Plot1_MouseMove;
        }
        /// <summary>
        /// Fits both axes to all points in all series, like FitAll, but runs only once and adds
        /// five extra minutes on the right of the time range.
        /// </summary>
        public void check_first_dot()
        {
            // Вычисление границ
            if (first_dot == false)
            {
                // The flag is set before the points are scanned, so a call that finds no points
                // still uses up the one-time fit.
                first_dot = true;
                Double max_y = Double.MinValue;
                Double min_y = Double.MaxValue;
                DateTime max_x = DateTime.MinValue;
                DateTime min_x = DateTime.MaxValue;
                // foreach casts every item of every series to one_chan_data_struct, so each series
                // must hold only that type.
                foreach (Series ls in Plot1.Series)
                {
                    foreach (one_chan_data_struct ds in ls.Items)
                    {
                        if (ds.value > max_y) max_y = ds.value;
                        if (ds.value < min_y) min_y = ds.value;
                        if (ds.DateTime_val > max_x) max_x = ds.DateTime_val;
                        if (ds.DateTime_val < min_x) min_x = ds.DateTime_val;
                    }
                }
                // All four sentinels change as soon as one point is seen, so this is false only
                // when no series holds any point; then the axes are left as they are.
                if (max_y != Double.MinValue && min_y != Double.MaxValue && max_x != DateTime.MinValue && min_x != DateTime.MaxValue)
                {
                    // When every value is the same, the range is padded by a tenth of the value's
                    // size. A flat 50 gives 45 to 55, and a flat -50 gives -55 to -45.
                    if (max_y == min_y)
                    {
                        max_y += Math.Abs(max_y) / 10;
                        min_y -= Math.Abs(min_y) / 10;
                    }
                    else
                    {
                        // A spread range gets a tenth of its width on each side: values 20 to 120
                        // give an axis of 10 to 130.
                        Double y_pad = (max_y - min_y) / 10;
                        max_y += y_pad;
                        min_y -= y_pad;
                    }
                    // The time pad is chosen from the whole units in the span: two days gets 12
                    // hours each side, 3 hours gets 30 minutes, 90 seconds gets 30 seconds, and
                    // anything under a minute gets 10 seconds.
                    TimeSpan ts = max_x - min_x;
                    Double pad_seconds = 10.0;
                    if ((Int32)ts.TotalDays > 0) pad_seconds = 43200.0;
                    else if ((Int32)ts.TotalHours > 0) pad_seconds = 1800;
                    else if ((Int32)ts.TotalMinutes > 0) pad_seconds = 30.0;
                    max_x = max_x.AddSeconds(pad_seconds);
                    min_x = min_x.AddSeconds(-pad_seconds);

                    plot_y_axis.Maximum = max_y;
                    plot_y_axis.Minimum = min_y;

                    // Log bounds are rounded out to whole powers of ten: a padded range of 10 to
                    // 490 gives a log axis of 10 to 1000.
                    plot_log_Y_axis.Maximum = (Math.Pow(10.0, Math.Ceiling(Math.Log10(max_y))));
                    plot_log_Y_axis.Minimum = (Math.Pow(10.0, Math.Floor(Math.Log10(min_y))));

                    // These five minutes on the right are only added in this first fit; FitAll and
                    // Button_time_fit leave them out.
                    max_x = max_x.AddMinutes(5);
                    // Both bounds move one day back to match the offset the X axis is kept in.
                    max_x = max_x.AddDays(-1);
                    min_x = min_x.AddDays(-1);

                    plot_x_axis.Maximum = max_x.ToOADate();
                    plot_x_axis.Minimum = min_x.ToOADate();

                    // ResetAllAxes drops any mouse zoom or pan, so the axes show the Minimum and
                    // Maximum just set.
                    Plot1.ResetAllAxes();
                    Plot1.InvalidatePlot(true);
                }
            }
        }
        /// <summary>
        /// Sets the same unit on both Y axes so the title stays the same after switching between
        /// linear and log.
        /// </summary>
        public void set_units(String str)
        {
            plot_y_axis.Unit = str;
            plot_log_Y_axis.Unit = str;
        }
        /// <summary>
        /// Fits the X axis, the linear Y axis and the log Y axis to every point in every series,
        /// with the same padding rules as check_first_dot but without its extra five minutes.
        /// </summary>
        public void FitAll()
        {
            // Вычисление границ
            Double max_y = Double.MinValue;
            Double min_y = Double.MaxValue;
            DateTime max_x = DateTime.MinValue;
            DateTime min_x = DateTime.MaxValue;
            foreach (Series ls in Plot1.Series)
            {
                foreach (one_chan_data_struct ds in ls.Items)
                {
                    if (ds.value > max_y) max_y = ds.value;
                    if (ds.value < min_y) min_y = ds.value;
                    if (ds.DateTime_val > max_x) max_x = ds.DateTime_val;
                    if (ds.DateTime_val < min_x) min_x = ds.DateTime_val;
                }
            }
            if (max_y != Double.MinValue && min_y != Double.MaxValue && max_x != DateTime.MinValue && min_x != DateTime.MaxValue)
            {
                if (max_y == min_y)
                {
                    max_y += Math.Abs(max_y) / 10;
                    min_y -= Math.Abs(min_y) / 10;
                }
                else
                {
                    Double y_pad = (max_y - min_y) / 10;
                    max_y += y_pad;
                    min_y -= y_pad;
                }
                // Same padding tiers as check_first_dot: one whole day or more gives 12 hours, one
                // whole hour 30 minutes, one whole minute 30 seconds, otherwise 10 seconds.
                TimeSpan ts = max_x - min_x;
                Double pad_seconds = 10.0;
                if ((Int32)ts.TotalDays > 0) pad_seconds = 43200.0;
                else if ((Int32)ts.TotalHours > 0) pad_seconds = 1800;
                else if ((Int32)ts.TotalMinutes > 0) pad_seconds = 30.0;
                max_x = max_x.AddSeconds(pad_seconds);
                min_x = min_x.AddSeconds(-pad_seconds);

                plot_y_axis.Maximum = max_y;
                plot_y_axis.Minimum = min_y;

                plot_log_Y_axis.Maximum = (Math.Pow(10.0, Math.Ceiling(Math.Log10(max_y))));
                plot_log_Y_axis.Minimum = (Math.Pow(10.0, Math.Floor(Math.Log10(min_y))));

                // Move back one day to the axis offset.
                max_x = max_x.AddDays(-1);
                min_x = min_x.AddDays(-1);

                plot_x_axis.Maximum = max_x.ToOADate();
                plot_x_axis.Minimum = min_x.ToOADate();

                Plot1.ResetAllAxes();
                Plot1.InvalidatePlot(true);
            }
        }
        private void DoSmnt(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Fits the chart to all data on demand.
        /// </summary>
        void button1_Click(object sender, RoutedEventArgs e)
        {
            FitAll();
        }
        /// <summary>
        /// Turns on major gridlines only; minor gridline styles stay as they were.
        /// </summary>
        void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            plot_y_axis.MajorGridlineStyle = LineStyle.Solid;
            plot_x_axis.MajorGridlineStyle = LineStyle.Solid;
            plot_log_Y_axis.MajorGridlineStyle = LineStyle.Solid;
        }
        /// <summary>
        /// Clears both major and minor gridlines on all three axes.
        /// </summary>
        void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            plot_y_axis.MajorGridlineStyle = LineStyle.None;
            plot_y_axis.MinorGridlineStyle = LineStyle.None;
            plot_x_axis.MajorGridlineStyle = LineStyle.None;
            plot_x_axis.MinorGridlineStyle = LineStyle.None;
            plot_log_Y_axis.MajorGridlineStyle = LineStyle.None;
            plot_log_Y_axis.MinorGridlineStyle = LineStyle.None;
        }
        /// <summary>
        /// Maps a list index to a marker: 1 circle, 2 square, 3 triangle; 0 and every other index
        /// give no marker.
        /// </summary>
        public void set_marker_type(LineSeries ls, int idx)
        {
            if (idx == 1) ls.MarkerType = OxyPlot.MarkerType.Circle;
            else if (idx == 2) ls.MarkerType = OxyPlot.MarkerType.Square;
            else if (idx == 3) ls.MarkerType = OxyPlot.MarkerType.Triangle;
            else ls.MarkerType = OxyPlot.MarkerType.None;
        }
        // Отработка нажатия на кнопку
        private void GridMenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Fills the settings panel from the current state, taking the Y bounds from whichever
            // Y axis is active and its currently shown range, not its configured limits.
            if (ScaleBut.IsChecked == false)
            {
                Y_max_tb.Text = plot_y_axis.InternalAxis.ActualMaximum.ToString();
                Y_min_tb.Text = plot_y_axis.InternalAxis.ActualMinimum.ToString();
                ScaleComboBox.SelectedIndex = 0;
            }
            else
            {
                Y_max_tb.Text = plot_log_Y_axis.InternalAxis.ActualMaximum.ToString();
                Y_min_tb.Text = plot_log_Y_axis.InternalAxis.ActualMinimum.ToString();
                ScaleComboBox.SelectedIndex = 1;
            }
            // Each panel check box mirrors its toolbar toggle; CloseBut_Click copies them back the
            // other way.
            AutoScale.IsChecked = chart_auto_scale_toggle.IsChecked;
            AutoShift.IsChecked = chart_AutoShift_toggle.IsChecked;
            LegCheckBox.IsChecked = LegBut.IsChecked;
            GridCheckBox.IsChecked = GridBut.IsChecked;

            DateTime dt1 = new DateTime(); 
            DateTime dt2 = new DateTime();

            // The X fields take the configured Maximum and Minimum rather than the shown range,
            // moved forward one day into real time for the pickers.
            dt1 = DateTime.FromOADate(plot_x_axis.Maximum);
            dt2 = DateTime.FromOADate(plot_x_axis.Minimum);
            dt1 = dt1.AddDays(1);
            dt2 = dt2.AddDays(1);
            MaxDTpicker.Value= dt1;
            MinDTpicker.Value = dt2;

            // The chart and the settings panel share the space; only one is visible at a time.
            MainChartGrid.Visibility = Visibility.Hidden;
            SettingsListView.Visibility = Visibility.Visible;
        }
        // Клик на кнопку окно настроек ОК
        private void CloseBut_Click(object sender, RoutedEventArgs e)
        {
            Double tmp1, tmp2;
            // Both bound fields must parse in the current culture; if either fails, an error box
            // is shown and the method returns before any setting is applied, leaving the panel
            // open.
            if (Double.TryParse(Y_max_tb.Text, out tmp1) && Double.TryParse(Y_min_tb.Text, out tmp2))
            {
                plot_y_axis.Maximum = Double.Parse(Y_max_tb.Text);
                plot_y_axis.Minimum = Double.Parse(Y_min_tb.Text);
                // The entered bounds go to both Y axes, so either scale shows them after a later
                // switch.
                plot_log_Y_axis.Maximum = plot_y_axis.Maximum;
                plot_log_Y_axis.Minimum = plot_y_axis.Minimum;
            }
            else
            {
                MessageBox.Show("В поля границ шкалы данных введены неверные значения.", "Ошибка!"
                    , MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            {
                chart_auto_scale_toggle.IsChecked = AutoScale.IsChecked;
                chart_AutoShift_toggle.IsChecked = AutoShift.IsChecked;
                // Combo index 0 means linear and any other index means log.
                if (ScaleComboBox.SelectedIndex == 0) ScaleBut.IsChecked = false;
                else ScaleBut.IsChecked = true;
                LegBut.IsChecked = LegCheckBox.IsChecked;
                GridBut.IsChecked = GridCheckBox.IsChecked;
            }
            DateTime dt1 = new DateTime();
            DateTime dt2 = new DateTime();
            // Value is nullable; a picker left empty keeps the axis bound as it is.
            dt1 = MaxDTpicker.Value ?? DateTime.FromOADate(plot_x_axis.Maximum).AddDays(1);
            dt2 = MinDTpicker.Value ?? DateTime.FromOADate(plot_x_axis.Minimum).AddDays(1);
            // Picker times are real times, so they move back one day before going onto the axis.
            dt1 = dt1.AddDays(-1);
            dt2 = dt2.AddDays(-1);
            plot_x_axis.Maximum = dt1.ToOADate();
            plot_x_axis.Minimum = dt2.ToOADate();
            // Tick spacing: 0 Auto, 1 seconds, 2 minutes, 3 hours, 4 days, 5 months, 6 years; any
            // other index falls back to Auto.
            if (int_combobox.SelectedIndex == 0) plot_x_axis.IntervalType = DateTimeIntervalType.Auto;
            else if (int_combobox.SelectedIndex == 1) plot_x_axis.IntervalType = DateTimeIntervalType.Seconds;
            else if (int_combobox.SelectedIndex == 2) plot_x_axis.IntervalType = DateTimeIntervalType.Minutes;
            else if (int_combobox.SelectedIndex == 3) plot_x_axis.IntervalType = DateTimeIntervalType.Hours;
            else if (int_combobox.SelectedIndex == 4) plot_x_axis.IntervalType = DateTimeIntervalType.Days;
            else if (int_combobox.SelectedIndex == 5) plot_x_axis.IntervalType = DateTimeIntervalType.Months;
            else if (int_combobox.SelectedIndex == 6) plot_x_axis.IntervalType = DateTimeIntervalType.Years;
            else plot_x_axis.IntervalType = DateTimeIntervalType.Auto;

            // Clears any zoom or pan so the bounds just entered are what is shown.
            Plot1.ResetAllAxes();
            SettingsListView.Visibility = Visibility.Hidden;
            MainChartGrid.Visibility = Visibility.Visible;
            return;
        }
        // Клик на кнопку окно настроек CANCEL
        private void CancelBut_Click(object sender, RoutedEventArgs e)
        {
            // Closes the panel without applying its fields; they are refilled from the chart when
            // it next opens.
            SettingsListView.Visibility = Visibility.Hidden;
            MainChartGrid.Visibility = Visibility.Visible;
            return;
        }
        // Запрет ввода букв
        private void DigitPreview(object sender, TextCompositionEventArgs e)
        {
            // Checked against only the newly typed text, not the whole box: a sign, a single digit
            // or a comma passes, while letters and a period are blocked by setting Handled.
            Regex rx = new Regex("^[-+]?[0-9]{0,1}\\,?[0-9]*$");
            Match m = rx.Match(e.Text);
            if (!m.Success)
                e.Handled = true;
        }
        // Показ легенды
        void ToggleButton2_Checked(object sender, RoutedEventArgs e)
        {
            Plot1.IsLegendVisible = true;
        }
        // Скрытие легенды
        void ToggleButton2_Unchecked(object sender, RoutedEventArgs e)
        {
            Plot1.IsLegendVisible = false;
        }

        // Кнопка +верт
        private void Button_time_plus_Click(object sender, RoutedEventArgs e)
        {
            // Widens the shown time range to the right by a tenth of its width, keeping the left
            // edge: a 60-minute view ending at 12:00 now ends at 12:06.
            DateTime dt1 = new DateTime();
            DateTime dt2 = new DateTime();
            dt1 = DateTime.FromOADate(plot_x_axis.InternalAxis.ActualMaximum);
            dt2 = DateTime.FromOADate(plot_x_axis.InternalAxis.ActualMinimum);
            dt1 = dt1.AddMilliseconds((dt1 - dt2).TotalMilliseconds / 10);
            //setting axis minimum and maximum values (zoom):
            plot_x_axis.Maximum = dt1.ToOADate();
            plot_x_axis.Minimum = plot_x_axis.InternalAxis.ActualMinimum;

            // Both Y axes are pinned to their shown range so that ResetAllAxes does not undo a
            // zoom or pan on them.
            plot_y_axis.Maximum = plot_y_axis.InternalAxis.ActualMaximum;
            plot_y_axis.Minimum = plot_y_axis.InternalAxis.ActualMinimum;
            plot_log_Y_axis.Maximum = plot_log_Y_axis.InternalAxis.ActualMaximum;
            plot_log_Y_axis.Minimum = plot_log_Y_axis.InternalAxis.ActualMinimum;

            Plot1.ResetAllAxes();
        }
        //Кнопка -верт
        private void Button_time_minus_Click(object sender, RoutedEventArgs e)
        {
            DateTime dt1 = new DateTime();
            DateTime dt2 = new DateTime();
            dt1 = DateTime.FromOADate(plot_x_axis.InternalAxis.ActualMaximum);
            dt2 = DateTime.FromOADate(plot_x_axis.InternalAxis.ActualMinimum);
            // Narrows the shown time range from the right by a tenth of its width: a 60-minute
            // view ending at 12:00 now ends at 11:54.
            Double tmpDouble = (dt1 - dt2).TotalMilliseconds;
            dt1 = dt1.AddMilliseconds(-tmpDouble / 10);
            //setting axis minimum and maximum values (zoom):
            plot_x_axis.Maximum = dt1.ToOADate();
            plot_x_axis.Minimum = plot_x_axis.InternalAxis.ActualMinimum;

            plot_y_axis.Maximum = plot_y_axis.InternalAxis.ActualMaximum;
            plot_y_axis.Minimum = plot_y_axis.InternalAxis.ActualMinimum;
            plot_log_Y_axis.Maximum = plot_log_Y_axis.InternalAxis.ActualMaximum;
            plot_log_Y_axis.Minimum = plot_log_Y_axis.InternalAxis.ActualMinimum;
            Plot1.ResetAllAxes();
        }

        // Кнопка-гориз
        private void Button_y_minus_Click(object sender, RoutedEventArgs e)
        {
            // Lowers the top of the active Y axis by a tenth of its shown span, keeping the
            // bottom: 0 to 100 becomes 0 to 90.
            if (ScaleBut.IsChecked == false)
            {
                plot_y_axis.Maximum = plot_y_axis.InternalAxis.ActualMaximum - ((plot_y_axis.InternalAxis.ActualMaximum - plot_y_axis.InternalAxis.ActualMinimum) / 10);
                plot_y_axis.Minimum = plot_y_axis.InternalAxis.ActualMinimum;
            }
            else
            {
                // On the log axis the step is still taken on plain values, not on their
                // logarithms: 1 to 1000 becomes 1 to 900.1.
                plot_log_Y_axis.Maximum = plot_log_Y_axis.InternalAxis.ActualMaximum - ((plot_log_Y_axis.InternalAxis.ActualMaximum - plot_log_Y_axis.InternalAxis.ActualMinimum) / 10);
                plot_log_Y_axis.Minimum = plot_log_Y_axis.InternalAxis.ActualMinimum;
            }
            // The X axis is pinned to its shown range so the reset keeps the current time view.
            plot_x_axis.Maximum = plot_x_axis.InternalAxis.ActualMaximum;
            plot_x_axis.Minimum = plot_x_axis.InternalAxis.ActualMinimum;
            Plot1.ResetAllAxes();
        }
        //Кнопка+гориз
        private void Button_y_plus_Click(object sender, RoutedEventArgs e)
        {
            if (ScaleBut.IsChecked == false)
            {
                // Raises the top of the active Y axis by a tenth of its shown span: 0 to 100
                // becomes 0 to 110, and on the log axis 1 to 1000 becomes 1 to 1099.9.
                plot_y_axis.Maximum = plot_y_axis.InternalAxis.ActualMaximum + ((plot_y_axis.InternalAxis.ActualMaximum - plot_y_axis.InternalAxis.ActualMinimum) / 10);
                plot_y_axis.Minimum = plot_y_axis.InternalAxis.ActualMinimum;
            }
            else
            {
                plot_log_Y_axis.Maximum = plot_log_Y_axis.InternalAxis.ActualMaximum + ((plot_log_Y_axis.InternalAxis.ActualMaximum - plot_log_Y_axis.InternalAxis.ActualMinimum) / 10);
                plot_log_Y_axis.Minimum = plot_log_Y_axis.InternalAxis.ActualMinimum;
            }
            plot_x_axis.Maximum = plot_x_axis.InternalAxis.ActualMaximum;
            plot_x_axis.Minimum = plot_x_axis.InternalAxis.ActualMinimum;
            Plot1.ResetAllAxes();
        }
        // Кнопка вписать верт
        private void Button_time_fit_Click(object sender, RoutedEventArgs e)
        {
            // Fits only the time axis to all points, with the same padding tiers as FitAll, and
            // keeps the Y view unchanged.
            DateTime max_t = DateTime.MinValue;
            DateTime min_t = DateTime.MaxValue;
            foreach (Series ls in Plot1.Series)
            {
                foreach (one_chan_data_struct ds in ls.Items)
                {
                    if (ds.DateTime_val > max_t) max_t = ds.DateTime_val;
                    if (ds.DateTime_val < min_t) min_t = ds.DateTime_val;
                }
            }
            if (max_t != DateTime.MinValue && min_t != DateTime.MaxValue)
            {
                TimeSpan ts = max_t - min_t;
                Double pad_seconds = 10.0;
                if ((Int32)ts.TotalDays > 0) pad_seconds = 43200.0;
                else if ((Int32)ts.TotalHours > 0) pad_seconds = 1800;
                else if ((Int32)ts.TotalMinutes > 0) pad_seconds = 30.0;
                max_t = max_t.AddSeconds(pad_seconds);
                min_t = min_t.AddSeconds(-pad_seconds);
                // Move back one day to the axis offset.
                max_t = max_t.AddDays(-1);
                min_t = min_t.AddDays(-1);
                plot_x_axis.Maximum = max_t.ToOADate();
                plot_x_axis.Minimum = min_t.ToOADate();
                // Pin the Y axes so the reset leaves their current view.
                plot_y_axis.Maximum = plot_y_axis.InternalAxis.ActualMaximum;
                plot_y_axis.Minimum = plot_y_axis.InternalAxis.ActualMinimum;
                plot_log_Y_axis.Maximum = plot_log_Y_axis.InternalAxis.ActualMaximum;
                plot_log_Y_axis.Minimum = plot_log_Y_axis.InternalAxis.ActualMinimum;
                Plot1.ResetAllAxes();
                Plot1.InvalidatePlot(true);
            }
        }
        // Кнопка вписать гориз
        private void Button_y_fit_Click(object sender, RoutedEventArgs e)
        {
            // Fits both Y axes to all point values with the FitAll padding and keeps the time view
            // unchanged; it does nothing when there are no points.
            Double max_y = Double.MinValue;
            Double min_y = Double.MaxValue;
            foreach (Series ls in Plot1.Series)
            {
                foreach (one_chan_data_struct ds in ls.Items)
                {
                    if (ds.value > max_y) max_y = ds.value;
                    if (ds.value < min_y) min_y = ds.value;
                }
            }
            if (max_y != Double.MinValue && min_y != Double.MaxValue)
            {
                if (max_y == min_y)
                {
                    max_y += Math.Abs(max_y) / 10;
                    min_y -= Math.Abs(min_y) / 10;
                }
                else
                {
                    Double y_pad = (max_y - min_y) / 10;
                    max_y += y_pad;
                    min_y -= y_pad;
                }
                plot_y_axis.Maximum = max_y;
                plot_y_axis.Minimum = min_y;

                // Log bounds round out to powers of ten, as in FitAll.
                plot_log_Y_axis.Maximum = (Math.Pow(10.0, Math.Ceiling(Math.Log10(max_y))));
                plot_log_Y_axis.Minimum=(Math.Pow(10.0, Math.Floor(Math.Log10(min_y))));
                plot_x_axis.Minimum = plot_x_axis.InternalAxis.ActualMinimum;
                plot_x_axis.Maximum = plot_x_axis.InternalAxis.ActualMaximum;
                Plot1.ResetAllAxes();
                Plot1.InvalidatePlot(true);
            }
        }
        /// <summary>
        /// Switches to the log scale: the log axis takes the linear axis's configured bounds, and
        /// the axes are swapped only if the log axis is not already present, so repeated checks
        /// never add it twice.
        /// </summary>
        private void ScaleBut_Checked(object sender, RoutedEventArgs e)
        {
            ScaleBut.Content = "Log";
            plot_log_Y_axis.Maximum = plot_y_axis.Maximum;
            plot_log_Y_axis.Minimum = plot_y_axis.Minimum;
            if (!Plot1.Axes.Contains(plot_log_Y_axis))
            {
                if (Plot1.Axes.Contains(plot_y_axis)) Plot1.Axes.Remove(plot_y_axis);
                Plot1.Axes.Add(plot_log_Y_axis);
                Plot1.InvalidatePlot(true);
            }
            
        }
        /// <summary>
        /// Switches back to the linear scale, carrying over the log axis's configured bounds; the
        /// swap is skipped if the linear axis is already in the plot.
        /// </summary>
        private void ScaleBut_Unchecked(object sender, RoutedEventArgs e)
        {
            ScaleBut.Content = "Line";
            plot_y_axis.Maximum = plot_log_Y_axis.Maximum;
            plot_y_axis.Minimum = plot_log_Y_axis.Minimum;
            if (!Plot1.Axes.Contains(plot_y_axis))
            {
                if (Plot1.Axes.Contains(plot_log_Y_axis)) Plot1.Axes.Remove(plot_log_Y_axis);
                Plot1.Axes.Add(plot_y_axis);
                Plot1.InvalidatePlot(true);
            }
        }
        // Координаты возле курсора
        private void Plot1_MouseMove(object sender, MouseEventArgs e)
        {
            // Mouse position relative to the top-left corner of the plot area, in the same screen
            // units as PlotArea.
            Double x_Double = Mouse.GetPosition(Plot1).X - Plot1.ActualModel.PlotArea.Left;
            Double y_Double = Mouse.GetPosition(Plot1).Y - Plot1.ActualModel.PlotArea.Top;
            DateTime tmp = new DateTime();
            // The time is interpolated across the shown range and clamped: left of the area gives
            // the minimum, right of it the maximum.
            if (x_Double > 0)
            {
                if (x_Double < Plot1.ActualModel.PlotArea.Width)
                {
                    tmp = DateTime.FromOADate(plot_x_axis.InternalAxis.ActualMinimum);
                    // With a 400-wide area, a cursor 100 from the left reads a quarter of the way
                    // through the shown time range.
                    tmp = tmp.AddMilliseconds((DateTime.FromOADate(plot_x_axis.InternalAxis.ActualMaximum) - DateTime.FromOADate(plot_x_axis.InternalAxis.ActualMinimum)).TotalMilliseconds * (x_Double / Plot1.ActualModel.PlotArea.Width));
                }
                else tmp = DateTime.FromOADate(plot_x_axis.InternalAxis.ActualMaximum);
            }
            else tmp = DateTime.FromOADate(plot_x_axis.InternalAxis.ActualMinimum);

            Double val_Double = 0.0;
            if (ScaleBut.IsChecked == false)
            {
                if (y_Double > 0)
                {
                    if (y_Double < Plot1.ActualModel.PlotArea.Height)
                    {
                        // Screen y grows downward, so the fraction is taken from the bottom: on a
                        // 0 to 100 axis 200 high, a cursor 50 from the top reads 75.
                        val_Double = ((plot_y_axis.InternalAxis.ActualMaximum - plot_y_axis.InternalAxis.ActualMinimum) / Plot1.ActualModel.PlotArea.Height) * (Plot1.ActualModel.PlotArea.Height - y_Double) + plot_y_axis.InternalAxis.ActualMinimum;
                    }
                    else val_Double = plot_y_axis.InternalAxis.ActualMinimum;
                }
                else val_Double = plot_y_axis.InternalAxis.ActualMaximum;
            }
            else
            {
                if (y_Double > 0)
                {
                    if (y_Double < Plot1.ActualModel.PlotArea.Height)
                    {
                        // On the log axis the interpolation is done on log10 values: between 1 and
                        // 1000, halfway up gives 10 raised to 1.5, about 31.6.
                        val_Double = Math.Log10(plot_log_Y_axis.InternalAxis.ActualMaximum) - Math.Log10(plot_log_Y_axis.InternalAxis.ActualMinimum);
                        val_Double *= (Plot1.ActualModel.PlotArea.Height - y_Double);
                        val_Double /= Plot1.ActualModel.PlotArea.Height;
                        val_Double += Math.Log10(plot_log_Y_axis.InternalAxis.ActualMinimum);
                        val_Double = Math.Pow(10.0, val_Double);
                    }
                    else val_Double = plot_log_Y_axis.InternalAxis.ActualMinimum;
                }
                else val_Double = plot_log_Y_axis.InternalAxis.ActualMaximum;
            }
            // Undo the axis offset so the readout shows real time.
            tmp = tmp.AddDays(1);
            // Linear values show one decimal and log values three significant digits in exponent
            // form, both with invariant formatting: 31.62 shows as 31.6 or 3.16E+1.
            if (ScaleBut.IsChecked == false) time_pos_textblock.Text = val_Double.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + "   " + tmp.ToString();
            else time_pos_textblock.Text = val_Double.ToString("0.00E+0", System.Globalization.CultureInfo.InvariantCulture) + "   " + tmp.ToString();
        }
        // Печать
        private void button_print_Click(object sender, RoutedEventArgs e)
        {
            // Opens the print dialog modally for this chart.
            PrintChart pc = new PrintChart(Plot1);
            pc.ShowDialog();
        }
        // копирование
        private void button_copy_Click(object sender, RoutedEventArgs e)
        {
            // Sends the standard Copy command to the plot with no parameter; what gets copied
            // depends on how Plot1 handles it.
            ApplicationCommands.Copy.Execute(null, Plot1);
        }

        /// <summary>
        /// Adjusts the view for one incoming record: widens the active Y axis to take in its
        /// samples when auto-scale is on, and slides the time window to take in its timestamp when
        /// auto-shift is on.
        /// </summary>
        public void check_scale_and_shift(dev_data_struct _dds)
        {
            Boolean y_changed = false;
            Boolean x_changed = false;
            // The starting range is the active axis's shown range, held as float.
            if (chart_auto_scale_toggle.IsChecked.Value)
            {
                float max;
                if(ScaleBut.IsChecked == false) max=(float)plot_y_axis.InternalAxis.ActualMaximum;
                else max = (float)plot_log_Y_axis.InternalAxis.ActualMaximum;

                float min;
                if (ScaleBut.IsChecked == false) min = (float)plot_y_axis.InternalAxis.ActualMinimum;
                else min = (float)plot_log_Y_axis.InternalAxis.ActualMinimum;
                
                // Only the first size entries of val_Array_float are scanned, and NaN or infinite
                // samples are skipped, so they never stretch the range. A range of 0 to 100 and a
                // sample of 130 give 0 to 130, with no padding added.
                for (int i = 0; i < _dds.size; i++)
                {
                    if (!float.IsInfinity(_dds.val_Array_float[i]) && !float.IsNaN(_dds.val_Array_float[i]) && !float.IsNegativeInfinity(_dds.val_Array_float[i]) && !float.IsPositiveInfinity(_dds.val_Array_float[i]))
                    {
                        if (_dds.val_Array_float[i] > max)
                        {
                            max = _dds.val_Array_float[i];
                            y_changed = true;
                        }
                        if (_dds.val_Array_float[i] < min)
                        {
                            min = _dds.val_Array_float[i];
                            y_changed = true;
                        }
                    }
                }
                // The scale is only widened, never narrowed; y_changed is set only when a sample
                // falls outside the current range.
                if (y_changed == true)
                {
                    // Only the active Y axis gets the new bounds.
                    if (ScaleBut.IsChecked == false)
                    {
                        plot_y_axis.Maximum = max;
                        plot_y_axis.Minimum = min;
                        max = (float)plot_y_axis.InternalAxis.ActualMaximum;
                    }
                    else
                    {
                        plot_log_Y_axis.Maximum = max;
                        plot_log_Y_axis.Minimum = min;
                    }
                }
            }
            if (chart_AutoShift_toggle.IsChecked.Value)
            {
                // The shown window is moved into real time so it can be compared with the record's
                // timestamp.
                DateTime max_t = DateTime.FromOADate(plot_x_axis.InternalAxis.ActualMaximum);
                max_t = max_t.AddDays(1);
                DateTime min_t = DateTime.FromOADate(plot_x_axis.InternalAxis.ActualMinimum);
                min_t = min_t.AddDays(1);
                if (_dds.DateTime_val> max_t)
                {
                    // The window keeps its width, ends at the new timestamp and then moves a
                    // further tenth of its width ahead: a 10:00 to 11:00 window and a sample at
                    // 11:05 give 10:11 to 11:11.
                    DateTime tmpmax_t = _dds.DateTime_val;
                    DateTime tmpmin_t = tmpmax_t - (max_t - min_t);
                    Double shift_ms = (max_t - min_t).TotalMilliseconds / 10;
                    tmpmax_t = tmpmax_t.AddMilliseconds(shift_ms);
                    tmpmin_t = tmpmin_t.AddMilliseconds(shift_ms);
                    tmpmax_t = tmpmax_t.AddDays(-1);
                    tmpmin_t = tmpmin_t.AddDays(-1);
                    plot_x_axis.Maximum = tmpmax_t.ToOADate();
                    plot_x_axis.Minimum = tmpmin_t.ToOADate();
                    x_changed = true;
                }
                else if (_dds.DateTime_val < min_t)
                {
                    // The mirror case: a 10:00 to 11:00 window and a sample at 9:30 give 9:30 to
                    // 10:30, then moved back a tenth to 9:24 to 10:24. A timestamp inside the
                    // window changes nothing.
                    DateTime tmpmin_t = _dds.DateTime_val;
                    DateTime tmpmax_t = tmpmin_t + (max_t - min_t);
                    Double shift_ms = (max_t - min_t).TotalMilliseconds / 10;
                    tmpmax_t = tmpmax_t.AddMilliseconds(-shift_ms);
                    tmpmin_t = tmpmin_t.AddMilliseconds(-shift_ms);
                    tmpmax_t = tmpmax_t.AddDays(-1);
                    tmpmin_t = tmpmin_t.AddDays(-1);
                    plot_x_axis.Maximum = tmpmax_t.ToOADate();
                    plot_x_axis.Minimum = tmpmin_t.ToOADate();
                    x_changed = true;
                }
            }
            // ResetAllAxes would also throw away the current view of the axes that did not change,
            // so those are pinned to their shown range first.
            if (y_changed || x_changed)
            {
                if (y_changed == false)
                {
                    plot_y_axis.Maximum = plot_y_axis.InternalAxis.ActualMaximum;
                    plot_y_axis.Minimum = plot_y_axis.InternalAxis.ActualMinimum;
                    plot_log_Y_axis.Maximum = plot_log_Y_axis.InternalAxis.ActualMaximum;
                    plot_log_Y_axis.Minimum = plot_log_Y_axis.InternalAxis.ActualMinimum;
                }
                if (x_changed == false)
                {
                    plot_x_axis.Maximum = plot_x_axis.InternalAxis.ActualMaximum;
                    plot_x_axis.Minimum = plot_x_axis.InternalAxis.ActualMinimum;
                }
                Plot1.ResetAllAxes();
                Plot1.InvalidatePlot(true);
            }
        }
        /// <summary>
        /// Index mapping: 0 inside top right and 1 inside bottom right, both stacked vertically; 2
        /// outside top centre and 3 outside bottom centre, both in a row; 4 outside top left and 5
        /// outside top right, both stacked vertically. Any other index leaves the legend as it is.
        /// </summary>
        private void LegendComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (LegendComboBox.SelectedIndex == 0)
            {
                Plot1.LegendPlacement = LegendPlacement.Inside;
                Plot1.LegendPosition = LegendPosition.RightTop;
                Plot1.LegendOrientation = LegendOrientation.Vertical;
            }
            else if(LegendComboBox.SelectedIndex == 1)
            {
                Plot1.LegendPlacement = LegendPlacement.Inside;
                Plot1.LegendPosition = LegendPosition.RightBottom;
                Plot1.LegendOrientation = LegendOrientation.Vertical;
            }
            else if(LegendComboBox.SelectedIndex == 2)
            {
                Plot1.LegendPlacement = LegendPlacement.Outside;
                Plot1.LegendPosition = LegendPosition.TopCenter;
                Plot1.LegendOrientation = LegendOrientation.Horizontal;
            }
            else if (LegendComboBox.SelectedIndex == 3)
            {
                Plot1.LegendPlacement = LegendPlacement.Outside;
                Plot1.LegendPosition = LegendPosition.BottomCenter;
                Plot1.LegendOrientation = LegendOrientation.Horizontal;
            }
            else if (LegendComboBox.SelectedIndex == 4)
            {
                Plot1.LegendPlacement = LegendPlacement.Outside;
                Plot1.LegendPosition = LegendPosition.LeftTop;
                Plot1.LegendOrientation = LegendOrientation.Vertical;
            }
            else if (LegendComboBox.SelectedIndex == 5)
            {
                Plot1.LegendPlacement = LegendPlacement.Outside;
                Plot1.LegendPosition = LegendPosition.RightTop;
                Plot1.LegendOrientation = LegendOrientation.Vertical;
            }
        }

        // Кнопка "Этот час"
        private void set_this_hour(object sender, RoutedEventArgs e)
        {
            // Shows the current clock hour from :00:00 to :59:59, and pins both Y axes to their
            // shown range.
            DateTime dt1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 0, 0);
            DateTime dt2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, 59, 59);
            // Перевод дат в верну шкалу графика
            dt2 = dt2.AddDays(-1);
            dt1 = dt1.AddDays(-1);
            plot_x_axis.Maximum = dt2.ToOADate();
            plot_x_axis.Minimum = dt1.ToOADate();
            plot_y_axis.Maximum = plot_y_axis.InternalAxis.ActualMaximum;
            plot_y_axis.Minimum = plot_y_axis.InternalAxis.ActualMinimum;
            plot_log_Y_axis.Maximum = plot_log_Y_axis.InternalAxis.ActualMaximum;
            plot_log_Y_axis.Minimum = plot_log_Y_axis.InternalAxis.ActualMinimum;
            Plot1.ResetAllAxes();
            Plot1.InvalidatePlot(true);
        }
        // Кнопка "Сегодня"
        private void set_this_day(object sender, RoutedEventArgs e)
        {
            // Shows today from 00:00:00 to 23:59:59.
            DateTime dt1 = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
            DateTime dt2 = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 23, 59, 59);
            // Перевод дат в верну шкалу графика
            dt2 = dt2.AddDays(-1);
            dt1 = dt1.AddDays(-1);
            plot_x_axis.Maximum = dt2.ToOADate();
            plot_x_axis.Minimum = dt1.ToOADate();
            plot_y_axis.Maximum = plot_y_axis.InternalAxis.ActualMaximum;
            plot_y_axis.Minimum = plot_y_axis.InternalAxis.ActualMinimum;
            plot_log_Y_axis.Maximum = plot_log_Y_axis.InternalAxis.ActualMaximum;
            plot_log_Y_axis.Minimum = plot_log_Y_axis.InternalAxis.ActualMinimum;
            Plot1.ResetAllAxes();
            Plot1.InvalidatePlot(true);
        }
        // Кнопка "Эта неделя"
        private void set_this_week(object sender, RoutedEventArgs e)
        {
            DateTime dt1 = DateTime.Today;
            // Counts days back to Monday: Sunday gives 6, Monday 0, Wednesday 2.
            TimeSpan shift = new TimeSpan(((int)dt1.DayOfWeek + 6) % 7, 0, 0, 0);
            dt1 -= shift;
            // The week ends on Sunday at 23:59:59, six days and almost a full day after Monday's
            // midnight.
            TimeSpan shift2 = new TimeSpan(6, 23, 59, 59);
            DateTime dt2 = dt1 + shift2;
            // Перевод дат в верну шкалу графика
            dt1 = dt1.AddDays(-1);
            dt2 = dt2.AddDays(-1);
            plot_x_axis.Maximum = dt2.ToOADate();
            plot_x_axis.Minimum = dt1.ToOADate();
            plot_y_axis.Maximum = plot_y_axis.InternalAxis.ActualMaximum;
            plot_y_axis.Minimum = plot_y_axis.InternalAxis.ActualMinimum;
            plot_log_Y_axis.Maximum = plot_log_Y_axis.InternalAxis.ActualMaximum;
            plot_log_Y_axis.Minimum = plot_log_Y_axis.InternalAxis.ActualMinimum;
            Plot1.ResetAllAxes();
            Plot1.InvalidatePlot(true);
        }
        // Кнопка "Этот месяц"
        private void set_this_month(object sender, RoutedEventArgs e)
        {
            DateTime dt1 = DateTime.Today;
            // Runs from midnight on the first of the month to one second before the first of the
            // next; AddMonths rolls December over into January.
            dt1 = new DateTime(dt1.Year, dt1.Month, 1, 0, 0, 0);
            DateTime dt2 = dt1.AddMonths(1);
            dt2 = dt2.AddSeconds(-1);
            // Перевод дат в верну шкалу графика
            dt1 = dt1.AddDays(-1);
            dt2 = dt2.AddDays(-1);
            plot_x_axis.Maximum = dt2.ToOADate();
            plot_x_axis.Minimum = dt1.ToOADate();
            plot_y_axis.Maximum = plot_y_axis.InternalAxis.ActualMaximum;
            plot_y_axis.Minimum = plot_y_axis.InternalAxis.ActualMinimum;
            plot_log_Y_axis.Maximum = plot_log_Y_axis.InternalAxis.ActualMaximum;
            plot_log_Y_axis.Minimum = plot_log_Y_axis.InternalAxis.ActualMinimum;
            Plot1.ResetAllAxes();
            Plot1.InvalidatePlot(true);
        }
        /// <summary>
        /// True when stack_p1 is in vertical orientation as set by Button_Click; the first click
        /// switches it to horizontal.
        /// </summary>
        Boolean stack_state = true;
        /// <summary>
        /// Flips stack_p1 between vertical and horizontal on each click.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (stack_state == false)
            {
                stack_state = true;
                stack_p1.Orientation = Orientation.Vertical;
            }
            else
            {
                stack_state = false;
                stack_p1.Orientation = Orientation.Horizontal;
            }
        }
    }
}
