// Stand-in for the ColorPicker of the Xceed.Wpf.Toolkit library: a button showing SelectedColor
// that opens the system colour dialog. Every change of SelectedColor, by the user or by code,
// raises SelectedColorChanged. Colours picked in the dialog are opaque.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Unlike this Button subclass, the library's ColorPicker derives from Control and shows its
    /// own drop-down palette, so Button members such as Click and Command exist only in this stub.
    /// </summary>
    public class ColorPicker : Button
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorPicker), new PropertyMetadata(null, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorPicker));

        private readonly Border swatch = new Border { Width = 32, Height = 14, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };

        public ColorPicker()
        {
            Content = swatch;
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            using (System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog())
            {
                dialog.FullOpen = true;
                if (SelectedColor.HasValue)
                {
                    Color c = SelectedColor.Value;
                    dialog.Color = System.Drawing.Color.FromArgb(c.R, c.G, c.B);
                }
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    SelectedColor = Color.FromRgb(dialog.Color.R, dialog.Color.G, dialog.Color.B);
            }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = (ColorPicker)d;
            Color? newColor = (Color?)e.NewValue;
            picker.swatch.Background = newColor.HasValue ? new SolidColorBrush(newColor.Value) : null;
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, newColor, SelectedColorChangedEvent));
        }
    }
}
