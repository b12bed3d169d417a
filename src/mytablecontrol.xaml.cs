/*
 * Hosts a data grid with toolbar actions: print preview, clipboard copy, Excel export, and two
 * toggle buttons that show or hide columns by their header text. The device properties passed to
 * the constructor decide whether the toggles are offered. They are also handed to the print
 * preview together with the toggles' current states.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace mn2
{
    /// <summary>
    /// Логика взаимодействия для MyTableControl.xaml
    /// </summary>
    public partial class MyTableControl : UserControl
    {
        DevProps source_dp;
        public MyTableControl(DevProps _source_dp)
        {
            InitializeComponent();

            source_dp = _source_dp;

            // For VAC_FLOAT devices the toggles and their separator are removed and left
            // unchecked; for every other type both toggles start checked.
            if (source_dp.dev_type == DEV_TYPE.VAC_FLOAT)
            {
                separat.Visibility = Visibility.Collapsed;
                button_SP.Visibility = Visibility.Collapsed;
                button_P.Visibility = Visibility.Collapsed;

                button_SP.IsChecked = false;
                button_P.IsChecked = false;
            }
            else
            {
                button_SP.IsChecked = true;
                button_P.IsChecked = true;
            }
        }

        private void button_print_Click(object sender, RoutedEventArgs e)
        {
            // An empty grid only shows a warning; otherwise the preview runs modally and is closed
            // once ShowDialog returns.
            if (data_grid1.Items.Count == 0)
            {
                MessageBox.Show("В таблице нет данных. Печать невозможна.", 
                    "Внимание!");
            }
            else
            {
                // запускаем окно просмотра информации для печати
                dg_print_preview preview =
                    new dg_print_preview(data_grid1, source_dp, button_SP.IsChecked.Value, 
                        button_P.IsChecked.Value);
                preview.ShowDialog();
                preview.Close();
            }
        }

        private void button_copy_Click(object sender, RoutedEventArgs e)
        {
            // Runs the standard Copy command against the grid, which copies its selected content
            // to the clipboard.
            ApplicationCommands.Copy.Execute(null, data_grid1);
        }

        private void button_excel_Click(object sender, RoutedEventArgs e)
        {
            DataGridExcelTools.ExportToExcel(data_grid1);
        }

        private void button_SP_Checked(object sender, RoutedEventArgs e)
        {
            // Matching is by substring, so any header containing SP is affected. Every column is
            // cast to DataGridTextColumn, so the grid is expected to hold only text columns.
            foreach (DataGridTextColumn column in data_grid1.Columns)
            {
                if (column.Header.ToString().Contains("SP"))
                    column.Visibility = Visibility.Visible;
            }
        }

        private void button_SP_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (DataGridTextColumn column in data_grid1.Columns)
            {
                if (column.Header.ToString().Contains("SP"))
                    column.Visibility = Visibility.Collapsed;
            }
        }

        private void button_P_Checked(object sender, RoutedEventArgs e)
        {
            foreach (DataGridTextColumn column in data_grid1.Columns)
            {
                if (column.Header.ToString().Contains("(P)"))
                    column.Visibility = Visibility.Visible;
            }
        }

        private void button_P_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (DataGridTextColumn column in data_grid1.Columns)
            {
                if (column.Header.ToString().Contains("(P)"))
                    column.Visibility = Visibility.Collapsed;
            }
        }
    }
}
