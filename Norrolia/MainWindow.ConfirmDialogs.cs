/*
 * Shows the main window's confirmation, message and export dialogs and copies clip images to the
 * clipboard. Each destructive action (deleting a secure note, resetting settings, deleting the
 * vault) runs only when ShowAsync returns Primary. The export handler checks the passwords, then
 * holds the dialog open with a deferral while it reads notes and builds and writes a payload on
 * the thread pool. Clipboard writes pause the clipboard monitor and set the view model's pause
 * flag until they finish.
 */
using Norrolia.Core.Models;
using Norrolia.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Streams;

public sealed partial class MainWindow : Window
{
    private sealed partial class ExportDialogContext
    {
        /// <summary>
        /// Cancels the close if the password rates below Medium or differs from the confirmation.
        /// Otherwise it locks the dialog, then either closes it with Succeeded set or keeps it open
        /// with a warning. For example, "abc" with confirmation "ABC" fails the ordinal check and
        /// the dialog stays open.
        /// </summary>
        internal async void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // options carries the context, password, notes and payload into the thread-pool
            // lambdas below.
            var options = new DialogOptions();
            options.Context = this;
            options.Password = NewPasswordBox.Password;
            if (PasswordStrengthEvaluator.Evaluate(options.Password) < PasswordStrength.Medium
                || !string.Equals(options.Password, ConfirmPasswordBox.Password, StringComparison.Ordinal))
            {
                // No deferral has been taken yet, so setting Cancel and returning keeps the dialog
                // open at once.
                args.Cancel = true;
                return;
            }

