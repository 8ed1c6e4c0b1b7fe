/*
 * Turns a bound ProcessInfo collection into a count caption, and shows nothing when the collection
 * is missing or holds a single window.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace App
{
    internal sealed class CountToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var windows = value as ObservableCollection<ProcessInfo>;
            // A null value or a value of any other type both give an empty string.
            if (windows == null)
                return "";
            // Only a count of exactly one is hidden, so zero still shows text, for example "0"
            // plus the suffix.
            if(windows.Count != 1)
            {
                return windows.Count.ToString() + " 개의 창을 가지고 있습니다";
            }
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding must be one-way.
            throw new NotSupportedException();
        }
    }
}
