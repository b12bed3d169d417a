/*
 * Edits the window background choice, either a colour or a picture, kept in the application
 * settings. The constructor loads the stored type, colour and picture path into the controls. Each
 * handler writes its change back and saves the settings at once, so the OK button only closes the
 * window.
 */
using System.Windows;
using Microsoft.Win32;

namespace mn2
{
    public partial class PicBackMenu : Window
    {
        public PicBackMenu()
        {
            InitializeComponent();

            // PicBackType 0 means colour; any other value is treated as picture and enables only
            // the picture controls.
            if (mn2.Properties.Settings.Default.PicBackType == 0)
            {
                ColRadio.IsChecked = true;
                PicRadio.IsChecked = false;
                pic_stack.IsEnabled = false;
                col_stack.IsEnabled = true;
            }
            else
            {
                ColRadio.IsChecked = false;
                PicRadio.IsChecked = true;
                pic_stack.IsEnabled = true;
                col_stack.IsEnabled = false;
            }

            // The colour is kept as four separate A, R, G and B settings and is recombined here.
            ClrPcker_Background.SelectedColor = System.Windows.Media.Color.FromArgb(
                mn2.Properties.Settings.Default.back_colA,
                mn2.Properties.Settings.Default.back_colR,
                mn2.Properties.Settings.Default.back_colG,
                mn2.Properties.Settings.Default.back_colB);

            path_tb.Text = mn2.Properties.Settings.Default.BackPicPath;
        }

        /// <summary>
        /// Choosing colour enables only the colour controls and saves the choice at once.
        /// </summary>
        private void ColRadio_Click(object sender, RoutedEventArgs e)
        {
            mn2.Properties.Settings.Default.PicBackType = 0;
            pic_stack.IsEnabled = false;
            col_stack.IsEnabled = true;

            mn2.Properties.Settings.Default.Save();
        }

        private void PicRadio_Click(object sender, RoutedEventArgs e)
        {
            mn2.Properties.Settings.Default.PicBackType = 1;
            mn2.Properties.Settings.Default.Save();
            pic_stack.IsEnabled = true;
            col_stack.IsEnabled = false;
        }

        private void ButtonBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.FileName = "";
            // ShowDialog returns true only when a file was chosen; cancelling leaves the stored
            // path and text box unchanged.
            if (dialog.ShowDialog() == true)
            {
                mn2.Properties.Settings.Default.BackPicPath = dialog.FileName;
                path_tb.Text = dialog.FileName;

                mn2.Properties.Settings.Default.Save();
            }
        }

        private void OkButClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ClrPcker_Background_SelectedColorChanged(object sender,
            RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            // Each channel is copied into its own setting before a single Save writes them
            // together.
            mn2.Properties.Settings.Default.back_colA =
                ClrPcker_Background.SelectedColor.Value.A;
            mn2.Properties.Settings.Default.back_colR =
                ClrPcker_Background.SelectedColor.Value.R;
            mn2.Properties.Settings.Default.back_colG =
                ClrPcker_Background.SelectedColor.Value.G;
            mn2.Properties.Settings.Default.back_colB =
                ClrPcker_Background.SelectedColor.Value.B;

            mn2.Properties.Settings.Default.Save();
        }
    }
}
