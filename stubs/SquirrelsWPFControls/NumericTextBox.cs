// Stand-in for the maker's SquirrelsWPFControls library: a text box for whole numbers within a range.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SquirrelsWPFControls
{
    /// <summary>
    /// Accepts typed digits only; on losing focus a number outside MinValue..MaxValue is set to the nearest bound.
    /// </summary>
    public class NumericTextBox : TextBox
    {
        #region Properties
        public int MinValue { get; set; } = 0;
        public int MaxValue { get; set; } = int.MaxValue;
        #endregion

        #region Event Methods
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(char.IsDigit);
            base.OnPreviewTextInput(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            int value;
            if (int.TryParse(Text, out value))
            {
                Text = Math.Max(MinValue, Math.Min(MaxValue, value)).ToString();
            }
        }
        #endregion
    }
}
