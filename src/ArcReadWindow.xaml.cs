/*
 * Builds a window with one tab per device in MainWindow.MainDevList, each showing that device's
 * archive panel, plus two date pickers that preset buttons fill with common ranges. The two read
 * buttons share one toggle flag: starting either mode disables the other button and asks each
 * eligible listed device to read the picked range, and clicking the active button again stops
 * every device. The public one_is_stop resets both buttons once no listed device reports
 * arc_is_reading. A background worker merges each device's archive records into its main list,
 * rebuilds the per-channel series, then refreshes tables and charts and closes the window.
 */
using System;
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Linq;
using System.Media;
using System.Windows.Input;
using System.Windows.Media;

namespace mn2
{
	/// <summary>
	/// Interaction logic for ArcReadWindow.xaml
	/// </summary>
	public partial class ArcReadWindow:Window
	{
        /// <summary>
        /// Shared by both read buttons: true from a start click until a stop click or until
        /// one_is_stop finds no device still reading.
        /// </summary>
        private bool arc_read_but_is_reading = false;

        // FOR ADD TO devlist (from arc to devlist)
        BackgroundWorker add_worker = new BackgroundWorker
        {
            WorkerReportsProgress       = true,
            WorkerSupportsCancellation  = true
        };

		/// <summary>
		/// Each device gets a back reference to this window, and its my_arc_control becomes the
		/// content of a new tab headed with the device's model name.
		/// </summary>
		public ArcReadWindow()
		{
			this.InitializeComponent();

            foreach (var i in MainWindow.MainDevList)
            {
                i.source_arcreadwindow = this;
                tabControl1.Items.Add(new TabItem { Header = i.ModelName, Content = i.my_arc_control });
            }

            // Both pickers start at the same moment, so the range has zero length until a preset
            // or a manual edit changes it.
            dateTimePicker1.Value = DateTime.Now;
            dateTimePicker2.Value = DateTime.Now;

			dateTimePicker1.AllowSpin = true;

            // Handlers are wired once here; AddDataBut_Click and add_worker_RunWorkerCompleted
            // rely on them for each run.
            add_worker.DoWork               += add_worker_DoWork;
            add_worker.ProgressChanged      += add_worker_ProgressChanged;
            add_worker.RunWorkerCompleted   += add_worker_RunWorkerCompleted;

            MainArcReadBut.Content  = mn2.Properties.Resources.from_arcs;
            BaseReadBut.Content     = mn2.Properties.Resources.froma_database;

		}

        /// <summary>
        /// Takes the device archive panels out of their tabs, so the next window can host them again.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            foreach (TabItem t in tabControl1.Items)
                t.Content = null;
        }