            // The deferral makes the dialog wait for the awaits below before it acts on
            // args.Cancel; the outer finally completes it on every path.
            var deferral = args.GetDeferral();
            // The spinner shows and every input and button is disabled, so the user cannot edit or
            // resubmit while the work runs.
            Spinner.Visibility = Visibility.Visible;
            Spinner.IsActive = true;
            NewPasswordBox.IsEnabled = false;
            ConfirmPasswordBox.IsEnabled = false;
            Dialog.IsPrimaryButtonEnabled = false;
            Dialog.IsSecondaryButtonEnabled = false;
            try
            {
                try
                {
                    options.Notes = Window.secureStore.GetSecureNotes();
                    // With no notes to export, the dialog stays open, the controls are restored
                    // and an informational bar is shown rather than an error.
                    if (options.Notes == null || options.Notes.Count == 0)
                    {
                        args.Cancel = true;
                        Spinner.IsActive = false;
                        Spinner.Visibility = Visibility.Collapsed;
                        NewPasswordBox.IsEnabled = true;
                        ConfirmPasswordBox.IsEnabled = true;
                        Dialog.IsPrimaryButtonEnabled = true;
                        Dialog.IsSecondaryButtonEnabled = true;
                        WarningBar.Severity = InfoBarSeverity.Informational;
                        WarningBar.Title = Localizer.GetLocalizedString(ResourceLookup.GetString(1136846436));
                        WarningBar.Message = Localizer.GetLocalizedString(ResourceLookup.GetString(1136846407));
                        return;
                    }

                    // BuildPayload's result is stored on options before WritePayload runs, and
                    // both run off the UI thread to keep the dialog responsive.
                    options.Payload = await Task.Run(() => options.BuildPayload());
                    await Task.Run(() => options.WritePayload());
                    // Succeeded is set only after both payload steps completed without throwing.
                    Succeeded = true;
                }
                catch (Exception ex)
                {
                    // A throw from reading notes, building or writing lands here: the dialog stays
                    // open, the controls are re-enabled and the exception message is shown as an
                    // error.
                    args.Cancel = true;
                    Spinner.IsActive = false;
                    Spinner.Visibility = Visibility.Collapsed;
                    NewPasswordBox.IsEnabled = true;
                    ConfirmPasswordBox.IsEnabled = true;
                    Dialog.IsPrimaryButtonEnabled = true;
                    Dialog.IsSecondaryButtonEnabled = true;
                    WarningBar.Severity = InfoBarSeverity.Error;
                    WarningBar.Title = Localizer.GetLocalizedString(ResourceLookup.GetString(1136846396));
                    WarningBar.Message = MainWindow.FormatErrorMessage(ex.Message);
                }
            }
            finally
            {
                // Completing in finally releases the dialog after success, the empty-notes return
                // and a failure alike.
                deferral.Complete();
            }
        }
    }

    /// <summary>
    /// A reference-type wrapper around one flag, so every holder of the same instance sees changes
    /// to it.
    /// </summary>
    private sealed class CloseState
    {
        public bool IsClosing;
    }

    private sealed class ClipItemContext
    {
        public ClipItem Item;
    }

    /// <summary>
    /// Bundles a password with an import dialog context in one object.
    /// </summary>
    private sealed class DecryptionInput
    {
        public string Password;
        public ImportDialogContext Context;
    }

    private sealed class SecureNoteContext
    {
        public string Title;
        public SecureNoteEditor Editor;
    }

    private sealed class TitleContext
    {
        public string Text;
    }

    /// <summary>
    /// The note comes from the menu item's Tag; any other sender or Tag type makes the handler
    /// return without a dialog.
    /// </summary>
    private async void OnDeleteSecureNoteMenuClick(object sender, RoutedEventArgs e)
    {
        if (sender is not MenuFlyoutItem menuItem || menuItem.Tag is not SecureNote note)
        {
            return;
        }

        var dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = GetCurrentTheme(),
            Title = Localize(ResourceLookup.GetString(1136851441))
        };
        // The note's title is inserted into the localized confirmation text.
        dialog.Content = string.Format(Localize(ResourceLookup.GetString(1136851421)), note.Title);
        dialog.PrimaryButtonText = Localize(ResourceLookup.GetString(1136850972));
        dialog.CloseButtonText = Localize(ResourceLookup.GetString(1136845526));
        // Close is the default, so pressing Enter dismisses the dialog rather than deleting.
        dialog.DefaultButton = ContentDialogButton.Close;

        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            // The note is deleted by Id, then the list is refreshed so it no longer appears.
            secureStore.DeleteSecureNote(note.Id);
            RefreshSecureNotes();
        }
    }

    /// <summary>
    /// The body is wrapped in a TextBlock so long text wraps; the task completes when the user
    /// closes the dialog.
    /// </summary>
    private async Task ShowMessageAsync(string title, string body)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = GetCurrentTheme(),
            Title = title
        };
        dialog.Content = new TextBlock { Text = body, TextWrapping = TextWrapping.Wrap };
        dialog.CloseButtonText = ResourceLookup.GetString(1136845429);
        dialog.DefaultButton = ContentDialogButton.Close;
        await dialog.ShowAsync();
    }

    private async void ConfirmResetSettings()
    {
        var dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = GetCurrentTheme(),
            Title = Localize(ResourceLookup.GetString(1136851858))
        };
        dialog.Content = Localize(ResourceLookup.GetString(1136851827));
        dialog.PrimaryButtonText = Localize(ResourceLookup.GetString(1136851794));
        dialog.CloseButtonText = Localize(ResourceLookup.GetString(1136845526));
        dialog.DefaultButton = ContentDialogButton.Close;

        if (await dialog.ShowAsync() == ContentDialogResult.Primary)
        {
            // If GetSettings returns null, nothing is reset, but the UI is still reloaded from
            // settings.
            App.GetSettings()?.ResetToDefaults();
            LoadSettingsIntoUi();
        }
    }

    /// <summary>
    /// Returns silently when there is no image data or it is empty, before monitoring is paused.
    /// </summary>
    private async Task CopyClipImageAsync(ClipItem item)
    {
        byte[] imageData = GetViewModel().GetImageData(item.Id);
        if (imageData == null || imageData.Length == 0)
        {
            return;
        }

        // Monitoring is paused before the write and resumed in the outer finally, so the app's own
        // clipboard write happens while the pause flag is set.
        clipboardMonitor.SetPaused(true);
        GetViewModel().IsMonitoringPaused = true;
        try
        {
            try
            {
                var stream = new InMemoryRandomAccessStream();
                await stream.WriteAsync(imageData.AsBuffer());
                // WriteAsync leaves the position at the end; rewinding lets the clipboard read the
                // image from its start.
                stream.Seek(0);
                var package = new DataPackage();
                package.SetBitmap(RandomAccessStreamReference.CreateFromStream(stream));
                Clipboard.SetContent(package);
                // Flush hands the data to the system so it stays on the clipboard after the app
                // exits.
                Clipboard.Flush();
                ShowFlashMessage();
                // Keeps monitoring paused for another 500 ms after the write before the finally
                // resumes it.
                await Task.Delay(500);
            }
            catch (Exception ex)
            {
                // The same copy error as the preview's, with the exception message appended. It is
                // not awaited, so monitoring resumes while the dialog is open.
                _ = ShowMessageAsync(ResourceLookup.GetString(1136849120), ResourceLookup.GetString(1136849119) + ex.Message);
            }
        }
        finally
        {
            clipboardMonitor.SetPaused(false);
            GetViewModel().IsMonitoringPaused = false;
        }
    }

    /// <summary>
    /// Counts the vault's contents, asks the user to type a confirmation phrase, deletes the vault
    /// and then exits the app.
    /// </summary>
    private async void ConfirmDeleteVault()
    {
        var context = new ConfirmContext();
        int encryptedClipCount = secureStore.CountEncryptedClips();
        int secureNoteCount = secureStore.CountSecureNotes();
        // A count of -1 from either query is treated as an error: a message is shown and no
        // confirmation is offered.
        if (encryptedClipCount == -1 || secureNoteCount == -1)
        {
            var errorDialog = new ContentDialog { Title = ResourceLookup.GetString(1136845515) };
            errorDialog.Content = ResourceLookup.GetString(1136845502);
            errorDialog.CloseButtonText = ResourceLookup.GetString(1136845429);
            errorDialog.XamlRoot = Content.XamlRoot;
            await errorDialog.ShowAsync();
            return;
        }

        context.Message = Localize(ResourceLookup.GetString(1136845436));
        // With 3 encrypted clips and 0 notes the format text gets 3 and 0; only when both counts
        // are zero is the separate empty-vault text used.
        string summary = encryptedClipCount == 0 && secureNoteCount == 0
            ? Localize(ResourceLookup.GetString(1136845365))
            : string.Format(Localize(ResourceLookup.GetString(1136845406)), encryptedClipCount, secureNoteCount);

        var warningText = new TextBlock { Text = Localize(ResourceLookup.GetString(1136845335)), TextWrapping = TextWrapping.Wrap };
        var warningBorder = new Border
        {
            BorderThickness = new Thickness(3, 0, 0, 0),
            BorderBrush = (Brush)Application.Current.Resources[ResourceLookup.GetString(1136845325)],
            Padding = new Thickness(10, 6, 6, 6),
            Child = warningText
        };
        var summaryText = new TextBlock { Text = summary, TextWrapping = TextWrapping.Wrap };
        var instructionText = new TextBlock
        {
            Text = string.Format(Localize(ResourceLookup.GetString(1136845793)), context.Message),
            TextWrapping = TextWrapping.Wrap
        };
        // The expected phrase, context.Message, appears both in the instruction text and as the
        // box's placeholder.
        context.InputBox = new TextBox { PlaceholderText = context.Message };
        var hintText = new TextBlock
        {
            Text = Localize(ResourceLookup.GetString(1136845763)),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            Foreground = (Brush)Application.Current.Resources[ResourceLookup.GetString(1136845733)]
        };

        var panel = new StackPanel { Spacing = 10 };
        panel.Children.Add(warningBorder);
        panel.Children.Add(summaryText);
        panel.Children.Add(instructionText);
        panel.Children.Add(context.InputBox);
        panel.Children.Add(hintText);

        var dangerButtonStyle = new Style(typeof(Button));
        // The danger background comes from the same resource as the warning border, with white
        // text on top.
        dangerButtonStyle.Setters.Add(new Setter(Control.BackgroundProperty, Application.Current.Resources[ResourceLookup.GetString(1136845325)]));
        dangerButtonStyle.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Colors.White)));

        var confirmDialog = new ContentDialog { Title = Localize(ResourceLookup.GetString(1136845698)) };
        confirmDialog.Content = panel;
        confirmDialog.PrimaryButtonText = Localize(ResourceLookup.GetString(1136845690));
        confirmDialog.CloseButtonText = Localize(ResourceLookup.GetString(1136845658));
        confirmDialog.XamlRoot = Content.XamlRoot;
        // The primary button starts disabled, and every text change goes to
        // context.OnInputTextChanged, which has the dialog and input box through context.
        confirmDialog.IsPrimaryButtonEnabled = false;
        confirmDialog.PrimaryButtonStyle = dangerButtonStyle;
        context.Dialog = confirmDialog;

        var dangerBrush = (Brush)Application.Current.Resources[ResourceLookup.GetString(1136845325)];
        var whiteBrush = new SolidColorBrush(Colors.White);
        // These overrides sit in the dialog's own Resources, so the danger and white brushes apply
        // only inside this dialog.
        context.Dialog.Resources[ResourceLookup.GetString(1136845627)] = dangerBrush;
        context.Dialog.Resources[ResourceLookup.GetString(1136845593)] = dangerBrush;
        context.Dialog.Resources[ResourceLookup.GetString(1136852219)] = whiteBrush;
        context.Dialog.Resources[ResourceLookup.GetString(1136852185)] = whiteBrush;
        context.InputBox.TextChanged += context.OnInputTextChanged;

        if (await context.Dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        // Any exception from the deletion is turned into a flag, and the failure dialog below is
        // shown in its place.
        bool failed = false;
        try
        {
            secureStore.DeleteVaultAndContents();
        }
        catch
        {
            failed = true;
        }

        if (failed)
        {
            var failureDialog = new ContentDialog { Title = ResourceLookup.GetString(1136845515) };
            failureDialog.Content = ResourceLookup.GetString(1136852155);
            failureDialog.CloseButtonText = ResourceLookup.GetString(1136845429);
            failureDialog.XamlRoot = Content.XamlRoot;
            await failureDialog.ShowAsync();
            // After a failed deletion the app stays open.
            return;
        }

        // The app exits only after the deletion returns without throwing.
        Application.Current.Exit();
    }

    private async void OnRefreshClipMenuClick(object sender, RoutedEventArgs e)
    {
        // Only a menu item whose Tag is a ClipItem triggers a copy; anything else is ignored.
        if (sender is not MenuFlyoutItem menuItem || menuItem.Tag is not ClipItem clip)
        {
            return;
        }

        await CopyClipToClipboardAsync(clip);
    }
}
