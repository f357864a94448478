// Stands in for Telerik UI for WPF (RadNumericUpDown); this is not Telerik's code. Written from the callers.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Numeric box: a nullable Value kept within Minimum..Maximum (whole numbers when IsInteger), edited in the
    /// TextBox of its template. Typed text is ContentText until it is committed on losing focus (callers also
    /// commit it on Return by setting Value); empty text commits null.
    /// </summary>
    public class RadNumericUpDown : Control
    {
        /// <summary>
        /// A numeric box whose nullable Value is clamped to Minimum..Maximum and rounded when
        /// IsInteger is set, so that 7.6 becomes 5 when Maximum is 5. Value is copied into the
        /// template's TextBox, and typed text reaches Value only when the box loses focus: empty
        /// text gives null, and text that does not parse is dropped in favour of the current value.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double?), typeof(RadNumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(RadNumericUpDown), new PropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(RadNumericUpDown), new PropertyMetadata(double.MaxValue, OnRangeChanged));

        public static readonly DependencyProperty IsIntegerProperty = DependencyProperty.Register(
            "IsInteger", typeof(bool), typeof(RadNumericUpDown), new PropertyMetadata(false, OnRangeChanged));

        private TextBox _textBox;

        static RadNumericUpDown()
        {
            // The template holds only a text box, so unlike Telerik's control this stub has no
            // spin buttons to step the value.
            FrameworkElementFactory textBox = new FrameworkElementFactory(typeof(TextBox), "PART_TextBox");
            textBox.SetValue(Control.ForegroundProperty, new TemplateBindingExtension(Control.ForegroundProperty));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(typeof(RadNumericUpDown)));
            TemplateProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(Templates.Make(typeof(RadNumericUpDown), textBox)));
        }

        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged;

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public bool IsInteger
        {
            get { return (bool)GetValue(IsIntegerProperty); }
            set { SetValue(IsIntegerProperty, value); }
        }

        /// <summary>
        /// The text in the box, committed or not.
        /// </summary>
        public string ContentText
        {
            get { return _textBox != null ? _textBox.Text : FormatValue(); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_textBox != null)
            {
                _textBox.LostKeyboardFocus -= OnTextBoxLostKeyboardFocus;
            }
            _textBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (_textBox != null)
            {
                _textBox.Text = FormatValue();
                _textBox.LostKeyboardFocus += OnTextBoxLostKeyboardFocus;
            }
        }

        private void OnTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            string text = _textBox.Text.Trim();
            double parsed;
            if (text.Length == 0)
            {
                Value = null;
            }
            else if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out parsed))
            {
                Value = parsed;
            }
            _textBox.Text = FormatValue();
        }

        private string FormatValue()
        {
            return Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            RadNumericUpDown box = (RadNumericUpDown)d;
            double? value = (double?)baseValue;
            if (!value.HasValue)
            {
                return null;
            }
            double result = Math.Max(box.Minimum, Math.Min(box.Maximum, value.Value));
            return box.IsInteger ? Math.Round(result) : result;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadNumericUpDown box = (RadNumericUpDown)d;
            if (box._textBox != null)
            {
                box._textBox.Text = box.FormatValue();
            }
            EventHandler<RadRangeBaseValueChangedEventArgs> handler = box.ValueChanged;
            if (handler != null)
            {
                handler(box, new RadRangeBaseValueChangedEventArgs());
            }
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }
    }

    public class RadRangeBaseValueChangedEventArgs : RoutedEventArgs
    {
    }
}
