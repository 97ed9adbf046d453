/*
 * Turns a code string into localized display text for one-way bindings. Codes match
 * case-insensitively, and null, empty or unknown codes or a missing translation give an empty
 * string.
 */
using System;
using Microsoft.UI.Xaml.Data;
using WinUI3Localizer;

public sealed class CodeToTextConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        string? code = (value as string)?.ToUpperInvariant();
        if (string.IsNullOrEmpty(code))
            return string.Empty;

        // CODE_2 and CODE_3 share CodeText2, so from CODE_4 on each key number is one lower than
        // the code, e.g. CODE_8 gives CodeText7.
        string? key = code switch
        {
            "CODE_1" => "CodeText1",
            "CODE_2" => "CodeText2",
            "CODE_3" => "CodeText2",
            "CODE_4" => "CodeText3",
            "CODE_5" => "CodeText4",
            "CODE_6" => "CodeText5",
            "CODE_7" => "CodeText6",
            "CODE_8" => "CodeText7",
            _ => null
        };

        if (key is null) return string.Empty;

        var localized = Localizer.Get().GetLocalizedString(key);
        // A null or empty lookup becomes an empty string, so the binding never receives null.
        return !string.IsNullOrEmpty(localized) ? localized : string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
        => throw new NotSupportedException();
}
