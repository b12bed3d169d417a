/*
 * A user control placed in a Pic_window that passes left-button presses and releases on its grid
 * to the parent's user1MBD and user1MBU, each time handing itself as the argument. Presses are not
 * passed on while the pointer is over the control's border, which the border's enter and leave
 * handlers track.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace mn2 {
    /// <summary>
    /// Interaction logic for PicWindowsUserTB.xaml
    /// </summary>
    public partial class PicWindowsUserTB : UserControl {
        private Pic_window par;

        /// <summary>
        /// True between the border's MouseEnter and MouseLeave, and checked by both grid handlers.
        /// </summary>
        bool bord_enter = false;
        bool is_sizing = false;

        private int sizing_moves = 0;

        public PicWindowsUserTB(Pic_window _par) {
            InitializeComponent();
            par = _par;
        }

        private void tb_properties_click(object sender, RoutedEventArgs e) {
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            
            
            // A press that starts on the border is not passed to the parent.
            if (!bord_enter && !is_sizing) {
                par.user1MBD(this);
            }
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (!bord_enter && !is_sizing) {
                par.user1MBU(this);
            }
        }

        private void Border_MouseEnter(object sender, MouseEventArgs e) {
            bord_enter = true;
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e) {
            bord_enter = false;
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (is_sizing) {
                bord_enter = false;
                is_sizing = false;
            }
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e) {
            if (is_sizing) {
                sizing_moves++;
                tb.Text = sizing_moves.ToString();
            }
        }

        public void checkResize() {
            if (is_sizing) {
                sizing_moves++;
                tb.Text = sizing_moves.ToString();
            }
        }
    }
}
