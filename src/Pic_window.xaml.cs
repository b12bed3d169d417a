/*
 * Shows a picture window whose background is either an image file or a solid colour taken from
 * application settings. It also lets the user drag PicWindowsUserTB elements around canv1 and
 * keeps a list of separate PicWindowsTB windows placed over it. Elements report mouse-down and
 * mouse-up through user1MBD and user1MBU, and the canvas mouse handlers move the grabbed element
 * while _is_down is set. The shared startPoint field holds the last right-click position used to
 * place new PicWindowsTB windows, and it is also overwritten during drags. The child windows are
 * hidden, shown, closed and cleared together with this window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using System.IO.Ports;
using System.Windows.Threading;

namespace mn2
{
    public partial class Pic_window : Window
    {
        /// <summary>
        /// Last right-click point on canv1, which the add handlers use as Left/Top of a new window;
        /// drag handlers also overwrite it, so a later add uses whatever point was stored last.
        /// </summary>
        Point startPoint;
        /// <summary>
        /// Mouse offset inside the grabbed element, subtracted during drags so the element keeps
        /// its grab point instead of jumping its corner to the cursor.
        /// </summary>
        Point shiftPoint;

        PicWindowsUserTB curr_elem;
        /// <summary>
        /// Set by user1MBD and cleared on button-up; while it is true, mouse moves reposition
        /// curr_elem.
        /// </summary>
        bool _is_down = false;

        /// <summary>
        /// PicWindowsTB windows created from the add menus; they are hidden, re-shown, closed and
        /// cleared together with this window.
        /// </summary>
        public List<PicWindowsTB> all_pic_window_list = new List<PicWindowsTB>();

        public Pic_window()
        {
            InitializeComponent();
            fill_all();
        }

        /// <summary>
        /// PicBackType 1 shows back_image and hides back_canv, and any other value shows back_canv
        /// filled with the stored ARGB colour. Runs from the constructor and again after
        /// PicBackMenu closes, so changes appear at once.
        /// </summary>
        private void fill_all()
        {
            if (Properties.Settings.Default.PicBackType == 1)
            {
                back_image.Visibility = System.Windows.Visibility.Visible;
                back_canv.Visibility = System.Windows.Visibility.Hidden;
                // A missing file or a conversion error leaves whatever image was already set,
                // because the exception is swallowed.
                try
                {
                    if (File.Exists(Properties.Settings.Default.BackPicPath))
                    {
                        ImageSourceConverter ic = new ImageSourceConverter();
                        back_image.SetValue(Image.SourceProperty, ic.ConvertFromString(Properties.Settings.Default.BackPicPath));
                    }
                }
                catch (Exception)
                {

                }
            }
            else
            {
                back_image.Visibility = System.Windows.Visibility.Hidden;
                back_canv.Visibility = System.Windows.Visibility.Visible;
                back_canv.Background = new SolidColorBrush(Color.FromArgb(Properties.Settings.Default.back_colA, Properties.Settings.Default.back_colR, Properties.Settings.Default.back_colG, Properties.Settings.Default.back_colB));
            }
        }

        private void CanvRightButDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(canv1);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            PicBackMenu mn1 = new PicBackMenu();
            // ShowDialog blocks until the menu closes, so the following fill_all reads the updated
            // settings.
            mn1.ShowDialog();
            fill_all();
        }

        /// <summary>
        /// Called by an element on mouse-down. Example: the cursor at (200,100) in this window and
        /// at (10,5) inside the element gives shiftPoint (10,5), so later moves place the element's
        /// top-left at the cursor minus (10,5).
        /// </summary>
        public void user1MBD(PicWindowsUserTB _elem)
        {
            curr_elem = _elem;
            startPoint = Mouse.GetPosition(this);
            shiftPoint = Mouse.GetPosition(_elem);
            _is_down = true;
        }
        public void user1MBU(PicWindowsUserTB _elem)
        {
            _is_down = false;
        }
        private void CanvMouseMove(object sender, MouseEventArgs e)
        {
            // The foreach casts every child of canv1 to PicWindowsUserTB, so the canvas must hold
            // only that type; each child gets checkResize on every move, whether or not a drag is
            // running.
            foreach (PicWindowsUserTB fe in canv1.Children)
            {
                fe.checkResize();
            }

            if (_is_down)
            {
                startPoint = e.GetPosition(this);
     
                startPoint.X = startPoint.X - shiftPoint.X;
                startPoint.Y = startPoint.Y - shiftPoint.Y;
                Canvas.SetTop(curr_elem, startPoint.Y);
                Canvas.SetLeft(curr_elem, startPoint.X);
            }
        }



        /// <summary>
        /// Applies the final position once more on release and ends the drag, so the element lands
        /// where the button was let go even without a last move event.
        /// </summary>
        private void CanvMouseLBU(object sender, MouseButtonEventArgs e)
        {
            if (_is_down)
            {
                _is_down = false;
                startPoint = e.GetPosition(this);

                startPoint.X = startPoint.X - shiftPoint.X;
                startPoint.Y = startPoint.Y - shiftPoint.Y;
                Canvas.SetTop(curr_elem, startPoint.Y);
                Canvas.SetLeft(curr_elem, startPoint.X);
            }
        }

        /// <summary>
        /// Hides rather than closes, so the child windows and the list survive and MyShow can bring
        /// them back.
        /// </summary>
        private void closu_but_click(object sender, RoutedEventArgs e)
        {
            foreach (PicWindowsTB pwt in all_pic_window_list)
            {
                pwt.Hide();
            }
            Hide();
        }

        /// <summary>
        /// When this window really closes, every child window is closed with it.
        /// </summary>
        private void wnd_closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            foreach (PicWindowsTB pwt in all_pic_window_list)
            {
                pwt.Close();
            }
        }

        /// <summary>
        /// Show comes first because WPF refuses a never-shown window as Owner; each child is then
        /// re-owned and shown.
        /// </summary>
        public void MyShow()
        {
            this.Show();
            foreach (PicWindowsTB pwt in all_pic_window_list)
            {
                pwt.Owner = this;
                pwt.Show();
            }
        }

        /// <summary>
        /// Closes every child window, empties the list and then calls MainWindow.my_scada_save.
        /// </summary>
        private void Delete_all_Button_Click(object sender, RoutedEventArgs e)
        {
            foreach (PicWindowsTB pwt in all_pic_window_list)
            {
                pwt.Close();
            }
            all_pic_window_list.Clear();
            MainWindow.my_scada_save();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When isOK1 is false the new window is closed and not kept; otherwise it is owned by this
        /// window, placed at startPoint, shown and listed. The three add handlers differ only in
        /// the constructor argument 0, 1 or 2.
        /// </summary>
        private void tb_Click(object sender, RoutedEventArgs e)
        {
            PicWindowsTB pwtb = new PicWindowsTB(0);
            if (pwtb.isOK1)
            {
                pwtb.Owner = this;
                pwtb.Left = startPoint.X;
                pwtb.Top = startPoint.Y;
                pwtb.Show();
                all_pic_window_list.Add(pwtb);
            }
            else pwtb.Close();
        }

        private void add_vert_t_click(object sender, RoutedEventArgs e)
        {            
            PicWindowsTB pwtb = new PicWindowsTB(1);
            if (pwtb.isOK1)
            {
                pwtb.Owner = this;
                pwtb.Left = startPoint.X;
                pwtb.Top = startPoint.Y;
                pwtb.Show();
                all_pic_window_list.Add(pwtb);
            }
            else pwtb.Close();
        }

        private void add_circ_t_click(object sender, RoutedEventArgs e)
        {
            PicWindowsTB pwtb = new PicWindowsTB(2);
            if (pwtb.isOK1)
            {
                pwtb.Owner = this;
                pwtb.Left = startPoint.X;
                pwtb.Top = startPoint.Y;
                pwtb.Show();
                all_pic_window_list.Add(pwtb);
            }
            else pwtb.Close();
        }
    }
}
