/*
 * Edits persisted application settings: polling period, maximum failed reads, data folder and a
 * database-enabled flag. fill_data copies the settings into the controls on opening and after a
 * reset. button1_Click reads them back and makes the folder end with a backslash. Only after the
 * user confirms a changed folder does it store the folder, create it, have every device in
 * MainWindow.MainDevList rebuild its file names, and save the device list. It then saves the
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace mn2
{
    using System.IO;
    /// <summary>
    /// Логика взаимодействия для SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
            fill_data();
        }

        public void fill_data()
        {
            textBox1.Text = Properties.Settings.Default.Asking_period.ToString();
            textBox2.Text = Properties.Settings.Default.Fail_max_read.ToString();
            textBox_db.Text = Properties.Settings.Default.db_path_str.ToString();
            if (Properties.Settings.Default.db_en) db_en_checkbox.IsChecked = true;
            else db_en_checkbox.IsChecked = false;

        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {

            // Int32.Parse throws on non-digit text. The digit filter and textBox1_TextChanged keep
            // the boxes they handle to digits, with empty or zero text replaced by 1.
            Properties.Settings.Default.Asking_period = Int32.Parse(textBox1.Text);
            Properties.Settings.Default.Fail_max_read = Int32.Parse(textBox2.Text);

            // Text of three characters or fewer, such as an empty box or a drive root like "C:\",
            // falls back to EvletraData under the user's Documents.
            if (textBox_db.Text.Length <= 3)
            {
                textBox_db.Text = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                textBox_db.Text += @"\Documents\EvletraData\";
            }

            else
            {
                // Removing all but the last character leaves only the final one. For example,
                // "D:\data" leaves "a", so a backslash is appended, giving "D:\data\".
                string str = textBox_db.Text;
                int length = textBox_db.Text.Length;
                str = str.Remove(0, length - 1);
                if (str != @"\") textBox_db.Text += @"\";
            }

            // The comparison runs after normalizing, so "D:\data" and a stored "D:\data\" count as
            // the same path and no prompt is shown.
            if (Properties.Settings.Default.db_path_str != textBox_db.Text)
            {
                if (MessageBox.Show("Вы уверены что хотите изменить путь для данных?", "Внимание!", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Properties.Settings.Default.db_path_str = textBox_db.Text;
                    var folder = Properties.Settings.Default.db_path_str ?? "";

                    // The folder exists before the device file names are rebuilt to point into it.
                    if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                    foreach (DevProps dp in MainWindow.MainDevList)
                    {
                        dp.recreate_db_filenames();
                    }

                    MainWindow.SaveData(MainWindow.listfilename);
                }
            }

            if (db_en_checkbox.IsChecked == true) Properties.Settings.Default.db_en = true;
            else Properties.Settings.Default.db_en = false;

            // Writes every change above to the settings store before the window closes.
            Properties.Settings.Default.Save();
            Close();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            // Reset restores the defaults, then the folder is set to the Documents path, saved and
            // shown again.
            Properties.Settings.Default.Reset();
            Properties.Settings.Default.db_path_str = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            Properties.Settings.Default.db_path_str += @"\Documents\EvletraData\";
            Properties.Settings.Default.Save();
            fill_data();
        }

        private void textBox1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Passes only a single digit per typed composition.
            Regex regex = new Regex(@"^[0-9]$");
            Match match = regex.Match(e.Text);
            if (!match.Success) e.Handled = true;
        }

        private void w_closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
        }

        /// <summary>
        /// Both polling fields refuse empty and zero, turning them into 1; text that does not parse
        /// as UInt16 (above 65535, or pasted non-digits) is refused the same way.
        /// </summary>
        private void textBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb.Text.Length == 0) tb.Text = "1";
            else
            {
                UInt16 val;
                if (!UInt16.TryParse(tb.Text, out val) || val == 0) tb.Text = "1";
            }
        }

        private void Browse_Button_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens at the current folder when it exists. The trailing backslash
            // matches the form button1_Click stores.
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();

            if (Directory.Exists(textBox_db.Text)) fbd.SelectedPath = textBox_db.Text;

            System.Windows.Forms.DialogResult result = fbd.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                textBox_db.Text = fbd.SelectedPath + @"\";
            }
        }
    }
}
