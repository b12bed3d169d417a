using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace mn2
{
    /// <summary>
    /// The table and archive "Excel" buttons: the grid is saved as a ';'-separated CSV file that
    /// Excel opens.
    /// </summary>
    public static class DataGridExcelTools
    {
        /// <summary>
        /// Asks for a file and writes the visible columns, in their shown order: the headers, then
        /// one line per item with the text each cell shows. UTF-8 with BOM, so Excel reads the
        /// Cyrillic text.
        /// </summary>
        public static void ExportToExcel(DataGrid dg)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.Filter = "CSV (разделитель - точка с запятой) (*.csv)|*.csv";
            sfd.DefaultExt = ".csv";
            if (sfd.ShowDialog() != true) return;

            List<DataGridColumn> cols = dg.Columns
                .Where(c => c.Visibility == Visibility.Visible)
                .OrderBy(c => c.DisplayIndex)
                .ToList();

            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Join(";", cols.Select(c => csv_field(c.Header))));
            foreach (object item in dg.Items)
            {
                if (item == System.Windows.Data.CollectionView.NewItemPlaceholder) continue;
                // The same content the grid copies with Ctrl+C; it does not need the row on screen.
                sb.AppendLine(string.Join(";", cols.Select(c => csv_field(c.OnCopyingCellClipboardContent(item)))));
            }

            try
            {
                File.WriteAllText(sfd.FileName, sb.ToString(), new UTF8Encoding(true));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private static string csv_field(object val)
        {
            string s = (val == null) ? "" : val.ToString();
            if (s.IndexOfAny(new char[] { ';', '"', '\r', '\n' }) >= 0)
                s = "\"" + s.Replace("\"", "\"\"") + "\"";
            return s;
        }
    }
}
