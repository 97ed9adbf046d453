/*
 * Part of the main window: click handlers and code-built dialogs for copying clips to the
 * clipboard, deactivating the license, entering a backup password, editing snippets and switching
 * the timeline view. Each dialog is attached to this window through Content.XamlRoot and takes its
 * theme from GetDialogTheme(). Clip and snippet data come from and go back to GetViewModel().
 * Clipboard writes go through _clipboardService. Sensitive clips take their own path, gated by
 * RequestAccessAsync and re-read from the database.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Norrolia.Core.Services;
using Norrolia.Core.Models;
using WinUI3Localizer;

#pragma warning disable CS1998
namespace Norrolia;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Writes a non-sensitive clip (image bytes or text) back to the clipboard and shows
    /// an error dialog when that fails.
    /// </summary>
    private async Task CopyClipToClipboardAsync(ClipItem clip)
    {
        // Sensitive clips are never copied by this method; the right-tap menu handler copies them
        // only after access is granted.
        if (clip == null || clip.IsSensitive) return;
        try
        {
            if (clip.IsImage)
            {
                // Image bytes are fetched from the view model by clip Id, not taken from the clip
                // itself; missing or empty data ends the call without showing any dialog.
                var imageData = GetViewModel().GetImageData(clip.Id);
                if (imageData == null || imageData.Length == 0) return;
                await _clipboardService.CopyToClipboardAsync(imageData);
            }
            else
            {
                if (string.IsNullOrEmpty(clip.Content)) return;
                await _clipboardService.CopyToClipboardAsync(clip.Content);
            }
        }
        catch (Exception ex)
        {
            // Reached only when a lookup or clipboard write throws; the exception message is
            // appended to a localized prefix.
            var errorDialog = new ContentDialog
            {
                XamlRoot = Content.XamlRoot,
                RequestedTheme = GetDialogTheme(),
                Title = ResourceLookup.GetString(1136849120),
                Content = ResourceLookup.GetString(1136849119) + ex.Message,
                CloseButtonText = ResourceLookup.GetString(1136845429)
            };
            await errorDialog.ShowAsync();
        }
    }

    private async void OnCopyPreviewClick(object sender, RoutedEventArgs e)
    {
        // If no clip is being previewed, _previewClip is null and the copy returns at once.
        await CopyClipToClipboardAsync(_previewClip);
    }

    private static async Task NoOpAsync()
    {
        await Task.CompletedTask;
    }

    private async void OnDeactivateLicenseClick(object sender, RoutedEventArgs e)
    {
        // Without a license service the click does nothing and no confirmation is shown.
        if (App.GetLicenseService() == null) return;
        var dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = GetDialogTheme(),
            Title = Localize(ResourceLookup.GetString(1136845126)),
            Content = Localize(ResourceLookup.GetString(1136845090)),
            PrimaryButtonText = Localize(ResourceLookup.GetString(1136845068)),
            CloseButtonText = Localize("Common.Dialog_Cancel"),
            DefaultButton = ContentDialogButton.Close
        };
        // Close is the default button, so pressing Enter or dismissing the dialog leaves the
        // license as it is; only the primary button continues.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;

        // Disabled before the awaited call so a second click cannot start another deactivation
        // while the first is running.
        DeactivateLicenseButton.IsEnabled = false;
        try
        {
            await App.GetLicenseService().DeactivateLicenseAsync();
        }
        catch (Exception)
        {
        }
        // The license UI and info are refreshed whether or not deactivation threw.
        UpdateLicenseUi();
        RefreshLicenseInfo();
    }

    /// <summary>
    /// Shows a password entry dialog and opens the encrypted backup with it. Errors are shown
    /// inline in the dialog, which then stays open for another attempt.
    /// </summary>
    private async Task<VaultBackupRoot?> DialogEncryptedBackupAsync(byte[] backupBytes)
    {
        var localizer = Localizer.Get();

        var passwordBox = new PasswordBox { PlaceholderText = localizer.GetLocalizedString("Common.Vault_Backup_Password"), Margin = new Thickness(0, 8, 0, 12) };
        var progressRing = new ProgressRing { Width = 20, Height = 20, Visibility = Visibility.Collapsed, IsActive = false };

        var dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = GetDialogTheme(),
            Title = localizer.GetLocalizedString("Common.Vault_Backup_Enter_Password"),
            PrimaryButtonText = localizer.GetLocalizedString("Common.Vault_Backup_Create_Encrypted"),
            CloseButtonText = localizer.GetLocalizedString("Common.Dialog_Cancel"),
            DefaultButton = ContentDialogButton.Primary,
            Width = 460,
        };

        // The InfoBar is open from the start with an empty message; only its text changes when an
        // attempt fails.
        var errorInfo = new InfoBar { Severity = InfoBarSeverity.Error, IsOpen = true, Message = "", Margin = new Thickness(0, 0, 0, 8) };

        var panel = new StackPanel { Spacing = 0 };
        panel.Children.Add(passwordBox);
        panel.Children.Add(new StackPanel { Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal, Spacing = 8, Children = { errorInfo, progressRing } });
        dialog.Content = panel;

        // Written by the click handler and read after ShowAsync returns, so it carries the
        // decrypted result out of the dialog.
        VaultBackupRoot? backupRoot = null;
        dialog.PrimaryButtonClick += async (_, eventArgs) =>
        {
            var pw = passwordBox.Password;
            // An empty password keeps the dialog open without any message.
            if (string.IsNullOrEmpty(pw)) { eventArgs.Cancel = true; return; }

            // The deferral holds the dialog open until Complete is called in finally, so ShowAsync
            // cannot report Primary before backupRoot has been set.
            var deferral = eventArgs.GetDeferral();
            progressRing.Visibility = Visibility.Visible; progressRing.IsActive = true;
            passwordBox.IsEnabled = false;
            dialog.IsPrimaryButtonEnabled = false; dialog.IsSecondaryButtonEnabled = false;

            try
            {
                // Decryption runs on a worker thread so the progress ring keeps animating; the
                // code after the await updates controls again.
                backupRoot = await Task.Run(() => BackupCryptoService.DecryptBackup(backupBytes, pw));
            }
            catch (BackupCryptoService.BackupException be)
            {
                // Cancel keeps the dialog open, and every control disabled above is re-enabled for
                // another try; backup errors show a sanitized message, while any other error shows
                // a generic title plus the raw exception text.
                eventArgs.Cancel = true; backupRoot = null;
                progressRing.IsActive = false; progressRing.Visibility = Visibility.Collapsed;
                passwordBox.IsEnabled = true;
                dialog.IsPrimaryButtonEnabled = true; dialog.IsSecondaryButtonEnabled = true;
                errorInfo.Severity = InfoBarSeverity.Error; errorInfo.Message = SanitizeForInfoBar(be.Message);
            }
            catch (Exception ex)
            {
                eventArgs.Cancel = true; backupRoot = null;
                progressRing.IsActive = false; progressRing.Visibility = Visibility.Collapsed;
                passwordBox.IsEnabled = true;
                dialog.IsPrimaryButtonEnabled = true; dialog.IsSecondaryButtonEnabled = true;
                errorInfo.Severity = InfoBarSeverity.Error; errorInfo.Message = localizer.GetLocalizedString("Common.Error_Dialog_Title") + ex.Message;
            }
            finally { deferral.Complete(); }
        };

        // Cancelling returns null; a successful decrypt returns the root set by the handler.
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return null;
        return backupRoot;
    }

    private async void OnEditSnippetClick(object sender, RoutedEventArgs e)
    {
        // The menu item's Tag must hold the SnippetItem to edit; anything else ignores the click.
        if (sender is not MenuFlyoutItem menuItem) return;
        if (menuItem.Tag is not SnippetItem snippet) return;
        await ShowSnippetDialogAsync(snippet);
    }

    /// <summary>
    /// Create/edit a snippet: opens a dialog with Title, the short text to type (Shortcut,
    /// e.g. ":addr") and the Content to paste, each one a TextBox (multi-line + fixed
    /// height for Content so longer text can be written comfortably). <paramref name="snippet"/>
    /// null = create a new one ("New"); otherwise edit the given snippet ("Edit") - in both
    /// cases via <c>SaveSnippet</c>.
    /// </summary>
    private async Task ShowSnippetDialogAsync(SnippetItem? snippet)
    {
        var titleBox = new Microsoft.UI.Xaml.Controls.TextBox { Header = Localize("Common.Snippet_Title_Placeholder"), PlaceholderText = Localize("Common.Snippet_Title_Placeholder"), Margin = new Microsoft.UI.Xaml.Thickness(0, 0, 0, 10) };
        var shortcutBox = new Microsoft.UI.Xaml.Controls.TextBox { Header = Localize("Common.Snippet_Shortcut_Placeholder"), PlaceholderText = Localize("Common.Snippet_Shortcut_Placeholder"), Margin = new Microsoft.UI.Xaml.Thickness(0, 0, 0, 15) };
        var contentBox = new Microsoft.UI.Xaml.Controls.TextBox { Header = Localize("Common.Snippet_Text"), AcceptsReturn = true, TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap, Height = 150 };
        // When editing, the three boxes are prefilled so unchanged fields are saved back as they
        // were.
        if (snippet != null) { titleBox.Text = snippet.Title; shortcutBox.Text = snippet.Shortcut; contentBox.Text = snippet.Content; }

        var panel = new StackPanel();
        panel.Children.Add(titleBox);
        panel.Children.Add(shortcutBox);
        panel.Children.Add(contentBox);

        var dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = GetDialogTheme(),
            Title = snippet == null ? Localize("Common.Snippet_New_Title") : Localize("Common.Snippet_Edit_Title"),
            PrimaryButtonText = Localize("Common.Snippet_Save"),
            CloseButtonText = Localize("Common.Dialog_Cancel"),
            DefaultButton = ContentDialogButton.Primary,
            Content = panel
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
        // A blank title or content discards the input without a message; a blank shortcut is still
        // saved.
        if (string.IsNullOrWhiteSpace(titleBox.Text) || string.IsNullOrWhiteSpace(contentBox.Text)) return;
        // A new snippet passes Id 0, for example SaveSnippet(0, "Home", ":addr", text), while an
        // edit passes the existing snippet's Id.
        var snippetId = snippet?.Id ?? 0;
        GetViewModel().SaveSnippet(snippetId, titleBox.Text, shortcutBox.Text, contentBox.Text);
    }

    /// <summary>
    /// Toggles the timeline view and stores the choice. On the free tier an info dialog is
    /// shown instead.
    /// </summary>
    private async void OnTimelineToggleClick(object sender, RoutedEventArgs e)
    {
        var freeTier = ResourceLookup.GetString(1136847946);
        // If the settings service or its Current value is missing, the fallback is the free-tier
        // string itself, so the user is treated as free tier; the comparison ignores case.
        if ((App.GetSettingsService()?.Current?.LicenseTier ?? freeTier).Equals(freeTier, StringComparison.OrdinalIgnoreCase))
        {
            var upgradeDialog = new ContentDialog
            {
                Title = Localize(ResourceLookup.GetString(1136851587)),
                Content = Localize(ResourceLookup.GetString(1136850688)),
                CloseButtonText = Localize(ResourceLookup.GetString(1136845222)),
                XamlRoot = Content.XamlRoot,
                RequestedTheme = GetDialogTheme()
            };
            // These two dialog resources are overridden with 160 and 380 for this dialog only.
            upgradeDialog.Resources[ResourceLookup.GetString(1136851525)] = 160d;
            upgradeDialog.Resources[ResourceLookup.GetString(1136851513)] = 380d;
            await upgradeDialog.ShowAsync();
            return;
        }

        // The view model flag is flipped first, then the icon is updated, then SaveTimelineMode is
        // passed to Update to persist the new state.
        GetViewModel().IsTimelineMode = !GetViewModel().IsTimelineMode;
        UpdateTimelineIcon();
        App.GetSettingsService()?.Update(SaveTimelineMode);
    }

    private async void OnClipRightTapped(object sender, RoutedEventArgs e)
    {
        // The activity timer is reset on every invocation, even when the tag holds no clip.
        App.GetActivityService()?.ResetActivityTimer();
        var menuItem = sender as MenuFlyoutItem;
        if (menuItem?.Tag is not ClipItem clip) return;
        // Non-sensitive clips are not copied by this handler.
        if (clip.IsSensitive)
        {
            // If access is refused, the handler returns without touching the clipboard.
            if (!await RequestAccessAsync(AccessMode.Access)) return;

            // The clip is read again from the database instead of using the menu item's copy, so
            // the current stored content is what gets copied.
            var latestItem = _databaseService.GetAllClips().FirstOrDefault(c => c.Id == clip.Id);
            // Empty content, or content still equal to the "[Encrypted]" marker, is not copied.
            if (latestItem != null && !string.IsNullOrEmpty(latestItem.Content) && latestItem.Content != "[Encrypted]")
            {
                // When the content is not copied, no message is shown.
                await _clipboardService.CopyToClipboardAsync(latestItem.Content);
            }
        }
    }
}
