/*
 * A modal dialog that edits one PicWindowsTB through its par reference. The constructor selects
 * the parent's device, refresh_data rebuilds the channel and value-kind lists for it, and then the
 * parent's saved indices, name, colours and range are restored. The range boxes accept only
 * digits, dots and minus signs, and their change handler keeps a single dot and clamps values to
 * ±31999. OK copies everything back into the parent and sets DialogResult true only when a device
 * is current; colour changes go to the parent at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace mn2 {
    /// <summary>
    /// Interaction logic for pic_u_props.xaml
    /// </summary>
    [Serializable]

    public partial class pic_u_props : Window {

        /// <summary>
        /// Set after InitializeComponent, so SP_BoxTextChanged ignores changes made while the XAML
        /// loads, but still before fill_chans_init, so the range values it copies in are checked.
        /// </summary>
        private bool _is_init = false;

        public DevProps curr_dp;

        private PicWindowsTB par;

        public pic_u_props(PicWindowsTB _par) {
            InitializeComponent();
            par = _par;
            _is_init = true;
            fill_chans_init();
        }

        private void dev_select_combo1_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // IsInitialized is the WPF element's own flag, not _is_init; changes raised before the
            // dialog finishes initialising are skipped.
            if (!IsInitialized) return;
            refresh_data();
        }

        private void refresh_data() {
            if (dev_select_combo1.Items.CurrentItem == null) return;
            curr_dp = dev_select_combo1.Items.CurrentItem as DevProps;
            chan_select_combo1.Items.Clear();
            // Entries are labelled from 1, but the selected index is used as is: with 4 channels
            // the list shows four entries, and index 0..3 becomes curr_chan1.
            for (int ch = 0; ch < curr_dp.channels; ch++) {
                chan_select_combo1.Items.Add("Канал " + (ch + 1).ToString());
            }
            // The selected index here becomes curr_type1, which set_all maps to data_tb,
            // data_SP_tb or data_P_tb.
            data_type_combo1.Items.Clear();
            // Only EVLETRA_INT devices offer three value kinds. Any other device lists a single
            // entry at index 0.
            if (curr_dp.dev_type == DEV_TYPE.EVLETRA_INT) {
                data_type_combo1.Items.Add("Температура");
                data_type_combo1.Items.Add("Уставка");
                data_type_combo1.Items.Add("Мощность");
            } else {
                data_type_combo1.Items.Add("Давление");
            }
            // The first channel and type are chosen, so a new block never stores -1; for an
            // existing block fill_chans_init then sets its own.
            chan_select_combo1.SelectedIndex = 0;
            data_type_combo1.SelectedIndex = 0;
        }

        private void fill_chans_init() {
            // The device is selected first because refresh_data reads the current device.
            dev_select_combo1.SelectedItem = par.c_dp;
            refresh_data();
            // These replace the defaults set by refresh_data; for a new block the parent's fields
            // are still 0.
            chan_select_combo1.SelectedIndex = par.curr_chan1;
            data_type_combo1.SelectedIndex = par.curr_type1;
            NameTB.Text = par.name1;
            colorBack.SelectedColor = par.backColor;
            colorText.SelectedColor = par.textColor;
            // Invariant culture writes a dot as the decimal separator, which matches both the key
            // filter and the parse in Button_Click.
            MaxTB.Text = par.maxT.ToString(CultureInfo.InvariantCulture);
            MinTB.Text = par.minT.ToString(CultureInfo.InvariantCulture);


        }


        private void SP_TextBoxPreview(object sender, TextCompositionEventArgs e) {
            // Each text input must be exactly one character, a digit, dot or minus sign; anything
            // else is marked handled and never reaches the box.
            Regex regex = new Regex("^[0-9.-]$");
            Match match = regex.Match(e.Text);
            if (!match.Success) e.Handled = true;
        }

        private void SP_BoxTextChanged(object sender, TextChangedEventArgs e) {
            if (!_is_init) return;
            TextBox tb = sender as TextBox;
            // An emptied box is refilled with "1.0" at once.
            if (tb.Text.Length == 0) tb.Text = "1.0";
            else {
                int dotCount = 0;
                for (int i = 0; i < tb.Text.Length; i++) {
                    if (tb.Text[i] == '.') {
                        if (dotCount > 0) {
                            // Assigning Text raises this handler again, so extra dots go one per
                            // pass: "1.2.3" becomes "1.23".
                            tb.Text = tb.Text.Remove(i, 1);
                            break;
                        }
                        dotCount++;
                    }
                }
                float TmpSPF = 0;
                // Values beyond the range are rewritten, so "40000" becomes "31999.0". Text that
                // does not parse, such as a lone "-", stays as typed.
                if (float.TryParse(tb.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out TmpSPF)) {
                    if (TmpSPF > 31999) {
                        tb.Text = "31999.0";
                        TmpSPF = 31999;
                    } else if (TmpSPF < -31999) {
                        tb.Text = "-31999.0";
                        TmpSPF = -31999;
                    }
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            par.curr_chan1 = chan_select_combo1.SelectedIndex;
            par.curr_type1 = data_type_combo1.SelectedIndex;
            par.c_dp = dev_select_combo1.SelectedItem as DevProps;
            par.name1 = NameTB.Text;
            float f = 0f;
            // Clamped to ±31999 like the text boxes; text that does not parse stores 0, so "abc"
            // gives maxT = 0.
            if (float.TryParse(MaxTB.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) {
                if (f > 31999) {
                    f = 31999;
                }
                else if (f < -31999) {
                    f = -31999;
                }
                par.maxT = f;
            }
            else par.maxT=0f;
            float f2 = 0f;
            if (float.TryParse(MinTB.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out f2)) {
                if (f2 > 31999) {
                    f2 = 31999;
                }
                else if (f2 < -31999) {
                    f2 = -31999;
                }
                par.minT = f2;
            }
            else par.minT = 0f;
            // Without a current device, ShowDialog returns false and set_all is skipped, although
            // the parent's fields above are already overwritten.
            if (dev_select_combo1.Items.CurrentItem != null) DialogResult = true;
            Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e) {
            // Colours picked before cancelling are already on the parent and are not restored.
            DialogResult = false;
            Close();
        }

        private void colorBackSelectChange(object sender, RoutedPropertyChangedEventArgs<Color?> e) {
            // The background is shown on the parent at once and stored in backColor for set_all.
            par.Background = new SolidColorBrush(colorBack.SelectedColor.Value);
            par.backColor = colorBack.SelectedColor.Value;
        }

        private void colorTextSelectChange(object sender, RoutedPropertyChangedEventArgs<Color?> e) {
            // The new colour goes to each text element and both gauges of the parent, so the
            // change shows at once.
            par.tb.Foreground = new SolidColorBrush(colorText.SelectedColor.Value);
            par.tb_units.Foreground = new SolidColorBrush(colorText.SelectedColor.Value);
            par.tb_name.Foreground = new SolidColorBrush(colorText.SelectedColor.Value);
            par.textColor = colorText.SelectedColor.Value;
            par.w_term.ValueTextColor = colorText.SelectedColor.Value;
            par.c_term.ValueTextColor = colorText.SelectedColor.Value;
        }
    }

}