        /// <summary>
        /// On the first left click, gives an editable, not yet editing cell focus and selection, or
        /// selects its row when the grid selects full rows; read-only or editing cells are left to
        /// default handling.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell != null && !cell.IsEditing && !cell.IsReadOnly)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                DataGrid dataGrid = FindVisualParent<DataGrid>(cell);
                if (dataGrid != null)
                {
                    if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        if (!cell.IsSelected)
                            cell.IsSelected = true;
                    }
                    else
                    {
                        DataGridRow row = FindVisualParent<DataGridRow>(cell);
                        if (row != null && !row.IsSelected)
                        {
                            row.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree starting with the element itself and returns the first element
        /// of type T, or null on reaching the root or a parent that is not a UIElement.
        /// </summary>
        static private T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element;
            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent) as UIElement;
            }
            return null;
        }

		/// <summary>
		/// Toggles archive reading: a start click asks only devices with ArcReading set and not
		/// already arc_is_reading, while a stop click calls StopReadingArc_by_but on every row.
		/// </summary>
		private void MainArcReadBut_Click(object sender, RoutedEventArgs e)
		{
            if (!arc_read_but_is_reading)
            {
                // A cleared picker has no date, so nothing is started.
                if (dateTimePicker1.Value == null || dateTimePicker2.Value == null) return;
                // если еще не идет чтение из архиваов или базы данных
                arc_read_but_is_reading  = true;
                MainArcReadBut.Content  = mn2.Properties.Resources.stop_reading;
                // The database button is disabled so both modes cannot run at once; one_is_stop or
                // the stop branch re-enables it.
                BaseReadBut.IsEnabled   = false;
                // поставим чтение для подключенных девайсов если не идет чтение
                foreach (DevProps i in dataGrid_devlist.Items)
                {
                    // The picker values are DateTime?; both were checked above.
                    if (i.ArcReading && !i.arc_is_reading)
                        i.StartArcReading((DateTime)dateTimePicker1.Value,(DateTime)dateTimePicker2.Value);
                }
            }
            else
            {
                // если уже идет чтение
                arc_read_but_is_reading = false;
                MainArcReadBut.Content = mn2.Properties.Resources.from_arcs;
                BaseReadBut.IsEnabled = true;
                // остановим чтение для подключенных девайсов
                foreach (DevProps i in dataGrid_devlist.Items)
                {
                    // Stop is sent to every row, including ones that were never started by this
                    // click.
                    i.StopReadingArc_by_but();
                }
            }
		}

		/// <summary>
		/// Mirrors MainArcReadBut_Click for database reading, with the shared flag deciding whether
		/// this click starts or stops.
		/// </summary>
		private void BaseReadBut_Click(object sender, RoutedEventArgs e)
		{
			if (!arc_read_but_is_reading)
			{
				// A cleared picker has no date, so nothing is started.
				if (dateTimePicker1.Value == null || dateTimePicker2.Value == null) return;
				// если еще не идет чтение из архиваов или базы данных
				arc_read_but_is_reading = true;
				BaseReadBut.Content     = mn2.Properties.Resources.stop_reading;
				MainArcReadBut.IsEnabled= false;
				// поставим чтение для подключенных девайсов если не идет чтение
				foreach (DevProps i in dataGrid_devlist.Items)
				{
					// Same eligibility as archive reading, so a device already reading in either
					// mode is skipped.
					if (i.ArcReading && !i.arc_is_reading)
						i.StartBaseReading(((DateTime)dateTimePicker1.Value), (DateTime)dateTimePicker2.Value);
				}
			}
			else
			{
				// если уже идет чтение
				arc_read_but_is_reading = false;
				BaseReadBut.Content     = mn2.Properties.Resources.froma_database;
				MainArcReadBut.IsEnabled= true;
				// остановим чтение для подключенных девайсов
				foreach (DevProps i in dataGrid_devlist.Items)
				{
					i.StopBaseReadingByBut();
				}
			}

		}

        /// <summary>
        /// Checks every row instead of _dp, so the buttons return to idle only after the last
        /// reading device finishes; both labels and enabled states are reset because either mode
        /// may have been running.
        /// </summary>
        public void one_is_stop(DevProps _dp)
        {
            bool is_any_device_have_arc_reading = false;
            // проверяем может еще что-то читается
            foreach (DevProps i in dataGrid_devlist.Items)
            {
                if (i.arc_is_reading) is_any_device_have_arc_reading = true;
            }

            if(!is_any_device_have_arc_reading)
            {
                arc_read_but_is_reading = false;
                MainArcReadBut.Content = mn2.Properties.Resources.from_arcs;
                BaseReadBut.IsEnabled = true;
                BaseReadBut.Content = mn2.Properties.Resources.froma_database;
                MainArcReadBut.IsEnabled = true;
            }
        }

		/// <summary>
		/// Current clock hour, for example 14:37 gives 14:00 to 15:00; the end equals the next
		/// hour's start, unlike the day presets that end at 23:59:59.
		/// </summary>
		private void button_this_hour_Click(object sender, RoutedEventArgs e)
		{
			DateTime start_now              = DateTime.Now;
            DateTime start_time             = new DateTime(start_now.Year, start_now.Month, start_now.Day, start_now.Hour, 0, 0);
            DateTime end_time               = start_time.AddHours(1);
            dateTimePicker1.Value           = start_time;
            dateTimePicker2.Value           = end_time;
        }

		/// <summary>
		/// Previous clock hour, for example 14:37 gives 13:00 to 14:00.
		/// </summary>
		private void button_last_hour_Click(object sender, RoutedEventArgs e)
		{
			DateTime now                    = DateTime.Now;
			DateTime start_time             = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
			start_time                      = start_time.AddHours(-1);
			DateTime end_time               = start_time.AddHours(1);
			dateTimePicker1.Value           = start_time;
			dateTimePicker2.Value           = end_time;
		}

        private void button1_Click(object sender, RoutedEventArgs e)
		{
            // устанавливаем время для выбора на дату в архиве, вчерашняя дата
            DateTime now_time               = DateTime.Today;
            // One whole day back from today's midnight; the end is the same date at 23:59:59.
            TimeSpan ts                     = new TimeSpan(1, 0, 0, 0);
			now_time                       -= ts;
            DateTime end_time               = new DateTime(now_time.Year, now_time.Month, now_time.Day, 23, 59, 59);
            dateTimePicker1.Value           = now_time;
            dateTimePicker2.Value           = end_time;
        }

		private void button2_Click(object sender, RoutedEventArgs e)
		{
            // устанавливаем время для выбора на дату в архиве, текущая дата
            DateTime now_time               = DateTime.Today;
            DateTime end_time               = new DateTime(now_time.Year, now_time.Month, now_time.Day, 23, 59, 59);
            dateTimePicker1.Value           = now_time;
            dateTimePicker2.Value           = end_time;
        }

		private void button3_Click(object sender, RoutedEventArgs e)
		{
			DateTime now_time               = DateTime.Today;
			// (DayOfWeek + 6) % 7 is days since Monday (Sunday 0 gives 6), and adding 7 steps into
			// the previous week; for a Wednesday, 2 + 7 = 9 days back lands on last week's Monday.
			TimeSpan ts                     = new TimeSpan(((int)now_time.DayOfWeek + 6) % 7 + 7, 0, 0, 0);
			now_time                       -= ts;
			// Six days plus 23:59:59 makes the end that week's Sunday at 23:59:59.
			TimeSpan ts1                    = new TimeSpan(6, 23, 59, 59);
			DateTime end_time               = now_time + ts1;
			dateTimePicker1.Value           = now_time;
			dateTimePicker2.Value           = end_time;
		}

		private void button4_Click(object sender, RoutedEventArgs e)
		{
            // устанавливаем время для выбора на дату в архиве, текущая неделя
            DateTime now_time               = DateTime.Today;
            // Without the extra 7 days this lands on the current week's Monday; a Sunday goes back
            // 6 days.
            TimeSpan ts                     = new TimeSpan(((int)now_time.DayOfWeek + 6) % 7, 0, 0, 0);
            now_time                       -= ts;
            TimeSpan ts1                    = new TimeSpan(6, 23, 59, 59);
            DateTime end_time               = now_time + ts1;
			dateTimePicker1.Value           = now_time;
			dateTimePicker2.Value           = end_time;
		}

		/// <summary>
		/// Previous month: for a day in March the range is 1 February 00:00:00 to the last February
		/// day at 23:59:59; only year and month of the shifted date are used.
		/// </summary>
		private void button5_Click(object sender, RoutedEventArgs e)
		{
			DateTime now_time               = DateTime.Today;
			now_time                        = now_time.AddMonths(-1);
			DateTime s_time                 = new DateTime(now_time.Year, now_time.Month, 1, 0, 0, 0);
			DateTime e_time                 = s_time.AddMonths(1);
			e_time                          = e_time.AddSeconds(-1);
			dateTimePicker1.Value           = s_time;
			dateTimePicker2.Value           = e_time;
		}

		private void button6_Click(object sender, RoutedEventArgs e)
		{
            // устанавливаем время для выбора на дату в архиве, текущий месяц
            DateTime now_time               = DateTime.Today;
            DateTime s_time                 = new DateTime(now_time.Year, now_time.Month, 1, 0, 0, 0);
            // One month after the first day, minus one second, always gives the last day at
            // 23:59:59 whatever the month's length.
            DateTime e_time                 = s_time.AddMonths(1);
            e_time                          = e_time.AddSeconds(-1);
            dateTimePicker1.Value           = s_time;
            dateTimePicker2.Value           = e_time;
        }

		/// <summary>
		/// Previous calendar year: 1 January 00:00:00 through 31 December 23:59:59 of year Y-1.
		/// </summary>
		private void button7_Click(object sender, RoutedEventArgs e)
		{
			DateTime now_time               = DateTime.Today;
			now_time                        = now_time.AddYears(-1);
			DateTime s_time                 = new DateTime(now_time.Year, 1, 1, 0, 0, 0);
			DateTime e_time                 = s_time.AddYears(1);
			e_time                          = e_time.AddSeconds(-1);
			dateTimePicker1.Value           = s_time;
			dateTimePicker2.Value           = e_time;
		}

		private void button8_Click(object sender, RoutedEventArgs e)
		{
            // устанавливаем время для выбора на дату в архиве, текущий год
            DateTime now_time               = DateTime.Today;
            DateTime s_time                 = new DateTime(now_time.Year, 1, 1, 0, 0, 0);
            DateTime e_time                 = s_time.AddYears(1);
            e_time                          = e_time.AddSeconds(-1);
            dateTimePicker1.Value           = s_time;
            dateTimePicker2.Value           = e_time;
        }

        /// <summary>
        /// Drops any typed text that is not a single digit; marking the event handled keeps it out
        /// of the box.
        /// </summary>
        private void TextBox_period_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("^[0-9]$");
            Match match = regex.Match(e.Text);
            if (!match.Success)
                e.Handled = true;
        }

        /// <summary>
        /// Empty text becomes "1"; text that fails ushort parsing (such as "70000") or parses above
        /// 10000 (such as "12345") becomes "10000". The replacement raises this handler again, but
        /// it then passes, so the cycle ends after one step.
        /// </summary>
        private void TextBox_period_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox.Text.Length == 0)
                textBox.Text = "1";
            else
            {
                ushort value;
                if (!ushort.TryParse(textBox.Text, out value) || value > 10000) textBox.Text = "10000";
            }
        }

        private void AddDataBut_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button keeps a second RunWorkerAsync from starting while the worker is
            // busy; the completed handler enables it again.
            AddDataBut.IsEnabled            = false;
            AddProgressBar.Visibility       = System.Windows.Visibility.Visible;
            AddProgressBar.Value            = 0;

            add_worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread in two passes over MainDevList: merge arc_dg_list into
        /// dev_dg_list with progress reports, then rebuild each channel's one_chan_list from the
        /// merged list.
        /// </summary>
        void add_worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Total archive records across devices, the base for percent progress.
            int total_count = 0;
            int n           = 0;

            foreach (var i in MainWindow.MainDevList)
            {
                total_count += i.arc_dg_list.Count();
            }

            foreach (DevProps i in MainWindow.MainDevList)
            {
                // устройству добавились новые данные
                if (i.arc_dg_list.Count > 0)
                {
                    // добавляем новые данные в список labels и metrobox
                    foreach (dev_data_struct j in i.arc_dg_list)
                    {
                        // A record is added only when no record in dev_dg_list has the same
                        // DateTime_val; records added earlier in this loop are compared too, so
                        // repeated timestamps within the archive list keep only the first.
                        bool is_new = true;
                        foreach (dev_data_struct m in i.dev_dg_list)
                        {
                            // если в новых есть такая метка времени то не добавляем в общий лист
                            if (j.DateTime_val == m.DateTime_val)
                            {
                                is_new = false;
                            }
                        }
                        if (is_new) i.dev_dg_list.Add(j);

                        // просчитываем прогресс выполнения и шлем сообщение
                        n++;
                        // Percent done, for example 100 of 400 records gives 100 / 4 = 25.
                        add_worker.ReportProgress((int)(n / (total_count / 100f)));
                    }
                    // еще раз сортируем
                    i.dev_dg_list.Sort(MyCommonFunc.ddsCompareByTime);
                }
            }

            // The rebuild pass that follows reports no further progress.
            add_worker.ReportProgress(100);
            // формируем из списка списки one_chan_list для каждого 
            // канала для построения графиков из новых данных
            // и сразу наполняем их данными

            foreach (DevProps i in MainWindow.MainDevList)
            {
                // Devices with an empty dev_dg_list keep their existing channel series.
                if(i.dev_dg_list.Count > 0)
                {
                    // создаем списки One_chan_list для каждого канала для общих данных 
                    for (int k = 0; k < i.channels; k++)
                        i.one_chan_list[k].Clear();

                    // первоначальное время
                    DateTime last_added_time    = i.dev_dg_list.ElementAt(0).DateTime_val; // первоначальное время

                    // The first record compares with its own time, so no gap marker precedes it.
                    foreach (dev_data_struct j in i.dev_dg_list)
                    {
                        for (int k = 0; k < i.channels; k++)
                        {
                            // если время между собранными данными больше интервала 
                            // то добавляем точку в конец интервала для разрыва графика
                            if((j.DateTime_val - last_added_time).TotalMilliseconds > j.period)
                            {
                                i.one_chan_list[k].Add(new one_chan_data_struct(
                                    last_added_time.AddMilliseconds(j.period), float.NegativeInfinity));
                            }
                            // и добавляем новую точку в massive
                            i.one_chan_list[k].Add(new one_chan_data_struct(j.DateTime_val, j.val_Array_float[k]));
                        }
                        // Updated only after all channels are handled, so each channel compares
                        // against the same previous time.
                        last_added_time = j.DateTime_val;
                    }

                    // посление точка
                    for (int k = 0; k < i.channels; k++)
                    {
                        // Each channel ends with a float.NegativeInfinity point 1 ms after the
                        // last record.
                        i.one_chan_list[k].Add(new one_chan_data_struct(last_added_time.AddMilliseconds(1), 
                                                                                float.NegativeInfinity));
                    }
                }
            }
        }

        /// <summary>
        /// Raised on the thread that started the worker, so the progress bar can be set directly.
        /// </summary>
        void add_worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            AddProgressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Redraws each device's table and chart from the rebuilt lists, then closes the window,
        /// which runs Window_Closed and frees the archive panels from their tabs.
        /// </summary>
        void add_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            AddDataBut.IsEnabled                = true;
            AddProgressBar.Visibility           = System.Windows.Visibility.Collapsed;
            foreach (DevProps i in MainWindow.MainDevList)
            {
                // перересовываем таблицу на базе dev_dg_list
                i.my_table.data_grid1.Items.Refresh();
                // перерисовываем графики
                i.my_chart.Plot1.InvalidatePlot(true);
            }
            this.Close();
        }

    }
}
