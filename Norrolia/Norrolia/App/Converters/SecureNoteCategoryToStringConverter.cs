/*
 * Turns a secure note category into localized display text for XAML bindings: the category picks a
 * resource key, and the localizer resolves that key in the current language.
 */
using Norrolia.Core.Models;
using Microsoft.UI.Xaml.Data;
using System;
using WinUI3Localizer;

namespace Norrolia.App.Converters;

public class SecureNoteCategoryToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Null or any non-category value gives an empty string instead of an exception.
        if (value is not SecureNoteCategory category) return string.Empty;

        // An undefined enum value, such as an out-of-range cast integer, falls through to the
        // Computer key.
        string key = category switch
        {
            SecureNoteCategory.Computer => "SecureNoteComputer",
            SecureNoteCategory.Internet => "SecureNoteInternet",
            SecureNoteCategory.Network => "SecureNoteNetwork",
            SecureNoteCategory.Email => "SecureNoteEmail",
            SecureNoteCategory.Bank => "SecureNoteBank",
            SecureNoteCategory.CreditCard => "SecureNoteCreditCard",
            SecureNoteCategory.Database => "SecureNoteDatabase",
            SecureNoteCategory.Server => "SecureNoteServer",
            SecureNoteCategory.SoftwareLicense => "SecureNoteSoftwareLicense",
            _ => "SecureNoteComputer"
        };

        return Localizer.Get().GetLocalizedString(key);
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // Display text is never mapped back to a category, so only one-way bindings work.
        throw new NotSupportedException();
    }
}
