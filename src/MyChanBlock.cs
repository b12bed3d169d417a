/*
 * Channel block whose text box edits a float stored in dp.my_sp_vals[chan]. Typed input is first
 * filtered to digits, dot and minus. Each text change is then normalised, parsed with the
 * invariant culture and clamped to ±31999 before it is stored.
 */
namespace mn2
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Логика взаимодействия для MyChanBlock.xaml
    /// </summary>
    public partial class MyChanBlock : UserControl
    {
        private DevProps dp;       
        private int chan;
        private bool _is_init = false;

        public MyChanBlock(DevProps _dp, int _chan)
        {
            InitializeComponent();
            chan = _chan;
            dp = _dp;
            // Text changes raised while InitializeComponent loads the XAML are ignored until this
            // flag is set.
            _is_init = true;
        }

        private void SP_TextBoxPreview(object sender, TextCompositionEventArgs e)
        {

            // The pattern is anchored to exactly one character, so each typed chunk must be a
            // single digit, '.' or '-'.
            System.Text.RegularExpressions.Regex x = new System.Text.RegularExpressions.Regex("^[0-9.-]$");
            System.Text.RegularExpressions.Match m = x.Match(e.Text);
            if (!m.Success) e.Handled = true;

        }
        private bool sp_is_ok = false;

        private void SP_BoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!_is_init) return;
            TextBox tb = sender as TextBox;
            // Assigning Text raises TextChanged again, so the handler re-enters with "1.0" and
            // stores 1.0.
            if (tb.Text.Length == 0) tb.Text = "1.0";
            else
            {
                // Counts dots and removes the second one found, so "1.2.3" becomes "1.23".
                int ci = 0;
                for (int ei = 0; ei < tb.Text.Length; ei ++)
                {
                    if (tb.Text[ei] == '.')
                    {
                        if (ci > 0)
                        {
                            tb.Text = tb.Text.Remove(ei, 1);
                            break;
                        }
                        ci++;
                    }
                }
                float val = 0.0f;
                if (float.TryParse(tb.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
                {
                    // Clamping keeps values within ±31999, so "40000" is replaced by "31999.0" and
                    // 31999 is stored.
                    if (val > 31999.0f)
                    {
                        tb.Text = "31999.0";
                        val = 31999.0f;
                    }
                    else if (val < (-31999.0f))
                    {
                        tb.Text = "-31999.0";
                        val = -31999.0f;
                    }
                      dp.my_sp_vals[chan] = val;
                    sp_is_ok = true;
                }
                else sp_is_ok = false;
            }
        }
    }
}
