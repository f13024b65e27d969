/*
 * Stand-in for the Extended WPF Toolkit's IntegerUpDown, which the package registry does not serve:
 * a text box that takes digits only and whose Value follows the whole number typed into it
 * (null while the text is empty).
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public int? Value
        {
            get => (int?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(char.IsDigit);
            base.OnPreviewTextInput(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            Value = int.TryParse(Text, out int value) ? value : (int?)null;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (IntegerUpDown)d;
            int? typed = int.TryParse(upDown.Text, out int value) ? value : (int?)null;
            if (typed != (int?)e.NewValue)
                upDown.Text = e.NewValue?.ToString() ?? string.Empty;
        }
    }
}
