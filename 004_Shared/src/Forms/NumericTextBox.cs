/*
 * Restricts a text box to input that still parses as an integer or, when AllowDecimal is set, as a
 * double. Typed text and pasted strings are both checked by inserting them at the caret and
 * testing the result. Rejected typing is marked handled, and rejected pastes are cancelled.
 * GetIntValue and GetDoubleValue read the current text back, returning null for blank or
 * unparsable text.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Shared.Forms
{
    public class NumericTextBox : TextBox
    {
        /// <summary>
        /// Defaults to false, so only whole numbers are accepted unless it is enabled.
        /// </summary>
        public static readonly DependencyProperty AllowDecimalProperty =
            DependencyProperty.Register(nameof(AllowDecimal), typeof(bool), typeof(NumericTextBox),
                new PropertyMetadata(false));

        public bool AllowDecimal
        {
            get => (bool)GetValue(AllowDecimalProperty);
            set => SetValue(AllowDecimalProperty, value);
        }

        public NumericTextBox()
        {
            PreviewTextInput += OnPreviewTextInput;
            DataObject.AddPastingHandler(this, OnPaste);
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        /// <summary>
        /// Clipboard data that is not a string is always refused.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!IsTextAllowed(text)) e.CancelCommand();
            }
            else
            {
                e.CancelCommand();
            }
        }

        private bool IsTextAllowed(string text)
        {
            // Checks the text as it would look after insertion: typing 5 at caret 1 in 12 tests
            // 152.
            string newText = Text.Insert(CaretIndex, text);

            // Leereingabe erlauben
            if (string.IsNullOrEmpty(newText)) return true;

            // Einzelnes Minuszeichen zulassen
            if (newText == "-") return true;

            // Dezimal- oder Ganzzahl-Prüfung
            return AllowDecimal ?
                double.TryParse(newText.Replace('.', ','), out _) :
                int.TryParse(newText, out _);
        }

        public int? GetIntValue()
        {
            if (string.IsNullOrWhiteSpace(Text)) return null;
            if (int.TryParse(Text, out int result))
                return result;
            return null;
        }

        public double? GetDoubleValue()
        {
            if (string.IsNullOrWhiteSpace(Text)) return null;
            // Accepts either a comma or a dot as the decimal separator by turning commas into dots
            // and parsing invariantly, so 3,5 yields 3.5.
            if (double.TryParse(Text.Replace(',', '.'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double result))
                return result;
            return null;
        }
    }


}
