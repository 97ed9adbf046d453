/*
 * Shows an element only for a true bool; false, null or non-bool values give Collapsed, and the
 * conversion runs one way only.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

public sealed class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language) =>
        value is bool b && b ? Visibility.Visible : Visibility.Collapsed;
    public object ConvertBack(object value, Type targetType, object parameter, string language) =>
        throw new NotSupportedException();
}
