/*
 * A movable window that shows one channel value of a device, either as plain text or on one of two
 * dashboard gauges, depending on block_type. A new block is made with the one-argument
 * constructor, which opens the pic_u_props dialog; that dialog writes device, channel, value kind,
 * name, colours and range into the public fields and, on OK, set_all binds the display. The
 * seven-argument constructor only stores saved settings, so the caller sets the colours and calls
 * set_all before any value appears. set_all binds the text block and both gauges to the Text of a
 * text block inside the MyChanBlock at curr_chan1 in the device's data control.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace mn2 {

    [Serializable]

    public partial class PicWindowsTB : System.Windows.Window {

        /// <summary>
        /// Chooses which MyChanBlock text block set_all binds to: 0 is data_tb, 1 is data_SP_tb and
        /// 2 is data_P_tb; any other value leaves the bindings without a source.
        /// </summary>
        public int curr_type1;
        /// <summary>
        /// Index into stack1.Children of the device's data control; the child at this index must be
        /// a MyChanBlock for set_all to find its text blocks.
        /// </summary>
        public int curr_chan1;
        /// <summary>
        /// Set to true only by the one-argument constructor, and only when its dialog ended with
        /// OK.
        /// </summary>
        public bool isOK1 = false;
        public string name1;
        public DevProps c_dp;
        /// <summary>
        /// Applied by set_all; the dialog's colour pickers also change these and the visible
        /// brushes at once.
        /// </summary>
        public System.Windows.Media.Color backColor;
        public System.Windows.Media.Color textColor;

        /// <summary>
        /// Range given to both gauges by set_all; the dialog clamps typed values to -31999..31999.
        /// </summary>
        public float maxT;
        public float minT;
        /// <summary>
        /// 0 shows the vb_text box, 1 shows vb_termo, and any other value shows vb_circ.
        /// </summary>
        public int block_type;        

        public PicWindowsTB(DevProps dpTmp,  
            int _curr_type,
            int _curr_chan,
            string _name,
            int _type,
            float _min,
            float _max) {
            InitializeComponent();
            block_type = _type;
            type_hides();
            c_dp = dpTmp;
            name1 = _name;
            curr_type1 = _curr_type;
            curr_chan1 = _curr_chan;
            maxT = _max;
            minT = _min;
        }

        public void set_all() {
            // Clears any earlier binding on tb so that running this again after the properties
            // dialog rebinds to the newly chosen source.
            System.Windows.Data.BindingOperations.ClearAllBindings(tb);
            System.Windows.Data.Binding ax1 = new System.Windows.Data.Binding();
            System.Windows.Data.Binding ax2 = new System.Windows.Data.Binding();
            System.Windows.Data.Binding ax3 = new System.Windows.Data.Binding();
            // All three bindings share one source and the path "Text", so the text and both gauges
            // follow the same value. For example, curr_type1 = 1 binds to data_SP_tb with the
            // device's MeasUnits, while 2 binds to data_P_tb and shows "%".
            if (curr_type1 == 0) {
                ax1.Source = (c_dp.my_cur_data_control.stack1.Children[curr_chan1] as MyChanBlock).data_tb;
                ax2.Source = (c_dp.my_cur_data_control.stack1.Children[curr_chan1] as MyChanBlock).data_tb;
                ax3.Source = (c_dp.my_cur_data_control.stack1.Children[curr_chan1] as MyChanBlock).data_tb;
                tb_units.Text = c_dp.MeasUnits;
            } else if (curr_type1 == 1) {
                ax1.Source = (c_dp.my_cur_data_control.stack1.Children[curr_chan1] as MyChanBlock).data_SP_tb;
                ax2.Source = (c_dp.my_cur_data_control.stack1.Children[curr_chan1] as MyChanBlock).data_SP_tb;
                ax3.Source = (c_dp.my_cur_data_control.stack1.Children[curr_chan1] as MyChanBlock).data_SP_tb;
                tb_units.Text = c_dp.MeasUnits;
            } else if (curr_type1 == 2) {
                ax1.Source = (c_dp.my_cur_data_control.stack1.Children[curr_chan1] as MyChanBlock).data_P_tb;
                ax2.Source = (c_dp.my_cur_data_control.stack1.Children[curr_chan1] as MyChanBlock).data_P_tb;
                ax3.Source = (c_dp.my_cur_data_control.stack1.Children[curr_chan1] as MyChanBlock).data_P_tb;
                tb_units.Text = "%";
            }
            ax1.Path = new PropertyPath("Text");
            tb.SetBinding(TextBlock.TextProperty, ax1);
            ax2.Path = new PropertyPath("Text");
            ax3.Path = new PropertyPath("Text");
            w_term.SetBinding(Codeplex.Dashboarding.Dashboard.ValueProperty, ax2);
            c_term.SetBinding(Codeplex.Dashboarding.Dashboard.ValueProperty, ax3);
            tb_name.Text = name1;
            // For a new block of type 1 or 2, backColor has alpha 0, so this background is fully
            // transparent.
            Background = new SolidColorBrush(backColor);
            tb_name.Foreground = new SolidColorBrush(textColor);
            tb_units.Foreground = new SolidColorBrush(textColor);
            tb.Foreground = new SolidColorBrush(textColor);
            w_term.ValueTextColor = textColor;
            c_term.ValueTextColor = textColor;
            w_term.Maximum = maxT;
            w_term.Minimum = minT;
            c_term.Maximum = maxT;
            c_term.Minimum = minT;
        }

        /// <summary>
        /// Конструктор для случая создания окна
        /// </summary>
        public PicWindowsTB(int _type) {
            // type_hides runs before the dialog so that showProps sees the right block_type.
            InitializeComponent();
            block_type = _type;
            type_hides();
            // Gauge blocks start with a fully transparent background, and a text block keeps the
            // colour its XAML gives it.
            if (_type == 1 || _type == 2) {
                backColor = System.Windows.Media.Color.FromArgb(0,255,255,255);
            } else backColor = (System.Windows.Media.Color)Background.GetValue(SolidColorBrush.ColorProperty);
            
            // The starting text colour is read from tb's brush so that the dialog's picker opens
            // with it.
            textColor = (System.Windows.Media.Color)tb.Foreground.GetValue(SolidColorBrush.ColorProperty);
            w_term.ValueTextColor = textColor;
            c_term.ValueTextColor = textColor;
            // A default range of -200..1200 is put on both gauges and the fields, so the dialog
            // shows these values.
            w_term.Maximum = 1200;
            w_term.Minimum = -200;
            c_term.Maximum = 1200;
            c_term.Minimum = -200;
            maxT = 1200;
            minT = -200;            
            if (showProps() == false) {                
                isOK1 = false;
            } else isOK1 = true;
        }

        /// <summary>
        /// Uses Hidden rather than Collapsed, so all three boxes keep their layout space.
        /// </summary>
        private void type_hides() {
            if (block_type == 0) {
                vb_text.Visibility = System.Windows.Visibility.Visible;
                vb_termo.Visibility = System.Windows.Visibility.Hidden;
                vb_circ.Visibility = System.Windows.Visibility.Hidden;
            } else if (block_type == 1) {
                vb_text.Visibility = System.Windows.Visibility.Hidden;
                vb_termo.Visibility = System.Windows.Visibility.Visible;
                vb_circ.Visibility = System.Windows.Visibility.Hidden;
            } else {
                vb_text.Visibility = System.Windows.Visibility.Hidden;
                vb_termo.Visibility = System.Windows.Visibility.Hidden;
                vb_circ.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private bool showProps() {
            pic_u_props dialog = new pic_u_props(this);
            // The text display uses no range, so the range fields and their labels are hidden for
            // block_type 0.
            if (block_type == 0) {
                dialog.MinTB.Visibility = System.Windows.Visibility.Hidden;
                dialog.MaxTB.Visibility = System.Windows.Visibility.Hidden;
                dialog.MinTBq.Visibility = System.Windows.Visibility.Hidden;
                dialog.MaxTBq.Visibility = System.Windows.Visibility.Hidden;
            } else {
                dialog.MinTB.Visibility = System.Windows.Visibility.Visible;
                dialog.MaxTB.Visibility = System.Windows.Visibility.Visible;
                dialog.MinTBq.Visibility = System.Windows.Visibility.Visible;
                dialog.MaxTBq.Visibility = System.Windows.Visibility.Visible;
            }
            // ShowDialog returns true only when the dialog's OK handler set DialogResult. On
            // cancel, colours picked in the dialog stay applied, because the picker handlers
            // change this window directly.
            if (dialog.ShowDialog() == true) {                
                set_all();
                return true;
            } else return false;
        }

        private void tb_properties_click(object sender, RoutedEventArgs e) {
            // The result is ignored here because set_all already ran inside showProps on OK.
            showProps();
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            DragMove();
        }

        private void tb_delete_click(object sender, RoutedEventArgs e) {
            // Removed from the shared list before closing, so the list no longer refers to a
            // closed window.
            MainWindow.myScadaWindow.all_pic_window_list.Remove(this);
            Close();
        }

    }
}
