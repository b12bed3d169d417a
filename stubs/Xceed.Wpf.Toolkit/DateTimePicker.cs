// Stand-in for the DateTimePicker of the Xceed.Wpf.Toolkit library: a text box showing Value as
// date and time in the current culture. Text the user types that parses as a date and time
// becomes Value; other text is replaced by Value when the box loses focus. It has no spinner:
// AllowSpin is only kept.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class DateTimePicker : TextBox
    {
        private DateTime? value;
        private bool settingText;

        public DateTime? Value
        {
            get { return value; }
            set
            {
                this.value = value;
                settingText = true;
                Text = value.HasValue ? value.Value.ToString("G") : "";
                settingText = false;
            }
        }

        public bool AllowSpin { get; set; }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            DateTime typed;
            if (!settingText && DateTime.TryParse(Text, out typed)) value = typed;
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            Value = value;
        }
    }
}
