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
            if (data_grid1.Items.Count == 0)
            {
                MessageBox.Show("В таблице нет данных. Печать невозможна.", 
                    "Внимание!");
            }
            else
            {
                // запускаем окно просмотра информации для печати
                dg_print_preview dg_print_x =
                    new dg_print_preview(data_grid1, source_dp, button_SP.IsChecked.Value, 
                        button_P.IsChecked.Value);
                dg_print_x.ShowDialog();
                dg_print_x.Close();
            }
        }

        private void button_copy_Click(object sender, RoutedEventArgs e)
        {
            ApplicationCommands.Copy.Execute(null, data_grid1);
        }

        private void button_excel_Click(object sender, RoutedEventArgs e)
        {
            DataGridExcelTools.ExportToExcel(data_grid1);
        }

        private void button_SP_Checked(object sender, RoutedEventArgs e)
        {
            foreach (DataGridTextColumn each1 in data_grid1.Columns)
            {
                if (each1.Header.ToString().Contains("SP"))
                    each1.Visibility = Visibility.Visible;
            }
        }

        private void button_SP_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (DataGridTextColumn each1 in data_grid1.Columns)
            {
                if (each1.Header.ToString().Contains("SP"))
                    each1.Visibility = Visibility.Collapsed;
            }
        }

        private void button_P_Checked(object sender, RoutedEventArgs e)
        {
            foreach (DataGridTextColumn each1 in data_grid1.Columns)
            {
                if (each1.Header.ToString().Contains("(P)"))
                    each1.Visibility = Visibility.Visible;
            }
        }

        private void button_P_Unchecked(object sender, RoutedEventArgs e)
        {
            foreach (DataGridTextColumn each1 in data_grid1.Columns)
            {
                if (each1.Header.ToString().Contains("(P)"))
                    each1.Visibility = Visibility.Collapsed;
            }
        }
    }
}
