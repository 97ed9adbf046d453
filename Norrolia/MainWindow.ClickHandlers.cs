/*
 * Implements the main window's click handlers for secure notes, securing clips, snippets, license
 * activation, clip deletion and clipboard paste. Secure-note and clip-securing actions first check
 * `App.Instance.HasUltimateAccess` and show a message dialog when it is not true. Confirmed
 * actions go to the view model through `_vm` or `GetViewModel()`, and the affected list is then
 * refreshed. Each dialog takes the window's `XamlRoot` and the theme from `GetDialogTheme()`.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Norrolia.Core.Models;
using Norrolia.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Windowing;
using Windows.Graphics;
using Windows.UI;
using Windows.Storage.Streams;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// A null `note` means add and a non-null one means edit. The access check runs before any
    /// controls are built, so a blocked user never sees the form.
    /// </summary>
    private async Task ShowEditSecureNoteDialogAsync(SecureNote? note = null)
    {
        if (App.Instance?.HasUltimateAccess != true)
        {
            await ShowMessageDialogAsync(L("Premium", "高级功能"), L("Pro or above is required for secure notes.", "使用安全记事本功能需要 Pro 及以上档位。"));
            return;
        }
        var titleBox = new TextBox { Header = L("Title", "标题"), PlaceholderText = L("Account, recovery code", "如：网站账户、恢复码"), Margin = new Thickness(0, 0, 0, 10) };
        var categoryBox = new ComboBox { Header = L("Category", "分类"), HorizontalAlignment = HorizontalAlignment.Stretch, Margin = new Thickness(0, 0, 0, 10) };
        categoryBox.Items.Add(L("Account", "账户"));
        categoryBox.Items.Add(L("Seed / Private Key", "种子短语 / 私钥"));
        categoryBox.Items.Add(L("Password", "密码"));
        categoryBox.Items.Add(L("Private", "私密"));
        categoryBox.Items.Add(L("Recovery Info", "恢复信息"));
        categoryBox.Items.Add(L("Identity", "身份信息"));
        categoryBox.Items.Add(L("Financial", "财务账户"));
        categoryBox.Items.Add(L("Contract", "合同 / 协议"));
        categoryBox.Items.Add(L("Other", "其他"));
        categoryBox.SelectedIndex = 0;
        var contentBox = new TextBox { Header = L("Content", "内容"), PlaceholderText = L("Credentials, seed phrase, private key, recovery code, etc.", "账号、密码、种子短语、私钥或恢复信息"), AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 120, FontFamily = new FontFamily("Consolas") };
        // Category round-trips by index, so the order of the items above must line up with the
        // `SecureNoteCategory` values. For example, a note whose category casts to 2 selects the
        // third item, "Password".
        if (note is not null) { titleBox.Text = note.Title; categoryBox.SelectedIndex = (int)note.Category; contentBox.Text = note.Content; }
        var panel = new StackPanel { Spacing = 4 };
        panel.Children.Add(titleBox); panel.Children.Add(categoryBox); panel.Children.Add(contentBox);
        var dialog = new ContentDialog { XamlRoot = Content.XamlRoot, RequestedTheme = GetDialogTheme(), Title = note is null ? L("Add Secure Note", "添加安全记事") : L("Edit Secure Note", "编辑安全记事"), PrimaryButtonText = L("Save", "保存"), CloseButtonText = L("Cancel", "取消"), DefaultButton = ContentDialogButton.Primary, Content = panel };
        // Saving is silently skipped when the title or content is empty or only whitespace. The
        // title is trimmed but the content is stored exactly as typed.
        if (await dialog.ShowAsync() == ContentDialogResult.Primary && !string.IsNullOrWhiteSpace(titleBox.Text) && !string.IsNullOrWhiteSpace(contentBox.Text))
        {
            // The category is stored as the enum member's name, not its index.
            var category = ((SecureNoteCategory)categoryBox.SelectedIndex).ToString();
            if (note is null) _vm.AddSecureNote(titleBox.Text.Trim(), contentBox.Text, category);
            else _vm.UpdateSecureNote(note.Id, titleBox.Text.Trim(), contentBox.Text, category);
            // The list is refreshed only after a successful save, so cancelling leaves it
            // untouched.
            RefreshSecureNoteList();
        }
    }

    /// <summary>
    /// The access check here repeats the one in `ShowEditSecureNoteDialogAsync`, and the activity
    /// timer is reset only once access passes.
    /// </summary>
    private async void MenuEditSecureNote_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is MenuFlyoutItem { Tag: SecureNote note })
        {
            if (App.Instance?.HasUltimateAccess != true)
            {
                await ShowMessageDialogAsync(L("Premium", "高级功能"), L("Pro or above is required for secure notes.", "使用安全记事本功能需要 Pro 及以上档位。"));
                return;
            }
            App.Instance?.ResetActivityTimer();
            await ShowEditSecureNoteDialogAsync(note);
        }
    }

    private async void MenuToggleSecure_Click(object sender, RoutedEventArgs e)
    {
        App.Instance?.ResetActivityTimer();
        // The activity timer is reset before any check. Clips that are already sensitive are
        // ignored without any message.
        if (sender is not MenuFlyoutItem { Tag: ClipItem item } || item.IsSensitive) return;

        if (App.Instance?.HasUltimateAccess != true)
        {
            await ShowMessageDialogAsync(L("Premium", "高级功能"), L("Pro or above is required to secure clips.", "保护剪切项需要 Pro 及以上档位。"));
            return;
        }
        // The clip's content is handed to `SecureExistingClip` only after `RequestAccessAsync` in
        // `AccessMode.Secure` returns true. A refused request changes nothing.
        if (await RequestAccessAsync(AccessMode.Secure))
        {
            _vm.SecureExistingClip(item.Id, item.Content);
            RefreshSearch();
        }
    }

    private async void ManageSnippets_Click(object? sender, RoutedEventArgs e)
    {
        // Passing null opens the snippet dialog without a preselected snippet.
        await ShowSnippetDialogAsync(null);
    }

    private async void ActivateButton_Click(object sender, RoutedEventArgs e)
    {
        if (App.Instance is null) { SetActivationStatus(L("Application context is unavailable.", "应用上下文不可用。")); return; }
        var licenseKey = ActivationKeyBox.Text?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(licenseKey)) { SetActivationStatus(L("Enter a license key.", "请输入激活码。")); return; }
        // The entry panel is hidden and the button disabled while the activation call runs, so a
        // second activation cannot start mid-request.
        ActivationPanel.Visibility = Visibility.Collapsed;
        ActivateButton.IsEnabled = false;
        ActivationProgress.Visibility = Visibility.Visible;
        ActivationProgress.IsActive = true;
        LicenseActivationResult result;
        try { result = await App.Instance!.ActivateLicenseAsync(licenseKey); }
        catch (Exception ex) { SetActivationStatus(string.Format(L("Activation failed: {0}", "激活失败: {0}"), ex.Message)); ShowApp(); return; }
        ShowApp();
        // On success the key box is cleared and the license and appearance displays are reapplied
        // before the confirmation. The tier is shown upper-cased, so "pro" appears as "PRO".
        if (result.Success)
        {
            ActivationKeyBox.Text = string.Empty;
            UpdateLicenseDisplay();
            ApplyAppearanceSettings();
            var dialog = new ContentDialog { XamlRoot = Content.XamlRoot, RequestedTheme = GetDialogTheme(), Title = L("Activated", "已激活"), Content = string.Format(L("License activated: {0}", "许可证已激活：{0}"), result.Tier.ToUpperInvariant()), CloseButtonText = L("OK", "确定") };
            await dialog.ShowAsync();
        }
        else { SetActivationStatus(result.ErrorMessage); }
    }

    private async void DeleteClipContext_Click(object sender, RoutedEventArgs e)
    {
        if (sender is MenuFlyoutItem { Tag: ClipItem item })
        {
            // `Close` is the default button so that pressing Enter cancels. Only pinned clips get
            // explanatory content; otherwise the body is an empty string.
            var dialog = new ContentDialog
            {
                XamlRoot = Content.XamlRoot,
                RequestedTheme = GetDialogTheme(),
                Title = item.IsPinned ? L("Unpin and Delete", "取消固定并删除") : L("Delete", "删除"),
                Content = item.IsPinned ? L("This clip is pinned. It will be unpinned and deleted after confirmation.", "此剪切项已固定，确认后将取消固定并删除。") : string.Empty,
                PrimaryButtonText = L("Delete", "删除"),
                CloseButtonText = L("Cancel", "取消"),
                DefaultButton = ContentDialogButton.Close
            };
            if (await dialog.ShowAsync() == ContentDialogResult.Primary)
            {
                GetViewModel().DeleteClipCommand.Execute(item);
            }
        }
    }

    private async void PasteFromClipboard_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Only text on the clipboard is read, and it replaces the whole note box. Any
            // clipboard exception is swallowed and leaves the box unchanged.
            var content = Windows.ApplicationModel.DataTransfer.Clipboard.GetContent();
            if (content.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.Text))
            {
                var text = await content.GetTextAsync();
                NoteContentBox.Text = text;
            }
        }
        catch { }
    }
}
