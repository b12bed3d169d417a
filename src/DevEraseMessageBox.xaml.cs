using System.Windows;

namespace mn2
{
    /// <summary>
    /// Asks to confirm removing devices, with a check box for deleting their database files too.
    /// </summary>
    public partial class DevEraseMessageBox : Window
    {
        public bool result = false;

        public DevEraseMessageBox(string question, string checkBoxCaption)
        {
            InitializeComponent();
            textBlock1.Text = question;
            checkBox1.Content = checkBoxCaption;
            checkBox1.IsChecked = false;
        }

        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            result = true;
            Close();
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            result = false;
            Close();
        }
    }
}
