/*
 * Dialog handlers for the main window, covering secure-note preview and copy, backup export and
 * backup import, and a shared message dialog. The export flow checks that the storage and vault
 * services exist and that the vault is unlocked, asks for a save file, and then builds a
 * passphrase dialog whose controls and flags are kept in an ExportDialogContext. The import
 * dialog's primary button decrypts on a worker thread and holds the dialog open with a deferral.
 * WarnAsync shows the export flow's unavailable, locked and success messages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Norrolia.Core.Models;
using Norrolia.Core.Services;
using WinUI3Localizer;
using Windows.Storage.Pickers;
using WinRT.Interop;

public sealed partial class MainWindow : Window
{
    private async void SecretPeek_Click(object sender, RoutedEventArgs e)
    {
        // The pattern match stops the handler unless the sender is a MenuFlyoutItem whose Tag is a
        // SecureNote, so other senders return before the activity timer is touched.
        if (sender is not MenuFlyoutItem { Tag: SecureNote note }) return;
        // The null-conditional lets a peek go ahead when no vault service exists; otherwise the
        // peek counts as activity.
        App.GetVaultService()?.ResetActivityTimer();

        // Read-only keeps the note selectable but not editable, and MaxHeight 300 stops a long
        // note from growing the dialog.
        var content = new TextBox
        {
            Text = note.Content,
            IsReadOnly = true,
            AcceptsReturn = true,
            TextWrapping = TextWrapping.Wrap,
            MaxHeight = 300,
            FontFamily = new FontFamily("Consolas"),
            FontSize = 13
        };

        var dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = GetRequestedTheme(),
            Title = String("SecureNotePeekTitle") + GetCategoryLabel(note.Category) + String("SecureNotePeekTitle2") + note.Title,
            Content = content,
            CloseButtonText = String("Close"),
            PrimaryButtonText = String("SecureNoteCopy"),
            DefaultButton = ContentDialogButton.Close
        };

        var result = await dialog.ShowAsync();
        // The note is copied only when the result is Primary; closing or pressing Escape copies
        // nothing.
        if (result == ContentDialogResult.Primary)
        {
            CopySecureNote(note);
        }
    }

    private async void ShowConfirmationDialog_Click(object sender, RoutedEventArgs e)
    {
        // The dialog's result is discarded.
        await new ConfirmationDialog { XamlRoot = Content.XamlRoot }.ShowAsync();
    }

    private async void ExportBackup_Click(object sender, RoutedEventArgs e)
    {
        // All export state lives on this context, and its handlers are wired below, so those
        // handlers can reach the controls and set Succeeded.
        var ctx = new ExportDialogContext();
        ctx.Window = this;
        ctx.Localizer = Localizer.Get();

        // Both services are checked before the picker opens, so the user is never asked for a file
        // that cannot be written.
        if (App.GetStorageService() == null || App.GetVaultService() == null)
        {
            await WarnAsync(
                ctx.Localizer.GetLocalizedString("backupUnavailableTitle"),
                ctx.Localizer.GetLocalizedString("backupUnavailableContent"));
            return;
        }

        // A locked vault also stops the flow before any file is picked.
        if (!App.GetVaultService().IsUnlocked)
        {
            await WarnAsync(
                ctx.Localizer.GetLocalizedString("backupVaultLockedTitle"),
                ctx.Localizer.GetLocalizedString("backupVaultLockedContent"));
            return;
        }

        FileSavePicker picker = new()
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary
        };
        // Uses local time; the zero-padded yyyyMMdd_HHmmss with a 24-hour clock makes names sort
        // in time order.
        picker.SuggestedFileName = "backup_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
        picker.FileTypeChoices.Add(ctx.Localizer.GetLocalizedString("backupFileType"), new List<string> { ".backup" });
        // A desktop WinUI 3 app must bind the picker to the window handle before showing it, or
        // PickSaveFileAsync fails.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));

        ctx.SelectedFile = await picker.PickSaveFileAsync();
        // A null file means the picker was cancelled, so no dialog is built.
        if (ctx.SelectedFile == null) return;

        // Both passphrase boxes share the 128-character cap.
        ctx.NewPasswordBox = new PasswordBox
        {
            PlaceholderText = ctx.Localizer.GetLocalizedString("backupPassphrase"),
            PasswordRevealMode = PasswordRevealMode.Hidden,
            MaxLength = 128
        };
        ctx.ConfirmPasswordBox = new PasswordBox
        {
            PlaceholderText = ctx.Localizer.GetLocalizedString("backupPassphraseConfirm"),
            PasswordRevealMode = PasswordRevealMode.Hidden,
            MaxLength = 128
        };
        CheckBox optionBox = new()
        {
            Content = ctx.Localizer.GetLocalizedString("backupShowPassphrase"),
            IsChecked = false
        };
        // The checkbox starts unchecked, which matches the Hidden reveal mode on both boxes.
        optionBox.Checked += ctx.OnOptionChecked;
        optionBox.Unchecked += ctx.OnOptionUnchecked;
        ctx.WarningBar = new InfoBar
        {
            IsOpen = true,
            IsClosable = false,
            Severity = InfoBarSeverity.Informational,
            Title = ctx.Localizer.GetLocalizedString("Tip"),
            Message = ctx.Localizer.GetLocalizedString("exportBackupTip")
        };
        ctx.DescriptionText = new TextBlock
        {
            Text = ctx.Localizer.GetLocalizedString("backupPassphraseConfirmLabel") + ":",
            FontWeight = FontWeights.SemiBold,
            FontSize = 13
        };
        ctx.StatusText = new TextBlock
        {
            Text = ctx.Localizer.GetLocalizedString("backupPassphraseHint"),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12,
            Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"]
        };
        // The ring starts collapsed and inactive, so it takes no space until it is shown.
        ctx.Spinner = new ProgressRing
        {
            IsActive = false,
            Visibility = Visibility.Collapsed,
            Width = 28,
            Height = 28,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // The children's order is the visual order, top to bottom.
        StackPanel panel = new()
        {
            Spacing = 12,
            MinWidth = 380,
            Children =
            {
                ctx.WarningBar,
                ctx.NewPasswordBox,
                ctx.DescriptionText,
                ctx.ConfirmPasswordBox,
                optionBox,
                ctx.StatusText,
                ctx.Spinner
            }
        };

        ctx.Dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = GetRequestedTheme(),
            Title = ctx.Localizer.GetLocalizedString("backupExportTitle"),
            Content = panel,
            PrimaryButtonText = ctx.Localizer.GetLocalizedString("backupExportButton"),
            CloseButtonText = ctx.Localizer.GetLocalizedString("storageCancel"),
            DefaultButton = ContentDialogButton.Primary,
            IsPrimaryButtonEnabled = false
        };
        ctx.Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"];
        // Alpha 255 makes this brush fully opaque.
        ctx.SecondaryBrush = new SolidColorBrush(Windows.UI.Color.FromArgb(255, 148, 163, 181));
        ctx.PrimaryBrush = new SolidColorBrush(Microsoft.UI.Colors.DodgerBlue);
        ctx.NewPasswordBox.PasswordChanged += ctx.OnNewPasswordChanged;
        ctx.ConfirmPasswordBox.PasswordChanged += ctx.OnConfirmPasswordChanged;
        ctx.Succeeded = false;
        // Every handler is attached only after all context fields are set and before the dialog is
        // shown.
        ctx.Dialog.PrimaryButtonClick += ctx.OnExportPrimaryButtonClick;

        await ctx.Dialog.ShowAsync();

        // Succeeded starts false and is only read here after the dialog closes; the success
        // message appears only when the export handler set it.
        if (ctx.Succeeded)
        {
            await WarnAsync(
                ctx.Localizer.GetLocalizedString("backupExportSuccessTitle"),
                $"{ctx.Localizer.GetLocalizedString("backupExportSuccessBody1")}\n{ctx.SelectedFile.Path}\n{ctx.Localizer.GetLocalizedString("backupExportSuccessBody2")}");
        }
    }

    /// <summary>
    /// Holds the import dialog's controls and the encrypted bytes; Backup holds the decrypted
    /// result and is null after a failure.
    /// </summary>
    private sealed class ImportDialogContext
    {
        public ContentDialog Dialog;
        public PasswordBox PasswordBox;
        public ProgressRing ProgressRing;
        public byte[] EncryptedData;
        public BackupRoot Backup;
        public InfoBar InfoBar;
        public ILocalizer Localizer;

        /// <summary>
        /// This is an async void event handler, so the dialog would not wait for it; the deferral
        /// below keeps the dialog open during decryption.
        /// </summary>
        public async void OnImportPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            var input = new DecryptionInput();
            input.Context = this;
            // The password is read here on the UI thread because the worker thread below cannot
            // touch the PasswordBox.
            input.Password = PasswordBox.Password;

            if (string.IsNullOrEmpty(input.Password))
            {
                // An empty password keeps the dialog open and shows no error.
                args.Cancel = true;
                return;
            }

            // The deferral is taken only after validation, and it must be completed on every path;
            // the finally block guarantees this.
            var def = args.GetDeferral();

            ProgressRing.Visibility = Visibility.Visible;
            ProgressRing.IsActive = true;
            PasswordBox.IsEnabled = false;
            // Disabling the input and both buttons prevents a second click or a cancel while
            // decryption runs.
            Dialog.IsPrimaryButtonEnabled = false;
            Dialog.IsSecondaryButtonEnabled = false;

            try
            {
                // Task.Run moves decryption off the UI thread; the await resumes on the UI thread,
                // so the catch blocks can update controls.
                Backup = await Task.Run(() => input.Decrypt());
            }
            catch (BackupCryptoService.BackupException ex)
            {
                // Cancelling keeps the dialog open, and the controls are re-enabled so the user
                // can retry with another passphrase.
                args.Cancel = true;
                Backup = null;

                ProgressRing.IsActive = false;
                ProgressRing.Visibility = Visibility.Collapsed;
                PasswordBox.IsEnabled = true;
                Dialog.IsPrimaryButtonEnabled = true;
                Dialog.IsSecondaryButtonEnabled = true;
                InfoBar.Severity = InfoBarSeverity.Error;
                // Backup errors go through LocalizeBackupError, while any other exception shows a
                // generic prefix plus its raw message.
                InfoBar.Message = LocalizeBackupError(ex.Message);
            }
            catch (Exception ex)
            {
                args.Cancel = true;
                Backup = null;

                ProgressRing.IsActive = false;
                ProgressRing.Visibility = Visibility.Collapsed;
                PasswordBox.IsEnabled = true;
                Dialog.IsPrimaryButtonEnabled = true;
                Dialog.IsSecondaryButtonEnabled = true;
                InfoBar.Severity = InfoBarSeverity.Error;
                InfoBar.Message = Localizer.GetLocalizedString("backupExportError") + ": " + ex.Message;
            }
            finally { def.Complete(); }
        }
    }

    /// <summary>
    /// Shows a title and message with Close as the default button; choosing the primary button
    /// switches the main tab view to index 3.
    /// </summary>
    private async Task WarnAsync(string title, string content)
    {
        var dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = GetRequestedTheme(),
            Title = title,
            Content = content,
            PrimaryButtonText = String("Overwrite"),
            CloseButtonText = String("Close"),
            DefaultButton = ContentDialogButton.Close
        };

        var result = await dialog.ShowAsync();
        // Count > 3 keeps index 3 in range: with exactly three tabs the indices run 0 to 2, so
        // nothing changes.
        if (result == ContentDialogResult.Primary && MainTabView != null && MainTabView.TabItems.Count > 3)
        {
            MainTabView.SelectedIndex = 3;
        }
    }
}
