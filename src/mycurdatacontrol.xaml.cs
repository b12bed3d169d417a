/*
 * Shows the two status texts only while expanded: both start hidden, and the handlers named
 * expanded and collapsed switch them together.
 */
using System.Windows;
using System.Windows.Controls;

namespace mn2
{
    public partial class MyCurDataControl : UserControl
    {
        public MyCurDataControl()
        {
            InitializeComponent();

            // располагаем текст-статус сжатого состояния должным образом
            status_text1.Visibility = Visibility.Hidden;
            status_text2.Visibility = Visibility.Hidden;
        }

        private void expanded(object sender, RoutedEventArgs e)
        {
            status_text1.Visibility = Visibility.Visible;
            status_text2.Visibility = Visibility.Visible;
        }

        private void collapsed(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed keeps the texts' layout space, so hiding them does not
            // reflow the control.
            status_text1.Visibility = Visibility.Hidden;
            status_text2.Visibility = Visibility.Hidden;
        }
    }
}
