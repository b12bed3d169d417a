/*
 * Edits a single program step held in curr_prg_struct_x, with text boxes, combo boxes and a check
 * box, for the PrgEdit window that owns it. Each input handler filters typed characters, then
 * parses, scales and clamps the text when focus is lost or Return is pressed, and writes the
 * result into the step. Each handler ends by calling redraw_step, which rebuilds every field from
 * the stored step and repaints the owner's chart. Most numeric values are stored as shorts in
 * tenths and shown divided by 10. The step type chooses which field groups are visible and what
 * the shared hold field means.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Windows.Threading;


namespace mn2
{
    /// <summary>
    /// Логика взаимодействия для PrgStepControl.xaml
    /// </summary>
    public partial class PrgStepControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Owning editor window; this control only uses it to invalidate its draw_c1 element so the
        /// chart follows each edit.
        /// </summary>
        PrgEdit wnd;

        /// <summary>
        /// The step being edited. Every handler writes into it and redraws from it, so it is the
        /// only copy of the values; the on-screen text is rebuilt from it after each change.
        /// </summary>
        public STEP_DATA curr_prg_struct_x;

        /// <summary>
        /// The owner can replace curr_prg_struct_x after construction, but the controls only show
        /// it once redraw_step is called.
        /// </summary>
        public PrgStepControl(PrgEdit _wnd)
        {
            InitializeComponent();

            wnd = _wnd;

            curr_prg_struct_x = new STEP_DATA();
        }

        /// <summary>
        /// Pushes the whole step into the UI: it repaints the chart, sets both combos and every
        /// text box from stored values, then picks visible groups and labels from prg_step_type.
        /// For a type outside 0 to 6 no branch runs and the previous visibility stays.
        /// </summary>
        public void redraw_step()
        {
            wnd.draw_c1.InvalidateVisual();

            // If the index actually changes, WPF raises SelectionChanged.
            // step_type_combo_SelectionChanged then writes the same type back and calls
            // redraw_step once more, which settles because the index no longer changes.
            step_type_combo.SelectedIndex = curr_prg_struct_x.prg_step_type;

            // Kp and Kd are stored in tenths, so a stored 25 is passed on as 2.5. Ki is stored and
            // shown unscaled.
            kp_tb.Text = MyCommonFunc.GetDotFormat(curr_prg_struct_x.prg_kp_num/10.0f);
            ki_tb.Text = curr_prg_struct_x.prg_ki_num.ToString();
            kd_tb.Text = MyCommonFunc.GetDotFormat(curr_prg_struct_x.prg_kd_num / 10.0f);

            pmax_tb.Text = curr_prg_struct_x.prg_pmax_num.ToString();


            // The hold field is shared by several step types: it means minutes, rate, power or a
            // jump target depending on the type. STOP shows none of the three groups.
            if (curr_prg_struct_x.prg_step_type == 0)//STOP
            {
                hold_all.Visibility = System.Windows.Visibility.Hidden;
                SP_all.Visibility = System.Windows.Visibility.Hidden;
                goto_all.Visibility = System.Windows.Visibility.Hidden;
            }
            else if (curr_prg_struct_x.prg_step_type == 1)//CONST
            {
                hold_all.Visibility = System.Windows.Visibility.Visible;
                SP_all.Visibility = System.Windows.Visibility.Visible;
                goto_all.Visibility = System.Windows.Visibility.Visible;

                // For CONST the hold value is whole minutes and is shown without scaling, matching
                // the digit-only input filter for type 1.
                Hold_tb.Text = "Время";
                Hold_value.Text = curr_prg_struct_x.prg_hold_time.ToString();
                Hold_units.Text = "мин";
                SP_tb.Text = "Уставка";
                SP_value.Text = MyCommonFunc.GetDotFormat(curr_prg_struct_x.prg_sp / 10.0f);
                SP_units.Text = "ºC";
                goto_tb.SelectedIndex = curr_prg_struct_x.prg_stepend;
             

            }
            else if (curr_prg_struct_x.prg_step_type == 1 ||
                    curr_prg_struct_x.prg_step_type == 2 ||
                    curr_prg_struct_x.prg_step_type == 3 || curr_prg_struct_x.prg_step_type == 6)
            {
                hold_all.Visibility = System.Windows.Visibility.Visible;
                SP_all.Visibility = System.Windows.Visibility.Visible;
                goto_all.Visibility = System.Windows.Visibility.Visible;

                // Handles types 2, 3 and 6, since type 1 is taken by the branch above. The hold
                // value is a rate in tenths of a degree per hour, so a stored 15 is passed on as
                // 1.5.
                Hold_tb.Text = "Скорость";
                Hold_value.Text = MyCommonFunc.GetDotFormat(curr_prg_struct_x.prg_hold_time / 10.0f);
                Hold_units.Text = "ºC/ч";
                SP_tb.Text = "Уставка";
                SP_value.Text = MyCommonFunc.GetDotFormat(curr_prg_struct_x.prg_sp / 10.0f);
                SP_units.Text = "ºC";
                goto_tb.SelectedIndex = curr_prg_struct_x.prg_stepend;
            }
            else if (curr_prg_struct_x.prg_step_type == 5)//POWER
            {
                hold_all.Visibility = System.Windows.Visibility.Visible;
                SP_all.Visibility = System.Windows.Visibility.Visible;
                goto_all.Visibility = System.Windows.Visibility.Visible;

                // For POWER the hold value is a percentage in tenths, so 505 is passed on as 50.5.
                Hold_tb.Text = "Мощность";
                Hold_value.Text = MyCommonFunc.GetDotFormat(curr_prg_struct_x.prg_hold_time / 10.0f);
                Hold_units.Text = "%";
                SP_tb.Text = "Уставка";
                SP_value.Text = MyCommonFunc.GetDotFormat(curr_prg_struct_x.prg_sp / 10.0f);
                SP_units.Text = "ºC";
                goto_tb.SelectedIndex = curr_prg_struct_x.prg_stepend;
            }
            else if (curr_prg_struct_x.prg_step_type == 4)//JUMP
            {
                hold_all.Visibility = System.Windows.Visibility.Visible;
                SP_all.Visibility = System.Windows.Visibility.Hidden;
                goto_all.Visibility = System.Windows.Visibility.Hidden;

                // JUMP shows only the hold group, used here as the target program number.
                Hold_tb.Text = "К программе";
                // The target is stored zero-based and shown one-based. A stored 2 is shown as 3,
                // and Hold_value_LostFocus subtracts 1 again on input.
                Hold_value.Text = (curr_prg_struct_x.prg_hold_time+1).ToString();
                Hold_units.Text = "";
            }

            // The additional PID and power-limit group applies only to types 1, 2, 3 and 6. Its
            // inner fields show only when enable_add_prg is non-zero.
            if (curr_prg_struct_x.prg_step_type == 1 ||
                    curr_prg_struct_x.prg_step_type == 2 ||
                    curr_prg_struct_x.prg_step_type == 3 || curr_prg_struct_x.prg_step_type == 6)
            {
                ad_all.Visibility = System.Windows.Visibility.Visible;
                if (curr_prg_struct_x.enable_add_prg == 0)
                {
                    add_check.IsChecked = false;
                    kp_all.Visibility = System.Windows.Visibility.Hidden;
                    ki_all.Visibility = System.Windows.Visibility.Hidden;
                    kd_all.Visibility = System.Windows.Visibility.Hidden;
                    pmax_all.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    add_check.IsChecked = true;
                    kp_all.Visibility = System.Windows.Visibility.Visible;
                    ki_all.Visibility = System.Windows.Visibility.Visible;
                    kd_all.Visibility = System.Windows.Visibility.Visible;
                    pmax_all.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else if (curr_prg_struct_x.prg_step_type == 0 || curr_prg_struct_x.prg_step_type == 4 || curr_prg_struct_x.prg_step_type == 5)//STOP,JUMP,POWER
            {
                ad_all.Visibility = System.Windows.Visibility.Hidden;
                kp_all.Visibility = System.Windows.Visibility.Hidden;
                ki_all.Visibility = System.Windows.Visibility.Hidden;
                kd_all.Visibility = System.Windows.Visibility.Hidden;
                pmax_all.Visibility = System.Windows.Visibility.Hidden;

            }
        }

        /// <summary>
        /// The combo index is the step type code itself, so the item order in the combo must match
        /// the codes 0 to 6 tested in redraw_step.
        /// </summary>
        private void step_type_combo_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            curr_prg_struct_x.prg_step_type = (short)step_type_combo.SelectedIndex;
            redraw_step();
        }

        /// <summary>
        /// Maps the check box to enable_add_prg, using 1 for checked and 0 for unchecked or
        /// indeterminate. The redraw then shows or hides the PID fields.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (add_check.IsChecked == true)
                curr_prg_struct_x.enable_add_prg = 1;
            else
                curr_prg_struct_x.enable_add_prg = 0;
            redraw_step();
        }

        /// <summary>
        /// Each typed character is tested alone. Setting Handled drops it. JUMP and CONST accept
        /// digits only, and the other types also accept a comma and a minus sign.
        /// </summary>
        private void Hold_value_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            if (curr_prg_struct_x.prg_step_type == 4 || curr_prg_struct_x.prg_step_type == 1)//STEP JUMP or CONST
            {
                Regex reg = new Regex(@"^[0-9]$");
                Match f = reg.Match(e.Text);

                if (f.Success == false)
                {
                    e.Handled = true;
                }
            }
            else
            {
                Regex reg = new Regex(@"^[0-9,-]$");
                Match f = reg.Match(e.Text);

                if (f.Success == false)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Commits the hold text using the rule for the current type. If parsing fails the step
        /// keeps its old value, and the closing redraw_step overwrites the box with it, discarding
        /// the bad text.
        /// </summary>
        private void Hold_value_LostFocus(object sender, RoutedEventArgs e)
        {
                TextBox tb = sender as TextBox;
                if (curr_prg_struct_x.prg_step_type == 4 || curr_prg_struct_x.prg_step_type == 1)//STEP JUMP or CONST
                {

                    short res = 0;
                    // Integer path for JUMP and CONST. Text beyond the short range fails TryParse
                    // and leaves the value unchanged.
                    if (short.TryParse(tb.Text, out res))
                    {

                        // Converts the one-based number shown to the user into the zero-based
                        // value stored. Typing 3 stores 2.
                        if (curr_prg_struct_x.prg_step_type == 4) res = (short)(res - 1);
                        curr_prg_struct_x.prg_hold_time = res;

                    }
                }
                else
                {
                    // An empty box becomes zero so the parse below succeeds and stores 0.
                    if (tb.Text.Length == 0) tb.Text = "0,0";
                    // Removes the second comma found and stops, so "1,2,3" becomes "1,23" before
                    // parsing.
                    int comma_count = 0;
                    for (int i = 0; i < tb.Text.Length; i++)
                    {
                        if (tb.Text[i] == ',')
                        {
                            if (comma_count > 0)
                            {
                                tb.Text = tb.Text.Remove(i, 1);
                                break;
                            }
                            comma_count++;
                        }
                    }

                    float b = 0.0f;
                    // The parse uses the current culture. Where the comma is the decimal
                    // separator, "12,34" gives 123.4 after scaling, which is stored as 123 because
                    // the short cast truncates toward zero.
                    if (float.TryParse(tb.Text, out b))
                    {
                        b = b * 10;
                        // The clamp to plus or minus 31999 keeps the scaled value inside the short
                        // range before the cast.
                        if (b > 31999.0f)
                        {
                            b = 31999.0f;
                        }
                        else if (b < -31999.0f)
                        {
                            b = -31999.0f;
                        }

                        curr_prg_struct_x.prg_hold_time = (short)b;

                    }
                }
            redraw_step();
        }

        /// <summary>
        /// Accepts an optional minus, digits, and at most one digit after a dot. "-12.5" passes,
        /// while "12.55" and "12," fail.
        /// </summary>
        private bool check_send_val(string str)
        {
            Regex reg = new Regex(@"^-?\d+(\.\d{1})?$");
            Match f = reg.Match(str);

            if (f.Success == true) return true;
            else return false;
        }

        /// <summary>
        /// The setpoint accepts digits, a comma and a minus sign, one character at a time.
        /// </summary>
        private void SP_value_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex reg = new Regex(@"^[0-9,-]$");
            Match f = reg.Match(e.Text);

            if (f.Success == false)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same parse, scale and clamp as the non-integer hold path, but the result goes to the
        /// setpoint in tenths of a degree. For example, 100,5 is stored as 1005.
        /// </summary>
        private void SP_value_LostFocus(object sender, RoutedEventArgs e)
        {
                TextBox tb = sender as TextBox;
                if (tb.Text.Length == 0) tb.Text = "0,0";
                int comma_count = 0;
                for (int i = 0; i < tb.Text.Length; i++)
                {
                    if (tb.Text[i] == ',')
                    {
                        if (comma_count > 0)
                        {
                            tb.Text = tb.Text.Remove(i, 1);
                            break;
                        }
                        comma_count++;
                    }
                }

                float b = 0.0f;
                if (float.TryParse(tb.Text, out b))
                {
                    b = b * 10;
                    if (b > 31999.0f)
                    {
                        b = 31999.0f;
                    }
                    else if (b < -31999.0f)
                    {
                        b = -31999.0f;
                    }

                    curr_prg_struct_x.prg_sp = (short)b;

                }
            redraw_step();
        }

        private void pmax_value_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex reg = new Regex(@"^[0-9]$");
            Match f = reg.Match(e.Text);

            if (f.Success == false)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The power limit is an integer percentage. Empty text becomes 1, and values are clamped
        /// to 1 through 100, so 0 is stored as 1 and 250 as 100.
        /// </summary>
        private void pmax_value_LostFocus(object sender, RoutedEventArgs e)
        {
                TextBox tb = sender as TextBox;
                if (tb.Text.Length == 0) tb.Text = "1";
                
                short b = 0;
                // Text too long for a short fails the parse, so the old value is kept and redrawn.
                if (short.TryParse(tb.Text, out b))
                {
                    if (b > 100)
                    {
                        b = 100;
                    }
                    else if (b < 1)
                    {
                        b = 1;
                    }

                    curr_prg_struct_x.prg_pmax_num = b;

                }
            redraw_step();
        }

        private void ki_value_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex reg = new Regex(@"^[0-9]$");
            Match f = reg.Match(e.Text);

            if (f.Success == false)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ki is stored unscaled and clamped to 1 through 9999. An empty box becomes 1, and 0
        /// becomes 1.
        /// </summary>
        private void ki_value_LostFocus(object sender, RoutedEventArgs e)
        {
                TextBox tb = sender as TextBox;
                if (tb.Text.Length == 0) tb.Text = "1";

                short b = 0;
                if (short.TryParse(tb.Text, out b))
                {
                    if (b > 9999)
                    {
                        b = 9999;
                    }
                    else if (b < 1)
                    {
                        b = 1;
                    }

                    curr_prg_struct_x.prg_ki_num = b;

                }
            redraw_step();
        }

        private void kp_value_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex reg = new Regex(@"^[0-9,]$");
            Match f = reg.Match(e.Text);

            if (f.Success == false)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The input filter admits no minus sign here, but the lower clamp still guards any
        /// negative that reaches the parse.
        /// </summary>
        private void kp_value_LostFocus(object sender, RoutedEventArgs e)
        {
                TextBox tb = sender as TextBox;
                if (tb.Text.Length == 0) tb.Text = "0,0";
                int comma_count = 0;
                for (int i = 0; i < tb.Text.Length; i++)
                {
                    if (tb.Text[i] == ',')
                    {
                        if (comma_count > 0)
                        {
                            tb.Text = tb.Text.Remove(i, 1);
                            break;
                        }
                        comma_count++;
                    }
                }

                float b = 0.0f;
                if (float.TryParse(tb.Text, out b))
                {
                    // Kp is stored in tenths and kept from 0 to 9999, so 2,5 is stored as 25.
                    b = b * 10;
                    if (b > 9999.0f)
                    {
                        b = 9999.0f;
                    }
                    else if (b < 0.0f)
                    {
                        b = 0.0f;
                    }

                    curr_prg_struct_x.prg_kp_num = (short)b;

                }
            redraw_step();
        }

        private void kd_value_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            Regex reg = new Regex(@"^[0-9,-]$");
            Match f = reg.Match(e.Text);

            if (f.Success == false)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Kd uses the Kp rule: tenths, clamped to 0 through 9999. A minus sign is accepted on
        /// input, but any negative result is stored as 0.
        /// </summary>
        private void kd_value_LostFocus(object sender, RoutedEventArgs e)
        {
                TextBox tb = sender as TextBox;
                if (tb.Text.Length == 0) tb.Text = "0,0";
                int comma_count = 0;
                for (int i = 0; i < tb.Text.Length; i++)
                {
                    if (tb.Text[i] == ',')
                    {
                        if (comma_count > 0)
                        {
                            tb.Text = tb.Text.Remove(i, 1);
                            break;
                        }
                        comma_count++;
                    }
                }

                float b = 0.0f;
                if (float.TryParse(tb.Text, out b))
                {
                    b = b * 10;
                    if (b > 9999.0f)
                    {
                        b = 9999.0f;
                    }
                    else if (b < 0.0f)
                    {
                        b = 0.0f;
                    }

                    curr_prg_struct_x.prg_kd_num = (short)b;

                }
            redraw_step();
        }

        /// <summary>
        /// The selected index is stored directly as the step that follows this one. redraw_step
        /// sets it back on the same combo.
        /// </summary>
        private void goto_tb_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            curr_prg_struct_x.prg_stepend = (short)goto_tb.SelectedIndex;
            redraw_step();
        }

        /// <summary>
        /// Return commits the field without moving focus. The LostFocus handler reads only sender,
        /// so passing null for the event arguments is enough.
        /// </summary>
        private void Hold_value_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Key.Return == e.Key)
            {
                Hold_value_LostFocus(sender, null);
            }
        }

        /// <summary>
        /// Commits the setpoint on Return through the same path as losing focus.
        /// </summary>
        private void SP_value_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Key.Return == e.Key)
            {
                SP_value_LostFocus(sender, null);
            }
        }

        /// <summary>
        /// Commits Kp on Return. Later Return presses run the parse again, which leaves an already
        /// committed value unchanged.
        /// </summary>
        private void kp_tb_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Key.Return == e.Key)
            {
                kp_value_LostFocus(sender, null);
            }
        }

        /// <summary>
        /// Commits Ki on Return through its LostFocus handler.
        /// </summary>
        private void ki_tb_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Key.Return == e.Key)
            {
                ki_value_LostFocus(sender, null);
            }
        }

        /// <summary>
        /// Commits Kd on Return through its LostFocus handler.
        /// </summary>
        private void kd_tb_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Key.Return == e.Key)
            {
                kd_value_LostFocus(sender, null);
            }
        }

        /// <summary>
        /// Commits the power limit on Return through its LostFocus handler.
        /// </summary>
        private void pmax_tb_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Key.Return == e.Key)
            {
                pmax_value_LostFocus(sender, null);
            }
        }
    }
}
