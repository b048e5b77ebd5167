// Stand-in for SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality of the maker's SquirrelsWPFObjects library (not served by any registry).
using System;
using System.Globalization;
using System.Windows.Controls;

namespace SquirrelsWPFObjects
{
    public static class SquirrelsWPFExtendedFunctionality
    {
        /// <summary>Adds an item showing content and carrying tag to the combo box, and returns it.</summary>
        public static ComboBoxItem CreateComboBoxItem(string content, object tag, ComboBox comboBox)
        {
            ComboBoxItem item = new ComboBoxItem();
            item.Content = content;
            item.Tag = tag;
            comboBox.Items.Add(item);
            return item;
        }

        /// <summary>Accepts "true"/"false" in any case and "1"/"0".</summary>
        public static bool TryParseBool(string text, out bool value)
        {
            text = (text == null) ? null : text.Trim();
            if (text == "1" || text == "0")
            {
                value = (text == "1");
                return true;
            }
            return bool.TryParse(text, out value);
        }

        /// <summary>Reads invariant dates (as written by ConvertDateTimeToString), then the current culture's.</summary>
        public static bool TryParseDateTime(string text, out DateTime? value)
        {
            DateTime parsed;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed) || DateTime.TryParse(text, out parsed))
            {
                value = parsed;
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>On failure value is defaultValue.</summary>
        public static bool TryParseInt(string text, int defaultValue, out int value)
        {
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value))
            {
                return true;
            }
            value = defaultValue;
            return false;
        }
    }
}
