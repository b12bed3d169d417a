/*
 * Polls one measuring device on a timer and shows each reading in a live table, a chart and a
 * per-channel value panel. It also writes each reading to a per-device Jet database file, and can
 * either read the device's own archive or load stored rows back. The constructor sizes every
 * per-channel array from the channel count, then CreateAllBounds builds grid columns, chart series
 * and checkboxes in a fixed order that the colour, marker and visibility handlers index into.
 * Polling advances through DataR replies, which either send the next request at once or restart
 * asking_timer. Archive reads are a request/reply state machine: SendArcReadingStage sends the
 * request for arc_read_stage, and ArcReaderHandler handles the reply and picks the next stage.
 * Rows go into plain lists bound to DataGrids, so each change is followed by Items.Refresh;
 * database loads run on a BackgroundWorker that passes rows back through progress reports.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Xceed.Wpf.AvalonDock.Layout;
using System.Windows.Media.Animation;

namespace mn2
{
    /// <summary>
    /// Fields such as channels, adress, archive, type, protocol, db_name and the marker arrays are
    /// not declared in this class, so they come from SearchDevProps or its bases; this class adds
    /// the UI, polling, archive and database logic on top of them.
    /// </summary>
    public class DevProps : SearchDevProps, INotifyPropertyChanged
    {
        /// <summary>
        /// MenuItem_table and MenuItem_chart are added to the main window's windows menu in the
        /// constructor and bring the matching docked pane back into view. ClosePrepare removes them
        /// again.
        /// </summary>
        public MenuItem MenuItem_table = new MenuItem();
        public MenuItem MenuItem_chart = new MenuItem();
        /// <summary>
        /// Dockable wrappers for my_table and my_chart. They are added to the shared panes below
        /// only when those panes exist.
        /// </summary>
        public LayoutAnchorable table_layout = new LayoutAnchorable();
        public LayoutAnchorable chart_layout = new LayoutAnchorable();
        /// <summary>
        /// These are read from MainWindow statics when the object is built. Either may be null, and
        /// every use first checks for that.
        /// </summary>
        public LayoutAnchorablePane layoutAnchorablePane_tb = MainWindow.lapg_tables;//tb - table
        public LayoutAnchorablePane layoutAnchorablePane_gr = MainWindow.lapg_charts;//gr - graphics

        /// <summary>
        /// dev_dg_list holds rows from live polling and is the ItemsSource of my_table.data_grid1.
        /// arc_dg_list holds rows read from the device archive or the database and feeds the
        /// archive grid. Both are plain lists that raise no change events, so each change is
        /// followed by Items.Refresh on the grid.
        /// </summary>
        public List<dev_data_struct> dev_dg_list = new List<dev_data_struct>();
        public List<dev_data_struct> arc_dg_list = new List<dev_data_struct>();

        /// <summary>
        /// Per-channel chart point lists; entry i is the ItemsSource of channel i's line series.
        /// SP_one_chan_list and P_one_chan_list get entries only for TERMODAT_INT devices.
        /// </summary>
        public List<one_chan_data_struct>[] one_chan_list;
        public List<one_chan_data_struct>[] SP_one_chan_list;
        public List<one_chan_data_struct>[] P_one_chan_list;
        public MyChartControl my_chart;
        public MyTableControl my_table;
        public MyArcReaderControl my_arc_control;
        public ArcReadWindow source_arcreadwindow;

        /// <summary>
        /// Holds one MyChanBlock per channel; CreateAllBounds fills its stack1 panel.
        /// </summary>
        public MyCurDataControl my_cur_data_control = new MyCurDataControl();
        private DataGrid dg4data = new DataGrid();

        /// <summary>
        /// Never runs on its own schedule: DataR starts it after each handled reply and stops it
        /// when polling ends, so the next poll comes one period after the last reply.
        /// </summary>
        public DispatcherTimer asking_timer = new DispatcherTimer();
        /// <summary>
        /// Set only after a reply has been fully handled in DataR. The timer tick sends a new poll
        /// only while it is true, so at most one poll is waiting for an answer.
        /// </summary>
        private bool data_receaved = false;
        /// <summary>
        /// Colours per channel for value, SP and P series. The constructor fills them from packed
        /// UInt32 values, and the colour setters below update them.
        /// </summary>
        public Color[] chan_colors;
        public Color[] SP_colors;
        public Color[] P_colors;
        /// <summary>
        /// True while a device archive read or a database load is running. ArcReaderHandler drops
        /// replies when it is false, and StopReadingArc does nothing when it is false.
        /// </summary>
        public bool arc_is_reading = false;
        public DateTime last_db_write;
        /// <summary>
        /// Bounds of the requested archive range. Both ends are inclusive wherever records are
        /// filtered.
        /// </summary>
        DateTime ArcStartTime = new DateTime();
        DateTime ArcEndTime = new DateTime();

        // Chart series per channel: value, SP and P for TERMODAT, the value alone otherwise.
        private int ser_step { get { return dev_type == DEV_TYPE.TERMODAT_INT ? 3 : 1; } }
        /// <summary>
        /// Discards every buffered point and table row and rebuilds all per-channel UI from the
        /// current channels and dev_type.
        /// </summary>
        public void RecreateBounds()
        {
            CreateAllBounds();
        }

        /// <summary>
        /// Called on a unit change; only the chart's axis units are updated, and stored values are
        /// not converted.
        /// </summary>
        public override void MeasUnits_changed()
        {
            my_chart.set_units(MeasUnits);
        }
        /// <summary>
        /// Removes this device's panes, menu entries and scheme blocks from the main window. This
        /// has to be done before the device is dropped, or the panels stay docked.
        /// </summary>
        public void ClosePrepare()
        {
            // Iterates over a ToList copy because the loop removes items from all_pic_window_list,
            // and changing a List while enumerating it directly would throw.
            foreach (PicWindowsTB pwt in MainWindow.myScadaWindow.all_pic_window_list.ToList())
                if (pwt.c_dp == this)
                {
                    MainWindow.myScadaWindow.all_pic_window_list.Remove(pwt);
                    pwt.Close();
                }
            // Each pane may have been null at construction, in which case the layout was never
            // added to it.
            if (layoutAnchorablePane_gr != null)
                if (layoutAnchorablePane_gr.Children.Contains(chart_layout))
                    layoutAnchorablePane_gr.Children.Remove(chart_layout);
            if (layoutAnchorablePane_tb != null)
                if (layoutAnchorablePane_tb.Children.Contains(table_layout))
                    layoutAnchorablePane_tb.Children.Remove(table_layout);
            // Takes this device's two entries out of the shared windows menu so they no longer
            // point at a closed device.
            MainWindow.windows_menu_ptr.Items.Remove(MenuItem_table);
            MainWindow.windows_menu_ptr.Items.Remove(MenuItem_chart);
        }
        /// <summary>
        /// Maps a value checkbox to its chart series. With several channels, index 0 is the "all"
        /// box and channel k's box sits at index k+1. Example: TERMODAT with 3 channels, the box at
        /// index 2 is channel 1, so the series is (2−1)·3 = 3, which is channel 1's value series.
        /// </summary>
        private void CheckBoxes_checked(object sender, RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (channels > 1)
            {
                // Checking the "all" box does not touch series directly. It sets each channel box,
                // and every box that changes raises its own Checked event, which shows its series;
                // a box already checked raises no event.
                if (check_ser_list.IndexOf(box) == 0)
                {
                    foreach (CheckBox b in check_ser_list)
                    {
                        if (check_ser_list.IndexOf(b) != 0)
                        {
                            b.IsChecked = true;
                        }
                    }
                }
                else
                {
                    // ser_step is 3 for TERMODAT because each channel owns value, SP and P series
                    // in that order; otherwise it is 1.
                    my_chart.Plot1.Series.ElementAt((check_ser_list.IndexOf(box) - 1) * ser_step).Visibility = Visibility.Visible;
                }
            }
            else
            {
                // A single channel has no "all" box, so the only box is at index 0, which maps to
                // series 0.
                my_chart.Plot1.Series.ElementAt(check_ser_list.IndexOf(box)).Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Mirror of CheckBoxes_checked. It uses the same index mapping, but hides series, and the
        /// "all" box clears every channel box.
        /// </summary>
        private void CheckBoxes_unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (channels > 1)
            {
                if (check_ser_list.IndexOf(box) == 0)
                {
                    foreach (CheckBox b in check_ser_list)
                    {
                        if (check_ser_list.IndexOf(b) != 0)
                        {
                            b.IsChecked = false;
                        }
                    }
                }
                else
                {
                    // Series are hidden, not removed, so the series indices used by the colour and
                    // marker setters stay valid.
                    my_chart.Plot1.Series.ElementAt((check_ser_list.IndexOf(box) - 1) * ser_step).Visibility = Visibility.Hidden;
                }
            }
            else
            {
                my_chart.Plot1.Series.ElementAt(check_ser_list.IndexOf(box)).Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// colors_Val, colors_SP and colors_P use the ser_step layout to find channel chan's series
        /// of that kind. They also keep the colour in the per-channel array that is kept for later.
        /// </summary>
        public void colors_Val(int chan, Color col)
        {
            (my_chart.Plot1.Series.ElementAt(chan * ser_step)).Color = col;
            (my_chart.Plot1.Series.ElementAt(chan * ser_step) as LineSeries).MarkerFill = col;
            chan_colors[chan] = col;
        }
        /// <summary>
        /// Uses a stride of 3 with offset 1, which fits the TERMODAT layout of value, SP, P per
        /// channel. Example: channel 2 maps to series 7.
        /// </summary>
        public void colors_SP(int chan, Color col)
        {
            (my_chart.Plot1.Series.ElementAt(chan * 3 + 1)).Color = col;
            ((my_chart.Plot1.Series.ElementAt(chan * 3 + 1)) as LineSeries).MarkerFill = col;
            SP_colors[chan] = col;
        }
        /// <summary>
        /// Same as colors_SP with offset 2. Example: channel 0 maps to series 2 and channel 1 to
        /// series 5.
        /// </summary>
        public void colors_P(int chan, Color col)
        {
            (my_chart.Plot1.Series.ElementAt(chan * 3 + 2)).Color = col;
            ((my_chart.Plot1.Series.ElementAt(chan * 3 + 2)) as LineSeries).MarkerFill = col;
            P_colors[chan] = col;
        }
        /// <summary>
        /// Applies the marker shape through the chart helper and stores it in chan_ls_marker_type,
        /// which CreateAllBounds reads the next time the series are rebuilt.
        /// </summary>
        public void type_Val(int chan, int type)
        {
            LineSeries tmp = (LineSeries)my_chart.Plot1.Series.ElementAt(chan * ser_step);
            my_chart.set_marker_type(tmp, type);
            chan_ls_marker_type[chan] = type;
        }
        /// <summary>
        /// Same as type_Val for the SP series of channel chan, at index chan·3+1.
        /// </summary>
        public void type_SP(int chan, int type)
        {
            LineSeries tmp = my_chart.Plot1.Series.ElementAt(chan * 3 + 1) as LineSeries;
            my_chart.set_marker_type(tmp, type);
            SP_ls_marker_type[chan] = type;
        }
        public void type_P(int chan, int type)
        {
            LineSeries tmp = my_chart.Plot1.Series.ElementAt(chan * 3 + 2) as LineSeries;
            my_chart.set_marker_type(tmp, type);
            P_ls_marker_type[chan] = type;
        }
        /// <summary>
        /// The stored size is the raw setting, but the drawn values are offset from it. Example:
        /// _size 3 gives a marker of 5 and a line of thickness 4, while 3 is kept in
        /// chan_ls_marker_size.
        /// </summary>
        public void marker_size_Val(int chan, int _size)
        {
            LineSeries ls = (LineSeries)my_chart.Plot1.Series.ElementAt(chan * ser_step);
            ls.MarkerSize = _size + 2;
            ls.StrokeThickness = _size + 1;
            chan_ls_marker_size[chan] = _size;
        }
        /// <summary>
        /// SP and P series only get their marker enlarged, by one; their line thickness is left
        /// unchanged.
        /// </summary>
        public void marker_size_SP(int chan, int _size)
        {
            LineSeries ls = (LineSeries)my_chart.Plot1.Series.ElementAt(chan * 3 + 1);
            ls.MarkerSize = _size + 1;
            SP_ls_marker_size[chan] = _size;
        }
        public void marker_size_P(int chan, int _size)
        {
            LineSeries ls = (LineSeries)my_chart.Plot1.Series.ElementAt(chan * 3 + 2);
            ls.MarkerSize = _size + 1;
            P_ls_marker_size[chan] = _size;
        }
        /// <summary>
        /// SP checkboxes sit in their own list with the same "all" box rule. Example: 2 channels,
        /// box index 2 is channel 1, so the series is (2−1)·3+1 = 4. With one channel, index 0 plus
        /// 1 is series 1.
        /// </summary>
        private void SP_CheckBoxes_checked(object sender, RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (channels > 1)
            {
                if (check_SP_list.IndexOf(box) == 0)
                {
                    foreach (CheckBox b in check_SP_list)
                    {
                        if (check_SP_list.IndexOf(b) != 0)
                        {
                            b.IsChecked = true;
                        }
                    }
                }
                else
                {
                    my_chart.Plot1.Series.ElementAt((check_SP_list.IndexOf(box) - 1) * 3 + 1).Visibility = Visibility.Visible;
                }
            }
            else
            {
                my_chart.Plot1.Series.ElementAt(check_SP_list.IndexOf(box) + 1).Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Mirror of SP_CheckBoxes_checked that hides the SP series or clears every SP channel box.
        /// </summary>
        private void SP_CheckBoxes_unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (channels > 1)
            {
                if (check_SP_list.IndexOf(box) == 0)
                {
                    foreach (CheckBox b in check_SP_list)
                    {
                        if (check_SP_list.IndexOf(b) != 0)
                        {
                            b.IsChecked = false;
                        }
                    }
                }
                else
                {
                    my_chart.Plot1.Series.ElementAt((check_SP_list.IndexOf(box) - 1) * 3 + 1).Visibility = Visibility.Hidden;
                }
            }
            else
            {
                my_chart.Plot1.Series.ElementAt(check_SP_list.IndexOf(box) + 1).Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// P checkboxes use offset 2. Example: 2 channels, box index 1 is channel 0, so the series
        /// is 0·3+2 = 2. A single channel gives 0+2 = 2 as well.
        /// </summary>
        private void P_CheckBoxes_checked(object sender, RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (channels > 1)
            {
                if (check_P_list.IndexOf(box) == 0)
                {
                    foreach (CheckBox b in check_P_list)
                    {
                        if (check_P_list.IndexOf(b) != 0)
                        {
                            b.IsChecked = true;
                        }
                    }
                }
                else
                {
                    my_chart.Plot1.Series.ElementAt((check_P_list.IndexOf(box) - 1) * 3 + 2).Visibility = Visibility.Visible;
                }
            }
            else
            {
                my_chart.Plot1.Series.ElementAt(check_P_list.IndexOf(box) + 2).Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Mirror of P_CheckBoxes_checked that hides the P series or clears every P channel box.
        /// </summary>
        private void P_CheckBoxes_unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            if (channels > 1)
            {
                if (check_P_list.IndexOf(box) == 0)
                {
                    foreach (CheckBox b in check_P_list)
                    {
                        if (check_P_list.IndexOf(b) != 0)
                        {
                            b.IsChecked = false;
                        }
                    }
                }
                else
                {
                    my_chart.Plot1.Series.ElementAt((check_P_list.IndexOf(box) - 1) * 3 + 2).Visibility = Visibility.Hidden;
                }
            }
            else
            {
                my_chart.Plot1.Series.ElementAt(check_P_list.IndexOf(box) + 2).Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Rebuilds every per-channel structure for the current channel count: data arrays, grid
        /// columns, chart series, checkbox controls and value blocks. The series order it creates,
        /// value then SP then P for each channel, is the layout that the visibility, colour and
        /// marker methods index into.
        /// </summary>
        private void CreateAllBounds()
        {
            // New arrays replace the old ones, so earlier readings and chart points are dropped
            // rather than resized.
            chan_data = new float[channels];
            chan_data_sp = new float[channels];
            chan_data_p = new float[channels];
            data_block = new MyChanBlock[channels];
            one_chan_list = new List<one_chan_data_struct>[channels];
            SP_one_chan_list = new List<one_chan_data_struct>[channels];
            P_one_chan_list = new List<one_chan_data_struct>[channels];
            for_chart_ctrl = new ForChartCtrl[channels];

            // Everything is cleared before rebuilding so that a repeated call does not leave
            // duplicate columns, series or checkboxes.
            arc_dg_list.Clear();
            my_arc_control.arc_data_grid.Columns.Clear();
            dev_dg_list.Clear();
            my_table.data_grid1.Columns.Clear();
            my_arc_control.arc_data_grid.Columns.Clear();
            my_table.data_grid1.Columns.Clear();
            my_chart.Plot1.Series.Clear();
            my_chart.check_panel.Children.Clear();
            my_chart.SP_check_panel.Children.Clear();
            my_chart.P_check_panel.Children.Clear();
            check_ser_list.Clear();
            check_SP_list.Clear();
            check_P_list.Clear();
            my_cur_data_control.stack1.Children.Clear();

            // Both grids are bound to the lists cleared above, and each gets a timestamp column
            // bound to DateTime_val_str first.
            my_arc_control.arc_data_grid.ItemsSource = arc_dg_list;
            DataGridTextColumn dgtc = new DataGridTextColumn();
            dgtc.Header = "Дата и время";
            dgtc.Binding = new Binding("DateTime_val_str");
            my_arc_control.arc_data_grid.Columns.Add(dgtc);

            my_table.data_grid1.ItemsSource = dev_dg_list;
            DataGridTextColumn dgtc1 = new DataGridTextColumn();
            dgtc1.Header = "Дата и время";
            dgtc1.Binding = new Binding("DateTime_val_str");
            my_table.data_grid1.Columns.Add(dgtc1);

            // Only TERMODAT devices get the SP and P panels shown and their control arrays
            // allocated; for other types for_chart_ctrl_SP and for_chart_ctrl_P are left as they
            // were.
            if (dev_type == DEV_TYPE.TERMODAT_INT)
            {
                my_chart.SP_LV.Visibility = Visibility.Visible;
                my_chart.P_LV.Visibility = Visibility.Visible;
                for_chart_ctrl_SP = new ForChartCtrl[channels];
                for_chart_ctrl_P = new ForChartCtrl[channels];
            }
            // With more than one channel, checkbox lists start with an "all" box at index 0. A
            // channel's box is then at index i+1, so handlers subtract 1 before multiplying by the
            // series step.
            if (channels > 1)
            {
                // The "all" box starts checked and goes in at index 0 of check_ser_list. This
                // index-0 position is what the handlers test.
                CheckBox cb = new CheckBox();
                cb.Content = "Все";
                cb.Margin = new Thickness(5);
                cb.IsChecked = true;
                my_chart.check_panel.Children.Add(cb);
                cb.Checked += CheckBoxes_checked;
                cb.Unchecked += CheckBoxes_unchecked;
                check_ser_list.Add(cb);
                if (dev_type == DEV_TYPE.TERMODAT_INT)
                {
                    CheckBox cb2 = new CheckBox();
                    cb2.Content = "Все(SP)";
                    cb2.Margin = new Thickness(5);
                    cb2.IsChecked = true;
                    my_chart.SP_check_panel.Children.Add(cb2);
                    cb2.Checked += SP_CheckBoxes_checked;
                    cb2.Unchecked += SP_CheckBoxes_unchecked;
                    check_SP_list.Add(cb2);

                    CheckBox cb3 = new CheckBox();
                    cb3.Content = "Все(P(%))";
                    cb3.Margin = new Thickness(5);
                    cb3.IsChecked = true;
                    my_chart.P_check_panel.Children.Add(cb3);
                    cb3.Checked += P_CheckBoxes_checked;
                    cb3.Unchecked += P_CheckBoxes_unchecked;
                    check_P_list.Add(cb3);
                }
            }
            // Each channel adds a value column bound by index to val_Array_str, plus SP and P
            // columns for TERMODAT, to both grids. Example: 2 TERMODAT channels give Date, Ch1,
            // Ch1(SP), Ch1(P), Ch2, Ch2(SP), Ch2(P).
            for (int i = 0; i < channels; i++)
            {
                DataGridTextColumn dgtc_tmp = new DataGridTextColumn();
                dgtc_tmp.Header = "Канал " + (i + 1).ToString();
                Binding b = new Binding("val_Array_str[" + i.ToString() + "]");
                b.Mode = BindingMode.OneWay;
                dgtc_tmp.Binding = b;
                my_arc_control.arc_data_grid.Columns.Add(dgtc_tmp);

                DataGridTextColumn dgtc_tmp1 = new DataGridTextColumn();
                dgtc_tmp1.Header = "Канал " + (i + 1).ToString();
                Binding b1 = new Binding("val_Array_str[" + i.ToString() + "]");
                b1.Mode = BindingMode.OneWay;
                dgtc_tmp1.Binding = b1;
                my_table.data_grid1.Columns.Add(dgtc_tmp1);

                if (dev_type == DEV_TYPE.TERMODAT_INT)
                {
                    DataGridTextColumn dgtc_tmp_sp = new DataGridTextColumn();
                    dgtc_tmp_sp.Header = "Канал " + (i + 1).ToString() + "(SP)";
                    Binding b_sp = new Binding("val_Array_SP_str[" + i.ToString() + "]");
                    b_sp.Mode = BindingMode.OneWay;
                    dgtc_tmp_sp.Binding = b_sp;
                    my_arc_control.arc_data_grid.Columns.Add(dgtc_tmp_sp);

                    DataGridTextColumn dgtc_tmp_p = new DataGridTextColumn();
                    dgtc_tmp_p.Header = "Канал " + (i + 1).ToString() + "(P)";
                    Binding b_p = new Binding("val_Array_P_str[" + i.ToString() + "]");
                    b_p.Mode = BindingMode.OneWay;
                    dgtc_tmp_p.Binding = b_p;
                    my_arc_control.arc_data_grid.Columns.Add(dgtc_tmp_p);

                    DataGridTextColumn dgtc_tmp3 = new DataGridTextColumn();
                    dgtc_tmp3.Header = "Канал " + (i + 1).ToString() + "(SP)";
                    Binding b3 = new Binding("val_Array_SP_str[" + i.ToString() + "]");
                    b3.Mode = BindingMode.OneWay;
                    dgtc_tmp3.Binding = b3;
                    my_table.data_grid1.Columns.Add(dgtc_tmp3);

                    DataGridTextColumn dgtc_tmp4 = new DataGridTextColumn();
                    dgtc_tmp4.Header = "Канал " + (i + 1).ToString() + "(P)";
                    Binding b4 = new Binding("val_Array_P_str[" + i.ToString() + "]");
                    b4.Mode = BindingMode.OneWay;
                    dgtc_tmp4.Binding = b4;
                    my_table.data_grid1.Columns.Add(dgtc_tmp4);
                }

                // Series are appended per channel in a fixed order. Example: 2 TERMODAT channels
                // give series 0 Ch1, 1 Ch1(SP), 2 Ch1(P), 3 Ch2, 4 Ch2(SP), 5 Ch2(P). Without
                // TERMODAT, series i is channel i.
                one_chan_list[i] = new List<one_chan_data_struct>();
                LineSeries ls1 = new LineSeries();
                ls1.DataFieldX = "DateTime_val";
                ls1.DataFieldY = "value";
                ls1.ItemsSource = one_chan_list[i];
                ls1.Color = chan_colors[i];
                ls1.MarkerFill = chan_colors[i];
                ls1.MarkerType = MarkerType.Circle;
                ls1.MarkerSize = chan_ls_marker_size[i];
                ls1.Title = "Канал " + (i + 1).ToString();
                my_chart.Plot1.Series.Add(ls1);
                my_chart.set_marker_type(ls1, chan_ls_marker_type[i]);
                // The third argument is 0 for value controls, 1 for SP and 2 for P. The current
                // marker type and size are passed so the control opens showing them.
                for_chart_ctrl[i] = new ForChartCtrl(this, i, 0, chan_ls_marker_type[i], chan_ls_marker_size[i]);
                for_chart_ctrl[i].text_b1.Text = "Канал " + (i + 1).ToString();
                for_chart_ctrl[i].check_b1.Margin = new Thickness(5);
                // IsChecked is set before the Checked handler is attached, so building the
                // controls does not call CheckBoxes_checked.
                for_chart_ctrl[i].check_b1.IsChecked = true;
                for_chart_ctrl[i].color_picker1.SelectedColor = chan_colors[i];
                my_chart.check_panel.Children.Add(for_chart_ctrl[i]);
                for_chart_ctrl[i].check_b1.Checked += new RoutedEventHandler(CheckBoxes_checked);
                for_chart_ctrl[i].check_b1.Unchecked += new RoutedEventHandler(CheckBoxes_unchecked);
                check_ser_list.Add(for_chart_ctrl[i].check_b1);
                if (dev_type == DEV_TYPE.TERMODAT_INT)
                {
                    SP_one_chan_list[i] = new List<one_chan_data_struct>();
                    LineSeries ls2 = new LineSeries();
                    ls2.DataFieldX = "DateTime_val";
                    ls2.DataFieldY = "value";
                    ls2.ItemsSource = SP_one_chan_list[i];
                    ls2.Title = "Канал " + (i + 1).ToString() + "(SP)";
                    ls2.Color = SP_colors[i];
                    ls2.MarkerFill = SP_colors[i];
                    ls2.MarkerSize = SP_ls_marker_size[i];
                    my_chart.Plot1.Series.Add(ls2);
                    my_chart.set_marker_type(ls2, SP_ls_marker_type[i]);
                    for_chart_ctrl_SP[i] = new ForChartCtrl(this, i, 1, SP_ls_marker_type[i], SP_ls_marker_size[i]);
                    for_chart_ctrl_SP[i].text_b1.Text = "Канал " + (i + 1).ToString() + "(SP)";
                    for_chart_ctrl_SP[i].check_b1.Margin = new Thickness(5);
                    for_chart_ctrl_SP[i].check_b1.IsChecked = true;
                    for_chart_ctrl_SP[i].color_picker1.SelectedColor = SP_colors[i];
                    my_chart.SP_check_panel.Children.Add(for_chart_ctrl_SP[i]);
                    for_chart_ctrl_SP[i].check_b1.Checked += new RoutedEventHandler(SP_CheckBoxes_checked);
                    for_chart_ctrl_SP[i].check_b1.Unchecked += new RoutedEventHandler(SP_CheckBoxes_unchecked);
                    check_SP_list.Add(for_chart_ctrl_SP[i].check_b1);

                    P_one_chan_list[i] = new List<one_chan_data_struct>();
                    LineSeries ls3 = new LineSeries();
                    ls3.DataFieldX = "DateTime_val";
                    ls3.DataFieldY = "value";
                    ls3.ItemsSource = P_one_chan_list[i];
                    ls3.Title = "Канал " + (i + 1).ToString() + "(P(%))";
                    ls3.MarkerSize = P_ls_marker_size[i];
                    ls3.Color = P_colors[i];
                    ls3.MarkerFill = P_colors[i];
                    my_chart.Plot1.Series.Add(ls3);
                    my_chart.set_marker_type(ls3, P_ls_marker_type[i]);
                    for_chart_ctrl_P[i] = new ForChartCtrl(this, i, 2, P_ls_marker_type[i], P_ls_marker_size[i]);
                    for_chart_ctrl_P[i].text_b1.Text = "Канал " + (i + 1).ToString() + "(P)";
                    for_chart_ctrl_P[i].check_b1.Margin = new Thickness(5);
                    for_chart_ctrl_P[i].check_b1.IsChecked = true;
                    for_chart_ctrl_P[i].color_picker1.SelectedColor = P_colors[i];
                    my_chart.P_check_panel.Children.Add(for_chart_ctrl_P[i]);
                    for_chart_ctrl_P[i].check_b1.Checked += new RoutedEventHandler(P_CheckBoxes_checked);
                    for_chart_ctrl_P[i].check_b1.Unchecked += new RoutedEventHandler(P_CheckBoxes_unchecked);
                    check_P_list.Add(for_chart_ctrl_P[i].check_b1);
                }

                // Each channel's block in the current-value panel shows the channel number and the
                // my_sp_vals entry; readings are filled later by refresh_cur_data.
                data_block[i] = new MyChanBlock(this, i);
                data_block[i].chan_tb.Text = (i + 1).ToString();
                data_block[i].data_mySP_tb.Text = MyCommonFunc.DevType2DataStr(dev_type, my_sp_vals[i]);
                // TERMODAT is the only type shown with SP/P fields. Every other type hides them.
                if (dev_type != DEV_TYPE.TERMODAT_INT)
                {
                    data_block[i].data_SP_tb.Visibility = Visibility.Collapsed;
                    data_block[i].data_P_tb.Visibility = Visibility.Collapsed;
                    my_cur_data_control.data_SP_tb.Visibility = Visibility.Collapsed;
                    my_cur_data_control.data_P_tb.Visibility = Visibility.Collapsed;
                }
                my_cur_data_control.stack1.Children.Add(data_block[i]);
            }
            // dev_dg_list has been cleared and rebound, and a plain List raises no change events,
            // so the grid is refreshed by hand.
            my_table.data_grid1.Items.Refresh();
        }
        /// <summary>
        /// Order matters here: the three UI controls must exist, and every per-channel array must
        /// be sized from channels, before CreateAllBounds runs. A null input array leaves that
        /// array at its default zero values. A non-null one must have at least channels entries.
        /// </summary>
        public DevProps(string _model, byte _adress, short _chans, byte _prot, byte _arc, bool _asking, byte _type, byte _com_num, int _com_speed_id, UInt32 _IP_address, UInt16 _IP_port, ImageSource image_source, DEV_TYPE _dev_type, byte _meas_units, UInt32[] _UI32_chan_colors, UInt32[] _UI32_SP_colors, UInt32[] _UI32_P_colors, int[] _chan_ls_marker_type, int[] _SP_ls_marker_type, int[] _P_ls_marker_type, float[] _my_sp_vals, int[] _chan_ls_marker_size, int[] _SP_ls_marker_size, int[] _P_ls_marker_size)
        {
            // These handlers connect the database-load worker to worker_DoWork, the UI-thread row
            // handler and the completion handler.
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
            worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.worker_ProgressChanged);
            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.worker_RunWorkerCompleted);

            dev_type = _dev_type;
            my_arc_control = new MyArcReaderControl(this);
            my_chart = new MyChartControl(this);
            my_table = new MyTableControl(this);

            // Starts in status 2, the same value StopAsking and DataR set when polling is off.
            cur_status = 2;
            adress = _adress;
            channels = _chans;
            protocol = _prot;
            archive = _arc;
            asking = _asking;
            type = _type;
            com_num = _com_num;
            com_speed_id = _com_speed_id;
            IP_address = _IP_address;
            IP_port = _IP_port;
            dev_type = _dev_type;
            image = image_source;

            chan_colors = new Color[channels];
            SP_colors = new Color[channels];
            P_colors = new Color[channels];
            chan_ls_marker_type = new int[channels];
            SP_ls_marker_type = new int[channels];
            P_ls_marker_type = new int[channels];
            chan_ls_marker_size = new int[channels];
            SP_ls_marker_size = new int[channels];
            P_ls_marker_size = new int[channels];
            my_sp_vals = new float[channels];

            for (int i = 0; i < channels; i++)
            {
                if (_chan_ls_marker_type != null) chan_ls_marker_type[i] = _chan_ls_marker_type[i];
                if (_SP_ls_marker_type != null) SP_ls_marker_type[i] = _SP_ls_marker_type[i];
                if (_P_ls_marker_type != null) P_ls_marker_type[i] = _P_ls_marker_type[i];
                if (_chan_ls_marker_size != null) chan_ls_marker_size[i] = _chan_ls_marker_size[i];
                if (_SP_ls_marker_size != null) SP_ls_marker_size[i] = _SP_ls_marker_size[i];
                if (_P_ls_marker_size != null) P_ls_marker_size[i] = _P_ls_marker_size[i];
                if (_UI32_chan_colors != null) chan_colors[i] = MyCommonFunc.UI32_to_Color(_UI32_chan_colors[i]);
                if (_UI32_SP_colors != null) SP_colors[i] = MyCommonFunc.UI32_to_Color(_UI32_SP_colors[i]);
                if (_UI32_P_colors != null) P_colors[i] = MyCommonFunc.UI32_to_Color(_UI32_P_colors[i]);
                if (_my_sp_vals != null) my_sp_vals[i] = _my_sp_vals[i];
            }
            // An empty model name is replaced by a generated one. Example: address 5, 2 channels,
            // TERMODAT_INT, archive 1 gives "dev52TERMODAT_INT1".
            if (_model.Length == 0)
            {
                _model = "dev" + _adress.ToString() + _chans.ToString() + _dev_type.ToString() + _arc.ToString();
            }
            modelname = _model;
            // old_db_name starts equal to db_name, so the first ModelName_changed call below moves
            // no file.
            db_name = db_name_generator();
            old_db_name = db_name;

            meas_units = _meas_units;
            // VAC_FLOAT channels take two words each, which DataR joins into a float; other types
            // take one word. The chart's ScaleBut is also switched on for this type.
            if (dev_type == DEV_TYPE.VAC_FLOAT)
            {
                chan_read_size = 2;
                my_chart.ScaleBut.IsChecked = true;
            }
            else
            {
                chan_read_size = 1;
            }
            // CreateAllBounds builds the UI, and recreate_db_filenames then opens or creates the
            // database before any reading can be stored.
            CreateAllBounds();
            recreate_db_filenames();
            my_chart.set_units(MeasUnits);
            my_chart.Plot1.InvalidatePlot(true);
            // Docks the chart and table views only when the shared panes exist.
            if (layoutAnchorablePane_gr != null)
            {
                chart_layout.Content = my_chart;
                layoutAnchorablePane_gr.Children.Add(chart_layout);
            }
            if (layoutAnchorablePane_tb != null)
            {
                table_layout.Content = my_table;
                layoutAnchorablePane_tb.Children.Add(table_layout);
            }
            // Sets the pane titles and menu headers from the model name.
            ModelName_changed();
            MenuItem_table.Click += MenuItem_table_Click;
            MenuItem_chart.Click += MenuItem_chart_Click;
            MainWindow.windows_menu_ptr.Items.Add(MenuItem_table);
            MainWindow.windows_menu_ptr.Items.Add(MenuItem_chart);
            // The timer is configured but not started; StartAsking sends the first poll, and DataR
            // starts the timer after it. Example: Asking_period 5 gives a 5 s gap after each
            // reply.
            asking_timer.Tick += new EventHandler(asking_timer_tick);
            asking_timer.Interval = new TimeSpan(0, 0, Properties.Settings.Default.Asking_period);
        }
        /// <summary>
        /// An auto-hidden pane is docked again before being shown and activated, so the menu always
        /// brings it fully into view.
        /// </summary>
        private void MenuItem_table_Click(object sender, RoutedEventArgs e)
        {
            if (table_layout.IsAutoHidden) table_layout.ToggleAutoHide();
            table_layout.Show();
            table_layout.IsActive = true;
        }

        private void MenuItem_chart_Click(object sender, RoutedEventArgs e)
        {
            if (chart_layout.IsAutoHidden) chart_layout.ToggleAutoHide();
            chart_layout.Show();
            chart_layout.IsActive = true;
        }

        /// <summary>
        /// Updates the chart title, the pane titles and the menu headers. With the database enabled
        /// and the file name changed, it renames the database file to match.
        /// </summary>
        public override void ModelName_changed()
        {
            my_chart.Plot1.Title = ModelName;
            chart_layout.Title = "График (" + ModelName + ")";
            table_layout.Title = "Таблица (" + modelname + ")";
            MenuItem_table.Header = table_layout.Title;
            MenuItem_chart.Header = chart_layout.Title;

            if (Properties.Settings.Default.db_en)
            {
                // old_db_name follows the file after the move, so a later rename moves it again.
                if ((Properties.Settings.Default.db_path_str + old_db_name) != (Properties.Settings.Default.db_path_str + db_name))
                {
                    // The open connection holds the database file, so it is closed before
                    // File.Move.
                    if (my_connection != null) my_connection.Close();
                    if (File.Exists(Properties.Settings.Default.db_path_str + old_db_name))
                    {
                        try
                        {
                            File.Move(Properties.Settings.Default.db_path_str + old_db_name, Properties.Settings.Default.db_path_str + db_name);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.ToString());
                        }
                    }
                    // If the move failed or the old file did not exist, recreate_db_filenames
                    // finds no file under the new name and extracts a fresh database; either way a
                    // new connection is opened.
                    recreate_db_filenames();
                    old_db_name = db_name;
                }
            }
        }

        /// <summary>
        /// Deletes this device's database file when the database is enabled; a file that does not
        /// exist is ignored.
        /// </summary>
        public void delete_db_file()
        {
            if (Properties.Settings.Default.db_en)
            {
                string file_name = Properties.Settings.Default.db_path_str + db_name;
                if (File.Exists(file_name))
                {
                    File.Delete(file_name);
                }
            }
        }

        /// <summary>
        /// Sends one poll request. It stamps dt_surv with the send time and sets status 3 while
        /// waiting. Type 0 goes over a COM port and any other type over IP.
        /// </summary>
        private void send2port_survey()
        {
            dt_surv = DateTime.Now;
            // The request length is words per channel times channels. Example: 4 VAC_FLOAT
            // channels give 8 words; 4 TERMODAT channels give 4.
            short len = Channels;
            len *= (short)chan_read_size;
            byte com_ptr = 0;
            // TERMODAT is read in three passes; read_stage selects the start address for the
            // values, SP and P blocks respectively.
            if(dev_type == DEV_TYPE.TERMODAT_INT)
            {
                if (read_stage == 0) com_ptr = 0;
                else if (read_stage == 1) com_ptr = 48;
                else com_ptr = 96;
            }
            cur_status = 3;
            // The reply tag DEV_ASK_START + Adress sends the answer to DataR.
            if (type == 0){ MainWindow.md_serial.Send2PortD_COM(Adress, 3, com_ptr, len, Protocol, com_num, Const.com_speed_mas[com_speed_id], (ushort)(REQ_ID.DEV_ASK_START + Adress)); }//Адрес 100 + Address
            else
            {
                MainWindow.md_serial.Send2_IP_D(Adress, 3, com_ptr, len, 0, IP_address, IP_port, (ushort)(REQ_ID.DEV_ASK_START + Adress));
            }
        }
        /// <summary>
        /// Sends a poll only if the previous one was answered and polling is still on. Otherwise
        /// the tick does nothing, so polls never pile up.
        /// </summary>
        private void asking_timer_tick(object sender, EventArgs e)
        {
            if (data_receaved && asking)
            {
                data_receaved = false;
                send2port_survey();
            }
        }
        /// <summary>
        /// Does nothing unless asking is set. It resets the polling state and sends the first
        /// request at once instead of waiting for the timer.
        /// </summary>
        public void StartAsking()
        {
            if (asking)
            {
                for (int i = 0; i < channels; i++)
                {
                    // Each series first gets a point with value −∞ at the current time, the same
                    // no-data value that failed polls store.
                    one_chan_list[i].Add(new one_chan_data_struct(DateTime.Now, float.NegativeInfinity));
                    if(dev_type == DEV_TYPE.TERMODAT_INT)
                    {
                        SP_one_chan_list[i].Add(new one_chan_data_struct(DateTime.Now, float.NegativeInfinity));
                        P_one_chan_list[i].Add(new one_chan_data_struct(DateTime.Now, float.NegativeInfinity));
                    }
                }
                // Clears any pending stop, restarts the TERMODAT cycle at the values pass and
                // zeroes the miss counter.
                stop_ascking_fl = false;
                data_receaved = false;
                read_stage = 0;
                not_resp_cnt = 0;
                send2port_survey();
            }
        }
        /// <summary>
        /// Stops the timer and raises the stop flag. A poll already sent still reaches DataR, which
        /// sees the flag, sets the status and does not restart the timer.
        /// </summary>
        public void StopAsking()
        {
            cur_status = 2;
            asking_timer.Stop();
            stop_ascking_fl = true;
        }
        /// <summary>
        /// Send time of the latest poll request. send2port_survey overwrites it for every request,
        /// TERMODAT passes included.
        /// </summary>
        DateTime dt_surv = new DateTime();

        /// <summary>
        /// Builds one table row from chan_data, chan_data_sp and chan_data_p, refreshes the table
        /// and chart, and stores the row. A false return means the database insert failed.
        /// </summary>
        private bool add_data_point()
        {
            // The row's period is in milliseconds. Example: Asking_period 5 gives 5000.
            dev_data_struct tmp = new dev_data_struct(dt_surv, channels, chan_data, chan_data_sp, chan_data_p, dev_type, Properties.Settings.Default.Asking_period * 1000);
            dev_dg_list.Add(tmp);
            my_table.data_grid1.Items.Refresh();

            // The chart helpers are called before redrawing so the axis range can take in the new
            // row.
            my_chart.check_first_dot();
            my_chart.check_scale_and_shift(tmp);
            my_chart.Plot1.InvalidatePlot(true);
            // add_to_DB returns true when the database is disabled, so only a real insert failure
            // stops polling.
            return add_to_DB(dt_surv, chan_data, chan_data_sp, chan_data_p, tmp.period);
        }
        /// <summary>
        /// Counts polls in a row that got no usable reply; a good reply resets it to 0.
        /// </summary>
        private short not_resp_cnt = 0;
        /// <summary>
        /// Handles a poll reply. A good reply stores values, and for TERMODAT it may send the next
        /// pass at once. A failed reply stores −∞ and counts a miss. In every case except a
        /// mid-cycle TERMODAT pass, it ends by restarting or stopping asking_timer.
        /// </summary>
        public void DataR(UInt16 result, Byte _len)
        {
            // A reply counts as good only if its result is 0 and its length is exactly
            // chan_read_size·channels. Example: 3 VAC_FLOAT channels need 6 words; any other
            // length goes to the failure branch.
            if (result == 0 && (_len == chan_read_size * channels))
            {
                Byte com, resp;
                UInt16 adr;
                Int16[] data = new short[_len];
                // The words are fetched from the same link the request went out on: COM port for
                // type 0, otherwise the device's IP address and port.
                if (type == 0) MainWindow.md_serial.GetDataD_COM(out com, out resp, out adr, _len, data, com_num);
                else MainWindow.md_serial.GetDataD_IP(out com, out resp, out adr, _len, data, IP_address, IP_port);
                not_resp_cnt = 0;
                // Each full TERMODAT reading takes three replies: values, then SP, then P. Only
                // the third one produces a table row.
                if (dev_type == DEV_TYPE.TERMODAT_INT)
                {
                    if (read_stage == 0)
                    {
                        for (int i = 0; i < channels; i++)
                        {
                            chan_data[i] = MyCommonFunc.termdata2vals(data[i]);
                            // Each pass stamps its chart points with the send time of its own
                            // request, so value, SP and P points of one cycle can differ slightly
                            // in time; the table row carries the P pass time.
                            one_chan_list[i].Add(new one_chan_data_struct(dt_surv, (chan_data[i])));
                        }
                        // The next pass is sent at once, and the return skips the timer code
                        // below, so the timer stays stopped until the cycle is complete.
                        read_stage = 1;
                        send2port_survey();
                        return;
                    }
                    else if (read_stage == 1)
                    {
                        for (int i = 0; i < channels; i++)
                        {
                            chan_data_sp[i] = MyCommonFunc.termdata2vals(data[i]);
                            SP_one_chan_list[i].Add(new one_chan_data_struct(dt_surv, (chan_data_sp[i])));
                        }
                        read_stage = 2;
                        send2port_survey();
                        return;
                    }
                    else
                    {
                        for (int i = 0; i < channels; i++)
                        {
                            chan_data_p[i] = MyCommonFunc.termdata2vals(data[i]);
                            P_one_chan_list[i].Add(new one_chan_data_struct(dt_surv, (chan_data_p[i])));
                        }
                        // After the P pass the cycle restarts at 0 and the combined row is
                        // recorded. A failed insert raises the stop flag.
                        read_stage = 0;
                        if (!add_data_point()) stop_ascking_fl = true;
                    }
                }
                else
                {
                    // Other types build each channel's float from a pair of words, data[2i] and
                    // data[2i+1]. SP and P are zero for these types.
                    for (int i = 0; i < channels; i++)
                    {
                        chan_data[i] = MyCommonFunc.d2i16_to_f32(data[2 * i], data[2 * i + 1]);
                        chan_data_sp[i] = 0;
                        chan_data_p[i] = 0;
                        one_chan_list[i].Add(new one_chan_data_struct(dt_surv, chan_data[i]));
                    }
                    if (!add_data_point()) stop_ascking_fl = true;
                }
                // Status 1 marks a good reading.
                cur_status = 1;
            }
            else
            {
                // Failure branch: the reply result is logged to the main window's list before the
                // values are replaced.
                MainWindow.lbt.Items.Add("DataR result=" + result.ToString());
                bool add_to_datagrid = false;
                // A TERMODAT failure in pass 1 or 2 keeps the values already read in this cycle
                // and fills only the rest with −∞, then still records a row. Example: pass 1
                // fails, so values stay while SP and P become −∞. A failure in pass 0, or for
                // other types, sets everything to −∞.
                for (int i = 0; i < channels; i++)
                {
                    if(dev_type == DEV_TYPE.TERMODAT_INT)
                    {
                        if(read_stage == 0)
                        {
                            chan_data[i] = Single.NegativeInfinity;
                            chan_data_sp[i] = Single.NegativeInfinity;
                            chan_data_p[i] = Single.NegativeInfinity;
                        }
                        else if (read_stage == 1)
                        {
                            add_to_datagrid = true;
                            chan_data_sp[i] = Single.NegativeInfinity;
                            chan_data_p[i] = Single.NegativeInfinity;
                        }
                        else
                        {
                            add_to_datagrid = true;
                            chan_data_p[i] = Single.NegativeInfinity;
                        }
                    }
                    else
                    {
                        chan_data[i] = Single.NegativeInfinity;
                        chan_data_sp[i] = Single.NegativeInfinity;
                        chan_data_p[i] = Single.NegativeInfinity;
                    }
                }
                // Any failure restarts the TERMODAT cycle at the values pass.
                read_stage = 0;
                if(add_to_datagrid)
                {
                    // A partial TERMODAT cycle counts as a reply: the row is recorded and the miss
                    // counter is not increased.
                    if (!add_data_point()) stop_ascking_fl = true;
                    cur_status = 1;
                }
                else
                {
                    read_stage = 0;
                    // Status 0 marks a poll with no usable data. No row is added to the table,
                    // only a refresh is done.
                    cur_status = 0;
                    not_resp_cnt++;
                    // Polling stops after Fail_max_read missed polls in a row. Any good reply
                    // resets not_resp_cnt.
                    if (not_resp_cnt >= Properties.Settings.Default.Fail_max_read) stop_ascking_fl = true;
                    my_table.data_grid1.Items.Refresh();
                }
            }
            // The value panel is updated before data_receaved is set, so the next tick sees the
            // finished state.
            refresh_cur_data();
            data_receaved = true;
            // On a stop request the timer is halted and the flag cleared. Status becomes 2, or 4
            // when the miss limit was reached. Example: Fail_max_read 3 and three misses in a row
            // give status 4. Without a stop, the timer is started for the next poll.
            if (stop_ascking_fl)
            {
                cur_status = 2;
                if (not_resp_cnt >= Properties.Settings.Default.Fail_max_read) cur_status = 4;
                asking_timer.Stop();
                stop_ascking_fl = false;
            }
            else
                asking_timer.Start();
        }

        /// <summary>
        /// Writes the current readings into each channel block through DevType2DataStr. SP and P
        /// text is updated only for TERMODAT, whose blocks show those fields.
        /// </summary>
        private void refresh_cur_data()
        {
            for (int i = 0; i < channels; i++)
            {
                data_block[i].chan_tb.Text = (i + 1).ToString();
                data_block[i].data_tb.Text = MyCommonFunc.DevType2DataStr(dev_type,chan_data[i]);
                data_block[i].data_mySP_tb.Text = MyCommonFunc.DevType2DataStr(dev_type, my_sp_vals[i]);
                if (dev_type == DEV_TYPE.TERMODAT_INT)
                {
                    data_block[i].data_SP_tb.Text = MyCommonFunc.DevType2DataStr(dev_type, chan_data_sp[i]);
                    data_block[i].data_P_tb.Text = MyCommonFunc.DevType2DataStr(dev_type, chan_data_p[i]);
                }
            }
        }

        /// <summary>
        /// Clamps the value into 0..100 before showing it. Example: −5 shows as 0% and 130 as 100%.
        /// It also updates Arc_reding_progress for bound views.
        /// </summary>
        private void set_progr_bar(int perc)
        {
            if (perc < 0) perc = 0;
            else if (perc > 100) perc = 100;
            my_arc_control.PercTextBlock.Text = perc.ToString() + "%";
            my_arc_control.progressBar1.Value = perc;
            Arc_reding_progress = perc;
        }
        /// <summary>
        /// Records still waiting in window_temp_list are turned into rows first, so a manual stop
        /// keeps everything already read.
        /// </summary>
        public void StopReadingArc_by_but()
        {
            if (archive == 1) temp_data2arc_grid_FILEARC();
            else if (archive == 2) temp_data2arc_grid_WINDOWARC();
            StopReadingArc("Чтение остановлено. Записей " + arc_dg_list.Count.ToString());
        }

        /// <summary>
        /// Reads the range from the archive window's two date pickers.
        /// </summary>
        public void StartArcReading()
        {
            // A cleared picker has no date, so nothing is started.
            if (source_arcreadwindow.dateTimePicker1.Value == null || source_arcreadwindow.dateTimePicker2.Value == null) return;
            StartArcReading(source_arcreadwindow.dateTimePicker1.Value.Value, source_arcreadwindow.dateTimePicker2.Value.Value);
        }
        /// <summary>
        /// Starts a device archive read. The grid is disabled until StopReadingArc, the stage and
        /// retry counter are reset, the button switches to its stop icon, and the stage-0 request
        /// for the current archive kind is sent.
        /// </summary>
        public void StartArcReading(DateTime start_time, DateTime end_time)
        {
            my_arc_control.arc_data_grid.IsEnabled = false;
            arc_is_reading = true;
            ArcStartTime = start_time;
            ArcEndTime = end_time;
            arc_read_stage = 0;
            arc_reading_fail = 0;
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri("/mn2;component/Resources/arc_stop.png", System.UriKind.Relative);
            bitmap.EndInit();
            my_arc_control.arc_image_survey.Source = bitmap;
            my_arc_control.arc_stop_but.ToolTip = "Остановить считывание";
            my_arc_control.status_tb.Text = "Чтение архива.";
            SendArcReadingStage();
        }
        /// <summary>
        /// Ends a running archive read and writes the records it read to the database. A call
        /// while no archive read runs (idle, already stopped, or reading the database) does nothing,
        /// so a read is stopped and stored once.
        /// </summary>
        private void StopReadingArc(string str)
        {
            // During a database load arc_is_reading is also true, but worker.IsBusy then makes
            // this return without doing anything.
            if (!arc_is_reading || worker.IsBusy) return;
            my_arc_control.arc_data_grid.Items.Refresh();
            my_arc_control.status_tb.Text = str;
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri("/mn2;component/Resources/arc_start.png", System.UriKind.Relative);
            bitmap.EndInit();
            my_arc_control.arc_image_survey.Source = bitmap;
            my_arc_control.arc_stop_but.ToolTip = "Считать архив";
            arc_is_reading = false;
            my_arc_control.arc_data_grid.IsEnabled = true;
            // The archive window is told this device has finished, so it can track devices still
            // reading.
            source_arcreadwindow.one_is_stop(this);
            // The buffer is emptied, then every row in arc_dg_list is inserted into the database;
            // add_arc_to_base stops at the first failed insert.
            window_temp_list.Clear();
            add_arc_to_base();
        }

        /// <summary>
        /// Requests cancellation. If the worker is not running, the read is ended here at once.
        /// </summary>
        public void StopBaseReadingByBut()
        {
            worker.CancelAsync();
            // A running load ends the read itself in worker_RunWorkerCompleted, after its last rows.
            if (!worker.IsBusy) StopBaseReading();
        }
        DateTime base_start_time, base_end_time;
        /// <summary>
        /// Loads stored rows within the range from the local database on the worker thread,
        /// replacing what the archive grid shows. The worker reads through its own connection and
        /// hands each row to the UI thread with its progress report, so polling keeps my_connection
        /// and arc_dg_list is changed on the UI thread only.
        /// </summary>
        public void StartBaseReading(DateTime start_time, DateTime end_time)
        {
            // The grid list is cleared on the UI thread before the worker starts; from then on
            // rows are added only in worker_ProgressChanged.
            arc_dg_list.Clear();
            arc_is_reading = true;

            base_start_time = start_time;
            base_end_time = end_time;
            set_progr_bar(0);
            // With the database disabled the read ends at once with zero rows.
            if (!Properties.Settings.Default.db_en)
            {
                StopBaseReading();
            }
            else worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. It loads the whole Data table, then keeps only rows whose dt
        /// lies within the range, and passes each kept row to the UI thread as a progress report.
        /// Cancellation is checked before each row.
        /// </summary>
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {

                System.Data.DataTable dt1 = new System.Data.DataTable();

                string sql = "SELECT * FROM Data";

                // The adapter builds its own connection from my_connection's connection string, so
                // this read does not use the polling connection object.
                OleDbDataAdapter ad = new OleDbDataAdapter(sql, my_connection.ConnectionString);
                System.Data.DataSet ds = new System.Data.DataSet();
                ad.Fill(ds);

                int i_max = ds.Tables[0].Rows.Count;

                for (int i = 0; i < i_max; i++)
                {
                    if (worker.CancellationPending)
                    {
                        // Setting e.Cancel still ends in RunWorkerCompleted, which calls
                        // StopBaseReading.
                        e.Cancel = true;
                        return;
                    }
                    DateTime dt = new DateTime();
                    // Column 0 is dt, the timestamp column created first in recreate_db_filenames.
                    dt = Convert.ToDateTime(ds.Tables[0].Rows[i].ItemArray[0]);
                    if (dt >= base_start_time && dt <= base_end_time)
                    {
                        float[] val = new float[channels];
                        float[] val_sp = new float[channels];
                        float[] val_p = new float[channels];
                        object[] row = ds.Tables[0].Rows[i].ItemArray;
                        for(int j = 0; j < channels; j++)
                        {
                            // Columns follow the sql_string_create layout. Example: TERMODAT with
                            // 2 channels has channel 1's value at column 4, SP at 5 and P at 6.
                            val[j] = base2val(row[j * ser_step + 1]);
                            if(dev_type == DEV_TYPE.TERMODAT_INT)
                            {
                                val_sp[j] = base2val(row[j * 3 + 2]);
                                val_p[j] = base2val(row[j * 3 + 3]);
                            }
                            else
                            {
                                val_sp[j] = 0;
                                val_p[j] = 0;
                            }
                        }
                        // Progress is the row position over the whole table. Example: 201 rows and
                        // row 100 give 100 / (200/100) = 50%.
                        int perc = (int)(i / ((i_max - 1) / 100f));
                        // Period is the column after all channel columns. Example: 2 TERMODAT
                        // channels put it at 2·3+1 = 7.
                        worker.ReportProgress(perc, new dev_data_struct(dt, channels, val, val_sp, val_p, dev_type, Convert.ToInt32(row[channels * ser_step + 1])));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// A NULL cell is the no-data value written by DevType2DataStr4base, so it reads back as −∞.
        /// </summary>
        private static float base2val(object cell)
        {
            return cell is DBNull ? float.NegativeInfinity : Convert.ToSingle(cell);
        }
        /// <summary>
        /// Runs on the thread that started the worker, so arc_dg_list is changed on the UI thread.
        /// The grid is refreshed only once, in StopBaseReading.
        /// </summary>
        private void worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            arc_dg_list.Add((dev_data_struct)e.UserState);
            set_progr_bar(e.ProgressPercentage);
        }

        /// <summary>
        /// Fires after normal completion, cancellation or a caught error alike, so the read is
        /// always ended.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            StopBaseReading();
        }
        /// <summary>
        /// Ends a database load: the bar is set to 100, the grid refreshed, the row count shown,
        /// the reading flag cleared and the archive window notified.
        /// </summary>
        public void StopBaseReading()
        {
            set_progr_bar(100);
            my_arc_control.arc_data_grid.Items.Refresh();
            my_arc_control.status_tb.Text = "Чтение завершено. Записей " + arc_dg_list.Count.ToString();
            arc_is_reading = false;
            source_arcreadwindow.one_is_stop(this);
        }
        /// <summary>
        /// Turns the buffered words of a file archive into rows. A record is arc_record_size words:
        /// first arc_channels values, then SP, then P. Example: 2 channels and size 6 put values at
        /// words 0–1, SP at 2–3, P at 4–5. Timestamps start at data_start_time and step by
        /// arc_period ms.
        /// </summary>
        public void temp_data2arc_grid_FILEARC()
        {
            if (window_temp_list.Count > 0)
            {
                // Only whole records are converted, and a trailing part record is dropped.
                // Example: 13 words with size 4 leave 12 words, removing 1.
                if (window_temp_list.Count % arc_record_size != 0)
                {
                    int whole_cnt = window_temp_list.Count;
                    whole_cnt /= arc_record_size;
                    whole_cnt *= arc_record_size;
                    int r_cnt = window_temp_list.Count - whole_cnt;
                    window_temp_list.RemoveRange(whole_cnt, r_cnt);
                }
                for (int i = 0; i < window_temp_list.Count; i += arc_record_size)
                {
                    float[] val = new float[channels];
                    float[] val_sp = new float[channels];
                    float[] val_p = new float[channels];
                    for(int j = 0; j < channels; j++)
                    {
                        if (dev_type == DEV_TYPE.TERMODAT_INT)
                        {
                            // SP and P are read only when arc_field_num says the record holds
                            // them; otherwise they are set to −∞.
                            val[j] = MyCommonFunc.termdata2vals(window_temp_list.ElementAt(i + j));
                            if (arc_field_num > 1) val_sp[j] = MyCommonFunc.termdata2vals(window_temp_list.ElementAt(i + arc_channels + j));
                            else val_sp[j] = float.NegativeInfinity;
                            if (arc_field_num > 2) val_p[j] = MyCommonFunc.termdata2vals(window_temp_list.ElementAt(i + arc_channels * 2 + j));
                            else val_p[j] = float.NegativeInfinity;
                        }
                        else
                        {
                            // Non-TERMODAT records hold one word per channel, converted by
                            // f16_to_f32. When the archive's unit differs from the device's, the
                            // value is also passed through recalc_VAC_val_meas_collision.
                            val[j] = MyCommonFunc.f16_to_f32(window_temp_list.ElementAt(i + j));
                            if(arc_meas_unit != meas_units) val[j] = recalc_VAC_val_meas_collision(val[j], arc_meas_unit, meas_units);
                            val_sp[j] = 0;
                            val_p[j] = 0;
                        }
                    }
                    // Records outside the range are skipped, but the time still advances so later
                    // records keep their correct timestamps.
                    if (data_start_time >= ArcStartTime)
                    {
                        if (data_start_time <= ArcEndTime)
                        {
                            arc_dg_list.Add(new dev_data_struct(data_start_time, channels, val, val_sp, val_p, dev_type, arc_period));
                        }
                    }
                    data_start_time = data_start_time.AddMilliseconds(arc_period);
                }
                window_temp_list.Clear();
            }
        }
        /// <summary>
        /// Only two unit pairs are converted: archive unit 3 to device unit 8 divides by 133.33333,
        /// and device unit 3 from any other archive unit multiplies by it. Example: 266.66666 from
        /// 3 to 8 gives 2. Every other pair returns the value unchanged.
        /// </summary>
        float recalc_VAC_val_meas_collision(float val, byte _a_mu, byte _mu)
        {
            float tmp = 0;
            if (_a_mu == 3 && _mu == 8)
            {
                tmp = val / 133.33333f;
            }
            else
                if (_a_mu != 3 && _mu == 3)
            {
                tmp = val * 133.33333f;
            }
            else
                tmp = val;
            return tmp;
        }
        /// <summary>
        /// Windowed-archive version of the record converter. It uses the same record layout but
        /// always decodes with termdata2vals. Time steps by arc_period seconds, and the whole read
        /// ends at the first record past ArcEndTime.
        /// </summary>
        public void temp_data2arc_grid_WINDOWARC()
        {
            if (window_temp_list.Count > 0)
            {
                if (window_temp_list.Count % arc_record_size != 0)
                {
                    int whole_cnt = window_temp_list.Count;
                    whole_cnt /= arc_record_size;
                    whole_cnt *= arc_record_size;
                    int r_cnt = window_temp_list.Count - whole_cnt;
                    window_temp_list.RemoveRange(whole_cnt, r_cnt);
                }
                for (int i = 0; i < window_temp_list.Count; i += arc_record_size)
                {
                    float[] val = new float[channels];
                    float[] val_sp = new float[channels];
                    float[] val_p = new float[channels];
                    for (int j = 0; j < channels; j++)
                    {
                        val[j] = MyCommonFunc.termdata2vals(window_temp_list.ElementAt(i + j));
                        if (arc_field_num > 1) val_sp[j] = MyCommonFunc.termdata2vals(window_temp_list.ElementAt(i + arc_channels + j));
                        else val_sp[j] = float.NegativeInfinity;
                        if (arc_field_num > 2) val_p[j] = MyCommonFunc.termdata2vals(window_temp_list.ElementAt(i + arc_channels * 2 + j));
                        else val_p[j] = float.NegativeInfinity;
                    }
                    // Records before the range are skipped. The first record past the end stops
                    // the whole read from inside this method, and the rest of the buffer is
                    // discarded.
                    if (arc_file_start_dt >= ArcStartTime)
                    {
                        if (arc_file_start_dt <= ArcEndTime)
                        {
                            // arc_period is in seconds for this archive kind, so it is multiplied
                            // by 1000 to store milliseconds, as the polled rows do.
                            arc_dg_list.Add(new dev_data_struct(arc_file_start_dt, channels, val, val_sp, val_p, dev_type, arc_period * 1000));
                        }
                        else
                        {
                            set_progr_bar(100);
                            window_temp_list.Clear();
                            StopReadingArc("Чтение завершено. Записей " + arc_dg_list.Count.ToString());
                            return;
                        }
                    }
                    arc_file_start_dt = arc_file_start_dt.AddSeconds(arc_period);
                }
                window_temp_list.Clear();
            }
        }
        /// <summary>
        /// arc_period is in milliseconds for file archives and stage-6 table reads, and in seconds
        /// for windowed archives.
        /// </summary>
        private int arc_period = 0;
        /// <summary>
        /// Channels per record, used to find the SP and P words. A file archive uses the device's
        /// channels; a windowed archive takes it from the file header.
        /// </summary>
        Int16 arc_channels = 0;
        Int16 arc_file_type = 0;
        /// <summary>
        /// Words per archive record. Tag 257 sets it, or 2 when the tag gives 0; a windowed header
        /// sets it from a low byte.
        /// </summary>
        byte arc_record_size = 0;
        byte arc_type = 0;

        /// <summary>
        /// Fields per channel in a record: above 1 means SP is present, above 2 means P is present
        /// as well.
        /// </summary>
        byte arc_field_num = 0;
        byte arc_meas_unit = 0;
        byte arc_tsp_datatype = 0;
        byte arc_scale_mult = 0;
        /// <summary>
        /// Start time of the current archive file. The windowed converter advances it per record.
        /// </summary>
        DateTime arc_file_start_dt = new DateTime();

        /// <summary>
        /// Time reached by the data read so far. It drives the progress bar and the end-of-range
        /// check while blocks are read.
        /// </summary>
        DateTime file_time_tmp = new DateTime();
        /// <summary>
        /// Timestamp of the first record in window_temp_list; the file-archive converter advances
        /// it per record.
        /// </summary>
        DateTime data_start_time = new DateTime();
        /// <summary>
        /// Set by DataR on a failed insert or too many misses, and by StopAsking. DataR clears it
        /// again after stopping the timer.
        /// </summary>
        private bool stop_ascking_fl = false;
        /// <summary>
        /// Raw archive words collected across replies, held until they are turned into whole
        /// records.
        /// </summary>
        List<Int16> window_temp_list = new List<Int16>();
        /// <summary>
        /// Runs database loads with progress reports and cancellation enabled; its handlers are
        /// attached in the constructor.
        /// </summary>
        readonly System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        /// <summary>
        /// Handles every archive reply for the three archive kinds: 1 is a file archive, 0 a slot
        /// table and 2 a windowed archive. It reads the reply, updates state for the current
        /// arc_read_stage and sends the next request, or ends the read. A nonzero result goes to
        /// the branch at the end.
        /// </summary>
        public void ArcReaderHandler(UInt16 result, Byte _len)
        {
            if (result == 0)
            {
                Byte com, resp;
                UInt16 adr;
                Int16[] data = new short[_len];
                // The reply is fetched before the arc_is_reading check, so a reply arriving after
                // a stop is still taken in and then dropped.
                if (type == 0) MainWindow.md_serial.GetDataD_COM(out com, out resp, out adr, _len, data, com_num);
                else MainWindow.md_serial.GetDataD_IP(out com, out resp, out adr, _len, data, IP_address, IP_port);
                if (!arc_is_reading) return;
                // File archive flow: 0 writes the start time, 1 steps, 2 reads a file header, 5
                // steps, 6 walks the tag list, then 7 reads data blocks, or 8 and 9 shift first.
                // Stage 4 moves to the next file and returns to 2.
                if (archive == 1)
                {
                    // The stage-0 reply confirms the start time was written. The lists and buffer
                    // are cleared here rather than at start, so a read that fails before this
                    // point keeps the old grid.
                    if (arc_read_stage == 0)
                    {
                        my_arc_control.listBox1.Items.Add("--------------------");
                        set_progr_bar(0);
                        arc_dg_list.Clear();
                        my_arc_control.arc_data_grid.Items.Refresh();
                        window_temp_list.Clear();

                        arc_read_stage = 1;
                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 1)
                    {
                        arc_read_stage = 2;
                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 2)
                    {
                        // A file header must be exactly 8 words: words 0–1 give the file length in
                        // words, and words 2–7 the start date and time with a two-digit year. Any
                        // other length is retried through fail_read.
                        if (_len == 8)
                        {
                            arc_file_start_dt = new DateTime(data[2] + 2000, data[3], data[4], data[5], data[6], data[7]);
                            f_len = MyCommonFunc.d2i16_to_i32(data[0], data[1]);
                            my_arc_control.listBox1.Items.Add("Файл (" + arc_file_start_dt.ToString() + ") Длина = " + f_len + " Пар байт");
                            // For file archives the record layout assumes the device's own channel
                            // count.
                            arc_channels = channels;
                            // A file starting after the range end means no later data is needed.
                            // The buffer is flushed and the read finishes.
                            if (arc_file_start_dt > ArcEndTime)
                            {
                                set_progr_bar(100);
                                temp_data2arc_grid_FILEARC();
                                my_arc_control.listBox1.Items.Add("Чтение завершено успешно. Записей " + arc_dg_list.Count.ToString());
                                StopReadingArc("Чтение завершено успешно. Записей " + arc_dg_list.Count.ToString());
                            }
                            else
                            {
                                data_start_time = arc_file_start_dt;

                                // Progress is the file start's place within the range. Example: a
                                // 1000 s range and a file starting 250 s in give 25%.
                                if (arc_file_start_dt > ArcStartTime)
                                {
                                    int perc = 0;
                                    perc = (int)(((arc_file_start_dt - ArcStartTime).TotalSeconds) / ((ArcEndTime - ArcStartTime).TotalSeconds) * 100);
                                    set_progr_bar(perc);
                                }
                                arc_read_stage = 5;
                                SendArcReadingStage();
                            }
                        }
                        else fail_read();
                    }
                    else if (arc_read_stage == 3)//stage 3 - что-то не удалось прочитать по адресу. повторить STAGE2
                    {
                        arc_read_stage = 2;
                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 4)
                    {
                        // After the step to the next file, its header is read again at stage 2.
                        arc_read_stage = 2;
                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 5)
                    {
                        arc_read_stage = 6;
                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 6)
                    {
                        // f_len counts the file's words still unread and is reduced by every block
                        // received.
                        f_len -= _len;
                        // A tag block shorter than 5 words is treated as a failed read and
                        // retried.
                        if (_len > 4)
                        {
                            // Tags are walked in place: word i is the tag, word i+1 its length,
                            // and i moves by 2 + length/2. Example: a length of 10 puts the next
                            // tag at i+7.
                            for (int i = 0; i < _len;)
                            {
                                short tag = data[i];
                                short tag_len = data[i + 1];
                                if (tag == 257)//интервал и размер записи
                                {
                                    // Tag 257 gives the record period from two words, the record
                                    // size from the high byte of word i+4 (0 is read as 2) and the
                                    // archive type from its low byte.
                                    arc_period = MyCommonFunc.d2i16_to_i32(data[i + 2], data[i + 3]);
                                    arc_record_size = (byte)((data[i + 4] & 0xFF00) >> 8);
                                    if (arc_record_size == 0) arc_record_size = 2;
                                    arc_type = (byte)(data[i + 4] & 0x00FF);
                                    my_arc_control.listBox1.Items.Add("Период записи: " + arc_period.ToString() + "  Размер записи: " + arc_record_size.ToString());
                                    // A negative length on a non-data tag ends this file: buffered
                                    // words are flushed and the reader steps to the next file.
                                    if (tag_len < 0)
                                    {
                                        temp_data2arc_grid_FILEARC();
                                        arc_read_stage = 4;
                                        SendArcReadingStage();
                                        return;
                                    }
                                }
                                else if (tag == 258)
                                {
                                    // Tag 258 packs four bytes: field count, unit, data type and
                                    // scale.
                                    arc_field_num = (byte)((data[i + 2] & 0xFF00) >> 8);
                                    arc_meas_unit = (byte)(data[i + 2] & 0x00FF);
                                    arc_tsp_datatype = (byte)((data[i + 3] & 0xFF00) >> 8);
                                    arc_scale_mult = (byte)(data[i + 3] & 0x00FF);
                                    if (tag_len < 0)
                                    {
                                        temp_data2arc_grid_FILEARC();
                                        arc_read_stage = 4;
                                        SendArcReadingStage();
                                        return;
                                    }
                                }
                                else if (tag == 259)//данные
                                {
                                    // A negative length on the data tag means the data runs on
                                    // through the rest of the file. The code then works out how
                                    // many records remain, using f_len, and where the requested
                                    // start falls.
                                    if (tag_len < 0)
                                    {
                                        DateTime file_start_time = new DateTime();
                                        file_start_time = arc_file_start_dt;
                                        DateTime block_end_time = new DateTime();
                                        // block_end_time is the time just past the records in this
                                        // reply. Example: 127 words, data from word 12, size 4 and
                                        // period 1000 ms give 115/4·1000 = 28750 ms after the file
                                        // start.
                                        double msecs = _len - (i + 2);
                                        msecs /= arc_record_size;
                                        msecs *= arc_period;
                                        block_end_time = file_start_time.AddMilliseconds(msecs);
                                        DateTime last_rec_time = new DateTime();
                                        last_rec_time = arc_file_start_dt;
                                        // f_len plus _len is the words left before this block.
                                        // Example: 873+127−12 = 988 words, size 4 and period 1000
                                        // give 247 records, so the last record is 246 s after the
                                        // file start.
                                        double ms = f_len + _len - (i + 2);
                                        ms /= arc_record_size;
                                        ms *= arc_period;
                                        last_rec_time = last_rec_time.AddMilliseconds(ms);
                                        last_rec_time = last_rec_time.AddMilliseconds(-arc_period);
                                        my_arc_control.listBox1.Items.Add("Записей = " + ((f_len + _len - (i + 2)) / arc_record_size).ToString());

                                        my_arc_control.listBox1.Items.Add("Расчетное время последней записи - " + last_rec_time.ToString());
                                        // If the whole file ends before the range starts, nothing
                                        // is buffered and the reader skips to the next file.
                                        if (last_rec_time < ArcStartTime)
                                        {
                                            arc_read_stage = 4;
                                            SendArcReadingStage();
                                            return;
                                        }
                                        // The requested start falls inside this block, so words
                                        // are copied from this reply and reading continues with
                                        // stage 7.
                                        if (ArcStartTime < block_end_time)
                                        {
                                            // The file starts after the requested start, so every
                                            // record in this block is kept from the first data
                                            // word.
                                            if (ArcStartTime < file_start_time)
                                            {
                                                double msec_zero = 0;
                                                int n2 = i + 2 + (int)msec_zero;

                                                for (; n2 < _len; n2++) window_temp_list.Add(data[n2]);
                                                data_start_time = file_start_time;
                                            }
                                            else
                                            {
                                                // Words to skip = (start − file start) ms / period ·
                                                // record size. Example: 10 s later, period 1000 ms
                                                // and size 4 skip 40 words.
                                                double msec_zero = (ArcStartTime - file_start_time).TotalMilliseconds;
                                                msec_zero /= arc_period;
                                                msec_zero *= arc_record_size;
                                                int n2 = i + 2 + (int)msec_zero;

                                                for (; n2 < _len; n2++) window_temp_list.Add(data[n2]);
                                                data_start_time = ArcStartTime;
                                            }
                                            file_time_tmp = data_start_time;
                                            arc_read_stage = 7;
                                            SendArcReadingStage();
                                        }
                                        else
                                        {
                                            // The start lies beyond this block, so the file
                                            // pointer must be shifted by the words up to the
                                            // start, minus the words already received. Example: 60
                                            // s, period 1000 and size 4 give 240 words; with 115
                                            // already received, the shift is 125.
                                            double msec_arc_start_point = (ArcStartTime - arc_file_start_dt).TotalMilliseconds;
                                            msec_arc_start_point /= arc_period;
                                            msec_arc_start_point *= arc_record_size;
                                            msec_arc_start_point -= _len - (i + 2);
                                            data_start_time = ArcStartTime;
                                            file_time_tmp = data_start_time;
                                            total_arc_w_shift = msec_arc_start_point;
                                            my_arc_control.listBox1.Items.Add("Смещение на " + total_arc_w_shift.ToString() + " пар байт (" + (_len - (i + 2)).ToString() + " уже в считаном блоке)");
                                            // The skipped words are taken off f_len so the
                                            // remaining count still matches the file.
                                            f_len -= (int)total_arc_w_shift;
                                            // arc_w_shift_STEP is an Int16, so a shift above 32767
                                            // words is sent in steps through stage 9; a smaller
                                            // one is sent at once through stage 8.
                                            if (msec_arc_start_point > 32767)
                                            {
                                                arc_w_shift_STEP = 32767;
                                                arc_read_stage = 9;
                                            }
                                            else
                                            {
                                                arc_read_stage = 8;
                                                arc_w_shift_STEP = (short)msec_arc_start_point;
                                            }
                                            SendArcReadingStage();
                                        }

                                        // Each branch above has already sent its request, so the
                                        // tag walk stops here.
                                        return;
                                    }
                                    else
                                    {
                                        // A data tag with a positive length copies its words, but
                                        // never past the end of this reply. Example: length 20
                                        // copies 10 words.
                                        int i2 = _len;
                                        if (tag_len / 2 < (_len - (i + 2))) i2 = i + 2 + tag_len / 2;
                                        for (int n2 = i + 2; n2 < i2; n2++) window_temp_list.Add(data[n2]);
                                    }
                                }
                                else if (tag == 260)//комменты
                                {
                                    String comm = "";
                                    for (int j = 0; j < (tag_len / 2); j++)
                                    {
                                        comm += data[i + 2 + j].ToString();
                                        comm += " ";
                                    }

                                    if (tag_len < 0)
                                    {
                                        arc_read_stage = 4;
                                        SendArcReadingStage();
                                        return;
                                    }
                                }
                                else
                                {
                                    if (tag_len < 0)
                                    {
                                        arc_read_stage = 4;
                                        SendArcReadingStage();
                                        return;
                                    }
                                }
                                i += 2 + tag_len / 2;
                            }
                            // The default next step is to read another block of tag data. A
                            // branch above that sent a stage-4 request has already returned.
                            arc_read_stage = 6;
                            SendArcReadingStage();
                        }
                        else fail_read();
                    }
                    else if (arc_read_stage == 7)
                    {
                        // The time read so far advances by whole records in this block. Example:
                        // 127 words and size 4 are 31 records; at 1000 ms that is 31 s.
                        file_time_tmp = file_time_tmp.AddMilliseconds((_len / arc_record_size) * arc_period);

                        int perc = 0;
                        perc = (int)(((file_time_tmp - ArcStartTime).TotalSeconds) / ((ArcEndTime - ArcStartTime).TotalSeconds) * 100);
                        set_progr_bar(perc);

                        f_len -= _len;
                        for (int i = 0; i < _len; i++) window_temp_list.Add(data[i]);
                        my_arc_control.status_tb.Text = "Чтение архива. Записей (" + ((window_temp_list.Count + arc_dg_list.Count) / arc_record_size).ToString() + ") " + file_time_tmp.ToString();
                        // Zero words left means the file is done: convert the buffer and go to the
                        // next file. A negative count is retried through fail_read.
                        if (f_len < 0) fail_read();
                        else
                            if (f_len == 0)
                        {
                            temp_data2arc_grid_FILEARC();
                            arc_read_stage = 4;
                            SendArcReadingStage();
                        }
                        else
                        {
                            // Once the data read passes the range end, the buffer is converted and
                            // the whole read finishes.
                            if (file_time_tmp >= ArcEndTime)
                            {
                                set_progr_bar(100);
                                temp_data2arc_grid_FILEARC();
                                my_arc_control.listBox1.Items.Add("Чтение завершено. Записей " + arc_dg_list.Count.ToString());
                                StopReadingArc("Чтение завершено. Записей " + arc_dg_list.Count.ToString());
                            }
                            else
                            {
                                arc_read_stage = 7;
                                SendArcReadingStage();
                            }
                        }
                    }
                    else if (arc_read_stage == 8)
                    {
                        // The shift is complete, so sequential data reads start.
                        arc_read_stage = 7;
                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 9)
                    {
                        // Stage 9 sends 32767-word steps until less remains, then stage 8 sends
                        // the rest. Example: 70000 gives steps of 32767 and 32767, then 4466.
                        total_arc_w_shift -= 32767;
                        if (total_arc_w_shift < 32767)
                        {
                            arc_w_shift_STEP = (short)total_arc_w_shift;
                            arc_read_stage = 8;
                        }
                        else
                        {
                            arc_w_shift_STEP = 32767;
                            arc_read_stage = 9;
                        }
                        SendArcReadingStage();
                    }
                }
                else if (archive == 0)//чтение из arctable_TS - короткие записи для терма
                {
                    // Slot-table flow: 0 sends a start request, 1 writes the range end time, then
                    // slots are read backwards from there. Each slot goes through 2 for values, 3
                    // and 4 for SP and P on TERMODAT, 5 for the time, and 6 to step back.
                    if (arc_read_stage == 0)
                    {
                        set_progr_bar(0);
                        arc_dg_list.Clear();
                        my_arc_control.arc_data_grid.Items.Refresh();
                        // These arrays collect one slot's values over several replies before stage
                        // 5 stores them.
                        data_tmp = new float[channels];
                        data_SP_tmp = new float[channels];
                        data_P_tmp = new float[channels];
                        arc_read_stage = 1;

                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 1)
                    {
                        arc_read_stage = 2;
                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 2)
                    {
                        // A raw word of 32767 in any channel marks the TERMODAT slot as empty, so
                        // its SP, P and time are not read.
                        if (dev_type == DEV_TYPE.TERMODAT_INT)
                        {
                            Boolean slot_filled = true;
                            for (int i = 0; i < channels; i++)
                            {
                                data_tmp[i] = MyCommonFunc.termdata2vals(data[i]);
                                if (data[i] == 32767) slot_filled = false;
                            }
                            // An empty slot is stepped over while the cursor is still at or after
                            // the start; once the cursor is before the start, the read finishes.
                            if (slot_filled)
                                arc_read_stage = 3;
                            else
                            {
                                if (arctable_read_time >= ArcStartTime)
                                {
                                    arc_read_stage = 6;
                                    int perc = 0;
                                    perc = (int)(((arctable_read_time - ArcStartTime).TotalSeconds) / ((ArcEndTime - ArcStartTime).TotalSeconds) * 100);
                                    // Reading runs backwards from the end, so progress is 100
                                    // minus the cursor's position. Example: a 1000 s range with
                                    // the cursor 750 s in shows 25%.
                                    set_progr_bar(100 - perc);
                                    my_arc_control.status_tb.Text = "Чтение: " + arctable_read_time.ToString();
                                }
                                else
                                {
                                    set_progr_bar(100);
                                    StopReadingArc("Чтение завершено успешно. Записей " + arc_dg_list.Count.ToString());
                                }
                            }
                        }
                        else
                        {
                            // For other types an empty slot reads as −∞. A filled slot goes
                            // straight to the time read at stage 5, since these types have no SP
                            // or P.
                            Boolean slot_filled = true;
                            for (int i = 0; i < channels; i++)
                            {
                                data_tmp[i] = MyCommonFunc.d2i16_to_f32(data[2 * i], data[2 * i + 1]);
                                if (Single.IsNegativeInfinity(data_tmp[i])) slot_filled = false;
                            }
                            if (slot_filled)
                                arc_read_stage = 5;
                            else
                            {
                                if (arctable_read_time >= ArcStartTime)
                                {
                                    arc_read_stage = 6;
                                    int perc = 0;
                                    perc = (int)(((arctable_read_time - ArcStartTime).TotalSeconds) / ((ArcEndTime - ArcStartTime).TotalSeconds) * 100);
                                    set_progr_bar(100 - perc);
                                    my_arc_control.status_tb.Text = "Чтение: " + arctable_read_time.ToString();
                                }
                                else
                                {
                                    set_progr_bar(100);
                                    StopReadingArc("Чтение завершено успешно. Записей " + arc_dg_list.Count.ToString());
                                }
                            }
                        }
                        // This runs after every outcome of stage 2. Once StopReadingArc has run,
                        // the reply is dropped because arc_is_reading is false.
                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 3)
                    {
                        for (int i = 0; i < channels; i++) data_SP_tmp[i] = MyCommonFunc.termdata2vals(data[i]);
                        arc_read_stage = 4;
                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 4)
                    {
                        for (int i = 0; i < channels; i++) data_P_tmp[i] = MyCommonFunc.termdata2vals(data[i]);
                        arc_read_stage = 5;
                        SendArcReadingStage();

                    }
                    else if (arc_read_stage == 5)
                    {
                        // The slot time uses a two-digit year plus 2000, matching how the end time
                        // was written at stage 1.
                        DateTime tp = new DateTime(data[0] + 2000, data[1], data[2], data[3], data[4], data[5]);
                        if (tp <= ArcEndTime && tp >= ArcStartTime)
                        {
                            // A slot already listed with the same time is not added again. The
                            // list is re-sorted with ddsCompareByTime after each add, since slots
                            // arrive from newest to oldest.
                            Boolean already_listed = false;
                            foreach (dev_data_struct ds in arc_dg_list)
                            {
                                if (ds.DateTime_val == tp) already_listed = true;
                            }
                            if (!already_listed)
                            {
                                arctable_read_time = tp;
                                arc_dg_list.Add(new dev_data_struct(tp, channels, data_tmp, data_SP_tmp, data_P_tmp, dev_type, arc_period));
                                arc_dg_list.Sort(MyCommonFunc.ddsCompareByTime);
                                my_arc_control.arc_data_grid.Items.Refresh();
                                my_arc_control.status_tb.Text = "Чтение: " + tp.ToString() + " (" + arc_dg_list.Count.ToString() + ")";
                            }
                        }
                        int perc1 = 0;
                        perc1 = (int)(((arctable_read_time - ArcStartTime).TotalSeconds) / ((ArcEndTime - ArcStartTime).TotalSeconds) * 100);
                        my_arc_control.status_tb.Text = "Чтение: " + arctable_read_time.ToString();
                        set_progr_bar(100 - perc1);
                        // Stepping back goes on while the slot time is after the start and the
                        // cursor has not passed it; otherwise the read ends.
                        if (tp > ArcStartTime && arctable_read_time >= ArcStartTime)
                        {
                            arc_read_stage = 6;
                            SendArcReadingStage();
                        }
                        else
                        {
                            set_progr_bar(100);
                            StopReadingArc("Чтение завершено успешно. Записей " + arc_dg_list.Count.ToString());
                        }
                    }
                    else if (arc_read_stage == 6)
                    {
                        // After a step the next slot's values are read.
                        arc_read_stage = 2;
                        SendArcReadingStage();
                    }
                }
                else if (archive == 2)//чтение из windowed arc
                {
                    // Windowed flow: 0 writes the start time, 1 steps, 2 reads an 11-word file
                    // header, then stages 3 and 4 alternate reading and advancing 127-word blocks.
                    // When a read returns result 1, stages 5 and 6 read status and trim the buffer
                    // before continuing, moving to the next file or ending.
                    if (arc_read_stage == 0)
                    {
                        set_progr_bar(0);
                        arc_dg_list.Clear();
                        my_arc_control.arc_data_grid.Items.Refresh();
                        window_temp_list.Clear();

                        arc_read_stage = 1;
                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 1)
                    {
                        arc_read_stage = 2;
                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 2)
                    {
                        // The header is exactly 11 words: date words 0–5, channels at 6, period in
                        // seconds at 8, record size in the low byte of 9 and file type at 10.
                        if (_len == 11)
                        {
                            arc_file_start_dt = new DateTime(data[0] + 2000, data[1], data[2], data[3], data[4], data[5]);
                            arc_channels = data[6];
                            // More channels per record than the device has cannot be laid out in
                            // its rows, so the read stops with an error.
                            if (arc_channels > channels)
                            {
                                StopReadingArc("Ошибка. Количество каналов в записи больше чем каналов в приборе.");
                                Arc_reding_progress_str = "Ошибка";
                                return;
                            }
                            arc_period = data[8];                             //второй Int32
                            arc_record_size = (byte)(data[9] & 0x00FF);
                            arc_file_type = data[10];
                            if (arc_file_start_dt > ArcEndTime)
                            {
                                set_progr_bar(100);
                                my_arc_control.listBox1.Items.Add("Чтение завершено успешно. Записей " + arc_dg_list.Count.ToString());
                                StopReadingArc("Чтение завершено успешно. Записей " + arc_dg_list.Count.ToString());
                            }
                            else
                            {
                                // Only file type 259 holds data. Any other file is skipped through
                                // stage 7, which moves on to the next header.
                                if (arc_file_type != 259)
                                {
                                    my_arc_control.listBox1.Items.Add("Файл не с данными" + arc_file_type.ToString());
                                    temp_data2arc_grid_WINDOWARC();
                                    arc_read_stage = 7;
                                    SendArcReadingStage();

                                }
                                else
                                {
                                    // The time of a data file starts at its header time and grows
                                    // as blocks are read.
                                    file_time_tmp = arc_file_start_dt;
                                    if (arc_file_start_dt > ArcStartTime)
                                    {
                                        int perc = 0;
                                        perc = (int)(((arc_file_start_dt - ArcStartTime).TotalSeconds) / ((ArcEndTime - ArcStartTime).TotalSeconds) * 100);
                                        set_progr_bar(perc);
                                    }
                                    arc_read_stage = 3;
                                    SendArcReadingStage();
                                }
                            }
                        }
                        else fail_read();
                    }
                    else if (arc_read_stage == 3)
                    {
                        // A data block must be exactly 127 words; any other length is retried.
                        // Time advances by whole records in seconds, e.g. 127 words at size 4 are
                        // 31 records.
                        if (_len == 127)
                        {
                            file_time_tmp = file_time_tmp.AddSeconds((_len / arc_record_size) * arc_period);
                            int perc = 0;
                            perc = (int)(((file_time_tmp - ArcStartTime).TotalSeconds) / ((ArcEndTime - ArcStartTime).TotalSeconds) * 100);
                            set_progr_bar(perc);
                            for (int i = 0; i < _len; i++) window_temp_list.Add(data[i]);
                            my_arc_control.status_tb.Text = "Чтение архива. Записей (" + (window_temp_list.Count / arc_record_size).ToString() + ") " + file_time_tmp.ToString();
                            // Stage 4 advances the device's pointer by the same 127 words before
                            // the next block is read.
                            arc_read_stage = 4;
                            SendArcReadingStage();
                        }
                        else fail_read();
                    }
                    else if (arc_read_stage == 4)
                    {
                        my_arc_control.listBox1.Items.Add("Stage 4 OK");
                        arc_read_stage = 3;
                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 5)
                    {
                        // The status words give the field count, unit, data type and scale bytes,
                        // plus two codes; err_code2 decides the next step at stage 6.
                        arc_field_num = (byte)((data[0] & 0xFF00) >> 8);
                        arc_meas_unit = (byte)(data[0] & 0x00FF);
                        arc_tsp_datatype = (byte)((data[1] & 0xFF00) >> 8);
                        arc_scale_mult = (byte)(data[1] & 0x00FF);
                        err_code1 = data[2];
                        err_code2 = data[3];
                        arc_read_stage = 6;
                        SendArcReadingStage();
                    }
                    else if (arc_read_stage == 6)
                    {
                        // The one-word reply is a count of buffered words to drop from the end
                        // before converting. Example: 300 buffered words and a count of 40 keep
                        // 260. A count as large as the buffer is retried.
                        if (window_temp_list.Count > data[0])
                        {
                            window_temp_list = window_temp_list.GetRange(0, window_temp_list.Count - data[0]);
                            temp_data2arc_grid_WINDOWARC();
                            // After converting, err_code2 picks the next step: 0 reads more
                            // blocks, 1 moves to the next file, 2 ends the read, and 3 ends it as
                            // an error.
                            if (err_code2 == 0)
                            {
                                arc_read_stage = 3;
                                SendArcReadingStage();
                            }
                            else if (err_code2 == 1)
                            {
                                arc_read_stage = 7;
                                SendArcReadingStage();
                            }
                            else if (err_code2 == 2)
                            {
                                set_progr_bar(100);
                                my_arc_control.listBox1.Items.Add("Чтение завершено. Записей " + arc_dg_list.Count.ToString());
                                StopReadingArc("Чтение завершено. Записей " + arc_dg_list.Count.ToString());
                            }
                            else if (err_code2 == 3)
                            {
                                Arc_reding_progress_str = "Ошибка";
                                my_arc_control.listBox1.Items.Add("Ошибка чтения файла! Записей " + arc_dg_list.Count.ToString());
                                StopReadingArc("Ошибка чтения файла! Записей " + arc_dg_list.Count.ToString());
                            }
                        }
                        else fail_read();
                    }
                    else if (arc_read_stage == 7)
                    {
                        // After a skip, the next file's header is read.
                        arc_read_stage = 2;
                        SendArcReadingStage();
                    }
                }//archive == 2
            }//result == 0
            else
            {//result !=0
                // Nonzero results are ignored when no read is running, the same as good replies.
                if (!arc_is_reading) return;
                // For file archives, result 1 at stage 4 ends the read. At stages 6 and 7 it
                // flushes the buffer and steps to the next file. Any other stage is retried.
                if (result == 1)
                {
                    if (archive == 1)
                    {
                        if (arc_read_stage == 4)
                        {
                            set_progr_bar(100);
                            temp_data2arc_grid_FILEARC();
                            StopReadingArc("Чтение завершено. Записей " + arc_dg_list.Count.ToString());
                        }
                        else if (arc_read_stage == 6)
                        {
                            temp_data2arc_grid_FILEARC();
                            arc_read_stage = 4;
                            SendArcReadingStage();
                        }
                        else if (arc_read_stage == 7)
                        {
                            temp_data2arc_grid_FILEARC();
                            arc_read_stage = 4;
                            SendArcReadingStage();
                        }
                        else fail_read();
                    }
                    else if (archive == 2)
                    {
                        // For windowed archives, result 1 at any stage leads to the status read at
                        // stage 5.
                        arc_read_stage = 5;
                        SendArcReadingStage();
                    }
                }
                else fail_read();
            }//result !=0
        }//точка входа в обработчик
        /// <summary>
        /// A failed read resends the same stage request, up to 4 retries in a row. Any other request
        /// follows a good reply and resets the counter.
        /// </summary>
        private void fail_read()
        {
            arc_reading_fail++;
            if (arc_reading_fail < 5)
                SendArcReadingStage(true);
            else
            {
                // Before giving up, the words already buffered are converted so the rows read so
                // far are kept and stored.
                if (archive == 1) temp_data2arc_grid_FILEARC();
                else if (archive == 2) temp_data2arc_grid_WINDOWARC();
                Arc_reding_progress_str = "Ошибка";
                StopReadingArc("Ошибка! Чтение завершено. Записей " + arc_dg_list.Count.ToString());
            }
        }
        /// <summary>
        /// Sends the device request that matches archive and arc_read_stage. Every reply uses the
        /// tag DEV_ARC_START + Adress, so it reaches ArcReaderHandler rather than DataR, which uses
        /// DEV_ASK_START + Adress.
        /// </summary>
        private void SendArcReadingStage(bool retry = false)
        {
            // A retry keeps the failure counter; any new request starts it at 0.
            if (!retry) arc_reading_fail = 0;
            if (archive == 1)
            {
                // Stage 0 writes the six words of ArcStartTime with a two-digit year; type 0 goes
                // over COM, and any other type over IP.
                if (arc_read_stage == 0)
                {
                    Int16[] tm = { 0, 0, 0, 0, 0, 0 };
                    tm[0] = (Int16)(ArcStartTime.Year % 100);
                    tm[1] = (Int16)(ArcStartTime.Month);
                    tm[2] = (Int16)(ArcStartTime.Day);
                    tm[3] = (Int16)(ArcStartTime.Hour);
                    tm[4] = (Int16)(ArcStartTime.Minute);
                    tm[5] = (Int16)(ArcStartTime.Second);

                    if (type == 0) MainWindow.md_serial.Send2PortD_array_COM(Adress, 16, 326, 6, tm, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D_array(Adress, 16, 326, 6, tm, protocol, IP_address, IP_port,(UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 1)
                {
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 6, 289, 1, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 6, 289, 1, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 2)
                {
                    // Stage 2 reads the 8-word file header handled at ArcReaderHandler stage 2.
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 3, 274, 8, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 3, 274, 8, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 3)
                {
                    // Count −1 appears to step the file pointer back, as opposed to +1 in stage 4.
                    // Nothing sets stage 3 for this archive.
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 6, 288, -1, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 6, 288, -1, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 4)
                {
                    // Stage 4 sends 1 to address 288; its reply, or result 1, leads to the next
                    // file header or to the end of the read.
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 6, 288, 1, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 6, 288, 1, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 5)
                {
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 6, 298, 1, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 6, 298, 1, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 6)
                {
                    // Data reads ask for at most 127 words, or only what is left in the file.
                    // Example: f_len 300 reads 127, and f_len 40 reads 40.
                    if (f_len < 127) num2read = (Int16)f_len;
                    else num2read = 127;

                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 3, 144, num2read, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 3, 144, num2read, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 7)
                {
                    if (f_len < 127) num2read = (Int16)f_len;
                    else num2read = 127;

                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 3, 144, num2read, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 3, 144, num2read, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 8)
                {
                    // Stages 8 and 9 send the same shift request, and only the handling of the
                    // reply differs.
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 6, 292, arc_w_shift_STEP, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 6, 292, arc_w_shift_STEP, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 9)
                {
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 6, 292, arc_w_shift_STEP, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 6, 292, arc_w_shift_STEP, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
            }//archive == 1
            else if (archive == 0)//arctable_TS stage
            {
                // Slot-table requests: stage 0 sends 0 to 332, 1 writes the end time, 2–4 read
                // values, SP and P, 5 reads the slot time, and 6 steps the cursor.
                short num;
                if (arc_read_stage == 0)
                {
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 6, 332, 0, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 6, 332, 0, Protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 1)
                {
                    // The cursor time starts at ArcEndTime, since slots are read backwards from
                    // there.
                    Int16[] tm = { 0, 0, 0, 0, 0, 0 };
                    tm[0] = (Int16)(ArcEndTime.Year % 100);
                    tm[1] = (Int16)(ArcEndTime.Month);
                    tm[2] = (Int16)(ArcEndTime.Day);
                    tm[3] = (Int16)(ArcEndTime.Hour);
                    tm[4] = (Int16)(ArcEndTime.Minute);
                    tm[5] = (Int16)(ArcEndTime.Second);
                    arctable_read_time = ArcEndTime;

                    if (type == 0) MainWindow.md_serial.Send2PortD_array_COM(Adress, 16, 326, 6, tm, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D_array(Adress, 16, 326, 6, tm, Protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 2)
                {
                    // Stages 2–4 read one block each of Channels·chan_read_size words, from 144,
                    // 208 and 256 respectively. Example: 4 channels read 4 words.
                    num = Channels;
                    num *= (short)chan_read_size;
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 3, 144, num, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 3, 144, num, Protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 3)
                {
                    num = Channels;
                    num *= (short)chan_read_size;
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 3, 208, num, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 3, 208, num, Protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 4)
                {
                    num = Channels;
                    num *= (short)chan_read_size;
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 3, 256, num, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 3, 256, num, Protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 5)
                {
                    // Reads six time words, decoded in the handler with 2000 added to the year.
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 3, 326, 6, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 3, 326, 6, Protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 6)
                {
                    // The step in seconds comes from the interval box. Text that does not parse,
                    // or a step below 1 that would never move the cursor, gives 10. It is negated
                    // to step backwards, and arc_period is set to the step in ms for the stored
                    // records.
                    short num2read_time = 10;
                    // Example: interval text "30" gives arc_period 30000 ms and a step of −30,
                    // while text "abc" or "0" gives a step of −10.
                    if (!short.TryParse(source_arcreadwindow.Interval_textbox.Text, out num2read_time) || num2read_time < 1) num2read_time = 10;
                    arc_period = num2read_time * 1000;
                    num2read_time *= -1;
                    // The cursor time moves back by the same step, so the progress and stop checks
                    // follow the device's position.
                    arctable_read_time = arctable_read_time.AddSeconds(num2read_time);
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 6, 332, num2read_time, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 6, 332, num2read_time, Protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
            }//
            else if (archive == 2)
            {
                // Windowed-archive requests. They use the same start-time write and step as file
                // archives, but their own addresses and lengths.
                if (arc_read_stage == 0)
                {
                    Int16[] tm = { 0, 0, 0, 0, 0, 0 };
                    tm[0] = (Int16)(ArcStartTime.Year % 100);
                    tm[1] = (Int16)(ArcStartTime.Month);
                    tm[2] = (Int16)(ArcStartTime.Day);
                    tm[3] = (Int16)(ArcStartTime.Hour);
                    tm[4] = (Int16)(ArcStartTime.Minute);
                    tm[5] = (Int16)(ArcStartTime.Second);

                    if (type == 0) MainWindow.md_serial.Send2PortD_array_COM(Adress, 16, 326, 6, tm, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D_array(Adress, 16, 326, 6, tm, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 1)
                {
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 6, 289, 1, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 6, 289, 1, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 2)
                {
                    // Stage 2 reads the 11-word header parsed in the handler.
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 3, 276, 11, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 3, 276, 11, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 3)
                {
                    // Stage 3 always asks for 127 words, and the handler rejects any other length.
                    num2read = 127;
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 3, 144, num2read, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 3, 144, num2read, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 4)
                {
                    num2read = 127;
                    // Stage 4 advances by the same 127 words that stage 3 read.
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 6, 292, num2read, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 6, 292, num2read, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 5)
                {
                    // Stage 5 reads the 4 status words that the handler splits into field, unit
                    // and error values.
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 3, 296, 4, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 3, 296, 4, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 6)
                {
                    // Stage 6 reads the one-word count of surplus buffered words.
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 3, 287, 1, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 3, 287, 1, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
                else if (arc_read_stage == 7)
                {
                    // Stage 7 steps to the next file, after which stage 2 reads its header.
                    if (type == 0) MainWindow.md_serial.Send2PortD_COM(Adress, 6, 288, 1, Protocol, com_num, Const.com_speed_mas[com_speed_id], (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                    else MainWindow.md_serial.Send2_IP_D(Adress, 6, 288, 1, protocol, IP_address, IP_port, (UInt16)(REQ_ID.DEV_ARC_START + Adress));
                }
            }
            return;
        }
        /// <summary>
        /// Latest reading per channel, which feeds the value panel and the next table row; −∞ marks
        /// no data.
        /// </summary>
        public float[] chan_data;
        public float[] chan_data_sp;
        public float[] chan_data_p;
        /// <summary>
        /// Words per channel in poll and slot-table requests: 2 for VAC_FLOAT, otherwise 1.
        /// </summary>
        private ushort chan_read_size = 0;
        private MyChanBlock[] data_block;
        private ForChartCtrl[] for_chart_ctrl;
        private ForChartCtrl[] for_chart_ctrl_SP;
        private ForChartCtrl[] for_chart_ctrl_P;
        /// <summary>
        /// Each list holds the "all" box at index 0 when there is more than one channel, then one
        /// box per channel; the visibility handlers depend on this order.
        /// </summary>
        private List<CheckBox> check_ser_list = new List<CheckBox>();
        private List<CheckBox> check_SP_list = new List<CheckBox>();
        private List<CheckBox> check_P_list = new List<CheckBox>();
        
        /// <summary>
        /// Current step of the archive state machine; its meaning depends on archive.
        /// </summary>
        byte arc_read_stage = 0;
        /// <summary>
        /// Failed tries of the current archive request; fail_read ends the read at 5.
        /// </summary>
        byte arc_reading_fail = 0;        

        /// <summary>
        /// Current TERMODAT poll pass: 0 values, 1 SP, 2 P.
        /// </summary>
        byte read_stage = 0;
        /// <summary>
        /// Words of the current archive file still unread.
        /// </summary>
        int f_len = 0;
        Int16 num2read = 0;
        /// <summary>
        /// Connection used by add_to_DB. recreate_db_filenames replaces it, and ModelName_changed
        /// closes it before a rename.
        /// </summary>
        public OleDbConnection my_connection;

        float[] data_tmp;
        float[] data_SP_tmp;
        float[] data_P_tmp;
        public DEV_TYPE dev_type;

        // регистр ошибки
        Int16 err_code1 = 0;
        // регистр ошибки 2
        Int16 err_code2 = 0;
        /// <summary>
        /// arc_w_shift_STEP is the shift sent in the current request, and total_arc_w_shift the
        /// shift still owed in stage 9 steps.
        /// </summary>
        Int16 arc_w_shift_STEP = 0;
        double total_arc_w_shift = 0;

        /// <summary>
        /// Cursor time of a slot-table read. It starts at the range end and moves back by each
        /// step.
        /// </summary>
        private DateTime arctable_read_time = new DateTime();

        public bool ArcReading { get { return arc_reading; } set { arc_reading = value; } }

        protected bool arc_reading = true;
        /// <summary>
        /// Turning polling on starts it only while the main window's survey is on; turning it off
        /// always stops it.
        /// </summary>
        public bool Asking
        {
            get { return asking; }
            set
            {
                asking = value;
                if (asking && MainWindow.survey_is_on)
                {
                    StartAsking();
                }
                else if (!asking)
                {
                    StopAsking();
                }
            }
        }

        public ImageSource image;
        public ImageSource Image_source
        {
            get { return image; }
            set
            {
                image = value;
            }
        }

        private String arc_reding_progress_str;
        public MyCurDataControl MyDataControl { get { return my_cur_data_control; } set { } }
        public MyArcReaderControl MyArcReader { get { return my_arc_control; } set { } }
        /// <summary>
        /// Raises a change event so bound views show the progress text or an error word.
        /// </summary>
        public string Arc_reding_progress_str
        {
            get { return arc_reding_progress_str; }
            set
            {
                arc_reding_progress_str = value;
                OnPropertyChanged("Arc_reding_progress_str");
            }
        }
        private int arc_reding_progress = 0;
        /// <summary>
        /// Also sets the text form. Example: 40 gives "40%". Both properties then report a change.
        /// </summary>
        public int Arc_reding_progress
        {
            get { return arc_reding_progress; }
            set
            {
                arc_reding_progress = value;
                Arc_reding_progress_str = arc_reding_progress.ToString() + "%";
                OnPropertyChanged("Arc_reding_progress_str");
                OnPropertyChanged("Arc_reding_progress");
            }
        }


        /// <summary>
        /// Builds the column list for CREATE TABLE after dt. Example: 1 TERMODAT channel gives
        /// "Value1 FLOAT, SP_value1 FLOAT, P_value1 FLOAT,  Period INT,  Units TEXT)".
        /// </summary>
        private string sql_string_create()
        {
            string s1 = "";
            for (int i = 0; i < channels; i++)
            {
                s1 += "Value" + (i + 1).ToString() + " FLOAT";
                if (dev_type == DEV_TYPE.TERMODAT_INT)
                {
                    s1 += ", SP_value" + (i + 1).ToString() + " FLOAT, ";
                    s1 += "P_value" + (i + 1).ToString() + " FLOAT";
                }
                s1 += ", ";
            }
            s1 += " Period INT, ";
            s1 += " Units TEXT)";
            return s1;
        }

        /// <summary>
        /// Same column order without types, for INSERT. Example: 1 plain channel gives "Value1,
        /// Period,  Units)". It must match sql_string_create and the worker's column indices.
        /// </summary>
        private string sql_string_create2()
        {
            string s1 = "";
            for (int i = 0; i < channels; i++)
            {
                s1 += "Value" + (i + 1).ToString();
                if (dev_type == DEV_TYPE.TERMODAT_INT)
                {
                    s1 += ", SP_value" + (i + 1).ToString() + ", ";
                    s1 += "P_value" + (i + 1).ToString();
                }
                s1 += ", ";
            }
            s1 += " Period, ";
            s1 += " Units)";
            return s1;
        }

        /// <summary>
        /// Inserts one row. Channel values are written into the SQL text, while dt and units go in
        /// as parameters. Returns true when the database is disabled or the insert succeeds, and
        /// false after showing the error.
        /// </summary>
        private bool add_to_DB(DateTime dt, float[] val, float[] sp_val, float[] p_val, int _period)
        {
            if (!Properties.Settings.Default.db_en) return true;
            string sql1 = "INSERT INTO Data (dt ," + sql_string_create2();
            sql1 += " VALUES (";
            sql1 += "?, ";
            for (int i = 0; i < channels; i++)
            {
                // DevType2DataStr4base supplies each value as SQL text; base2val reads a NULL back
                // as −∞.
                sql1 += MyCommonFunc.DevType2DataStr4base(dev_type, val[i]);
                if (dev_type == DEV_TYPE.TERMODAT_INT)
                {
                    sql1 += ",";
                    sql1 += MyCommonFunc.DevType2DataStr4base(dev_type, sp_val[i]) + ",";
                    sql1 += MyCommonFunc.DevType2DataStr4base(dev_type, p_val[i]);
                }
                sql1 += ", ";
            }
            sql1 += _period.ToString() + ", ";
            sql1 += "?";
            sql1 += ")";
            try
            {
                OleDbCommand sql_cmd = new OleDbCommand(sql1, my_connection);
                // OleDb binds "?" placeholders by position, so dt must be added before units to
                // match their order in the statement.
                sql_cmd.Parameters.Add("@dt", OleDbType.Date).Value = dt;
                // The unit is stored as text taken from Const.meas_arr_str at meas_units.
                sql_cmd.Parameters.AddWithValue("@units", Const.meas_arr_str[meas_units]);
                sql_cmd.ExecuteNonQuery();
            }
            catch (Exception e5)
            {
                MessageBox.Show(e5.Message);
                MessageBox.Show("Невыполненный запрос: " + sql1);
                // A false result makes DataR stop polling and add_arc_to_base stop inserting.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Inserts every archive row in list order and stops at the first failure. Rows are
        /// inserted as read, with no check for ones already in the table.
        /// </summary>
        public void add_arc_to_base()
        {
            foreach (dev_data_struct ds in arc_dg_list)
            {
                if (!add_to_DB(ds.DateTime_val, ds.val_Array_float, ds.val_Array_SP_float, ds.val_Array_P_float, ds.period)) return;
            }
        }

        /// <summary>
        /// Opens the database for the current db_name. If the file does not exist, a new one is
        /// extracted and given the Data table; an existing file is opened as it is. Open errors are
        /// shown and leave my_connection unopened.
        /// </summary>
        public void recreate_db_filenames()
        {
            if (Properties.Settings.Default.db_en)
            {
                Boolean db_created = false;
                if (!File.Exists(Properties.Settings.Default.db_path_str + db_name))
                {
                    if (MyCommonFunc.extract_new_db(db_name)) db_created = true;
                }
                // Uses the Jet 4.0 OLE DB provider with the file in the configured db_path_str
                // folder.
                string cf_str = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Properties.Settings.Default.db_path_str + db_name;
                my_connection = new OleDbConnection(cf_str);
                try
                {
                    my_connection.Open();
                    // The table is created only in a newly extracted file, with the columns
                    // sql_string_create gives for the current channels and dev_type.
                    if (db_created)
                    {
                        OleDbCommand sql_cmd = new OleDbCommand("CREATE TABLE Data (dt DATETIME," + sql_string_create(), my_connection);
                        sql_cmd.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }
        }
    }
}
