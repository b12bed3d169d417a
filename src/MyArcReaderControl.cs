/*
 * Archive table view over arc_data_grid, with toolbar actions to print, copy, export to Excel,
 * toggle listBox1, and start or stop archive reading through source_dp.
 */
namespace mn2
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class MyArcReaderControl : UserControl
    {
        private DevProps source_dp;

        public MyArcReaderControl(DevProps _dp)
        {
            source_dp=_dp;
            InitializeComponent();
        }

        private void button_print_Click(object sender, RoutedEventArgs e)
        {
            // An empty grid is refused with a warning instead of opening a blank preview.
            if (arc_data_grid.Items.Count == 0)
            {
                MessageBox.Show("В таблице нет данных. Печать невозможна.", "Внимание!");
                return;
            }
            else
            {
                // The preview is built over the live grid and source_dp. ShowDialog blocks until
                // the user closes it.
                dg_print_preview preview = new dg_print_preview(this.arc_data_grid, source_dp, true, true);

                preview.ShowDialog();
                preview.Close();
            }
        }

        private void button_copy_Click(object sender, RoutedEventArgs e)
        {
            ApplicationCommands.Copy.Execute(null, arc_data_grid);
        }

        private void button_excel_Click(object sender, RoutedEventArgs e)
        {
            DataGridExcelTools.ExportToExcel(this.arc_data_grid);
        }

        private void arc_stop_but_Click(object sender, RoutedEventArgs e)
        {
            // One button does both jobs: it stops reading if arc_is_reading is true, and otherwise
            // starts a read.
            if (source_dp.arc_is_reading) source_dp.StopReadingArc_by_but();
            else source_dp.StartArcReading();
        }

        private void show_list1_but_Click(object sender, RoutedEventArgs e)
        {
            if(!listBox1.IsVisible)listBox1.Visibility=System.Windows.Visibility.Visible;
            else listBox1.Visibility = System.Windows.Visibility.Collapsed;
        }



    }
 }
