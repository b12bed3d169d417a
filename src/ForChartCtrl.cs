/*
 * Channel chart settings panel that forwards each colour, marker-size and combo_b1 change to a
 * DevProps method for channel chan_id. The method is picked by type: 0 uses the *_Val calls, 1
 * uses the *_SP calls, and any other value uses the *_P calls. The combo handlers stay silent
 * until the constructor has set their starting selections. The colour handler has no such guard.
 */
namespace mn2
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class ForChartCtrl : UserControl
    {
        public int chan_id = 0; 
        private DevProps dp;
        private byte type = 0;

        public ForChartCtrl(DevProps _dp, int _chan_id, byte _type, int combo_si, int _mark_size)
        {
            dp = _dp;
            chan_id = _chan_id;
            type = _type;
            InitializeComponent();
            combo_b1.SelectedIndex = combo_si;
            // The marker size is 1-based and the combo index is 0-based, so _mark_size 3 selects
            // index 2.
            combo_size.SelectedIndex = _mark_size-1;
            // This is set only after both starting indices are assigned. Otherwise the
            // SelectionChanged events they raise would write the initial values back to dp.
            combo_is_allowed = true;
        }

        private bool combo_is_allowed = false;

        private void text_b1_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each click on text_b1 toggles mdg between Visible and Collapsed.
            if (mdg.Visibility == Visibility.Visible)
                mdg.Visibility = System.Windows.Visibility.Collapsed;
            else mdg.Visibility = System.Windows.Visibility.Visible;
        }

        private void combo_b1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!combo_is_allowed) return;
            if (type == 0) dp.type_Val(chan_id, combo_b1.SelectedIndex);
            else if (type== 1) dp.type_SP(chan_id, combo_b1.SelectedIndex); 
            else dp.type_P(chan_id, combo_b1.SelectedIndex);
        }

        private void combo_size_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!combo_is_allowed) return;
            // Adding 1 turns the index back into the 1-based size, so index 2 sends 3.
            if (type == 0) dp.marker_size_Val(chan_id, combo_size.SelectedIndex + 1);
            else if (type == 1) dp.marker_size_SP(chan_id, combo_size.SelectedIndex + 1); 
            else dp.marker_size_P(chan_id, combo_size.SelectedIndex + 1);
        }

        private void color_picker1_SelectedColorChanged2(object sender, RoutedPropertyChangedEventArgs<Nullable<System.Windows.Media.Color>> e)
        {
            if (type == 0) dp.colors_Val(chan_id, color_picker1.SelectedColor.Value);
            else if(type == 1) dp.colors_SP(chan_id, color_picker1.SelectedColor.Value); 
            else dp.colors_P(chan_id, color_picker1.SelectedColor.Value);
        }

    }
 }
