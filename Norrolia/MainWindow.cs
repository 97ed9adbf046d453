/*
 * The window handles one-time startup setup, an about-style info dialog, restoring an encrypted
 * backup, and revealing sensitive clips. On first activation it sizes and centers the window,
 * loads localization and settings, and then refreshes theme, tier, mode and pin displays.
 * ImportBackup reads a picked file into an ImportDialogContext and runs a password dialog whose
 * handlers live on that context. The restore goes ahead only if the context holds a non-null
 * Backup afterwards and the user confirms. Copying a sensitive clip first goes through
 * EnsureUnlockAsync, which shows an UnlockDialog only when the access service is not already
 * unlocked.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Norrolia.Core.Models;
using Norrolia.Core.Services;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.Storage.Pickers;
using WinRT.Interop;
using WinUI3Localizer;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Activated can fire many times, so _isInitialized is set before the first await. A second
    /// activation during the awaits below then returns at once instead of running setup again.
    /// </summary>
    private async void OnActivated(object sender, WindowActivatedEventArgs args)
    {
        if (_isInitialized) return;
        _isInitialized = true;

        var hwnd = WindowNative.GetWindowHandle(this);
        var windowId = Win32Interop.GetWindowIdFromWindow(hwnd);
        var appWindow = AppWindow.GetFromWindowId(windowId);
        // AppWindow.Resize works in pixels, so each side of the 601x448 size is passed through
        // NativeWindowMethods.ScaleToDpi with this window's handle first.
        appWindow.Resize(new Windows.Graphics.SizeInt32(NativeWindowMethods.ScaleToDpi(hwnd, 601), NativeWindowMethods.ScaleToDpi(hwnd, 448)));
        // Keeps the AppWindow in the class's static field so other members can reach it after
        // setup.
        MainWindow.appWindow = appWindow;

        var displayArea = DisplayArea.GetFromWindowId(windowId, DisplayAreaFallback.Primary);
        if (displayArea != null)
        {
            var workArea = displayArea.WorkArea;
            var windowSize = appWindow.Size;
            // Centers the window within the work area, offset by the area's origin. For example, a
            // 1920-wide area at X 0 and an 800-wide window give (1920-800)/2+0 = 560. Integer
            // division drops half pixels.
            var x = (workArea.Width - windowSize.Width) / 2 + workArea.X;
            var y = (workArea.Height - windowSize.Height) / 2 + workArea.Y;
            appWindow.Move(new Windows.Graphics.PointInt32(x, y));
        }

        // Set taskbar icon
        appWindow.SetIcon("Assets/Logo_01.ico");

        // The localizer is initialized before any step below that reads localized text.
        await InitializeLocalizerAsync();
        ApplyAppIcon();
        ApplyWindowSettings();
        // When the settings service or its Current is missing, pinned items are not grouped in the
        // All tab but are grouped in typed tabs.
        GetViewModel().GroupPinnedInAllTab = App.GetSettingsService()?.Current?.GroupPinnedInAllTab ?? false;
        GetViewModel().GroupPinnedInTypedTabs = App.GetSettingsService()?.Current?.GroupPinnedInTypedTabs ?? true;
        UpdatePinTooltip();

        // A failed language switch is ignored, and startup continues in whatever language the
        // localizer already has.
        try { await Localizer.Get().SetLanguage(App.GetLanguageTag()); }
        catch (Exception) { }
        UpdateLanguageMenu();

        // Mica follows the current state of the toggle control.
        ApplyMicaToWindow(atMicaButton.IsOn);

        var theme = App.GetSettingsService()?.Current.AppTheme ?? "System";
        // Light is chosen only when the stored theme equals this lookup string, ignoring case.
        // Every other value yields Dark.
        if (Content is FrameworkElement root)
            root.RequestedTheme = theme.Equals(ResourceLookup.GetString(1136845006), StringComparison.OrdinalIgnoreCase)
                ? ElementTheme.Light : ElementTheme.Dark;
        ApplyThemeToMenus();

        // Uses a lookup string as the tier when the license service or its tier is null.
        UpdateTierDisplay(App.GetLicenseService()?.CurrentTier ?? ResourceLookup.GetString(1136847946));
        ApplyTranslations();
        UpdateModeDisplay();
        UpdatePinnedOnlyButton();
        // Focus goes to the search box last, after all displays are refreshed.
        ClipSearchBox.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Fire-and-forget modal with only a Close button. It uses the same dialog theme as the rest of
    /// the window.
    /// </summary>
    private async void ShowInfoDialog()
    {
        var dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = GetDialogTheme(),
            Title = GetLocalizedText(ResourceLookup.GetString(1136849063)),
            Content = GetLocalizedText(ResourceLookup.GetString(1136849038)),
            CloseButtonText = GetLocalizedText(ResourceLookup.GetString(1136845222)),
            DefaultButton = ContentDialogButton.Close
        };

        await dialog.ShowAsync();
    }

    private async void ImportBackup()
    {
        var ctx = new ImportDialogContext();
        ctx.Localizer = Localizer.Get();

        // Without the repository or settings service nothing could be restored, so the user gets a
        // message before any file is picked.
        if (App.GetClipRepository() == null || App.GetSettingsService() == null)
        {
            await ShowMessageAsync(
                ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136851761)),
                ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136852050)));
            return;
        }

        var picker = new FileOpenPicker
        {
            SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
            FileTypeFilter = { ResourceLookup.GetString(1136852472) }
        };
        // A desktop WinUI picker must be tied to a window handle before it is shown.
        InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(this));

        var file = await picker.PickSingleFileAsync();
        // A cancelled pick returns null and ends the import silently.
        if (file == null) return;

        try
        {
            // The whole file is read into memory. Read failures show the exception message
            // appended to a localized error.
            ctx.EncryptedData = File.ReadAllBytes(file.Path);
        }
        catch (Exception ex)
        {
            await ShowMessageAsync(
                ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136851743)),
                ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136850173)) + ResourceLookup.GetString(1136852665) + ex.Message);
            return;
        }

        // Password input is capped at 128 characters. Peek mode lets the user briefly reveal it.
        ctx.PasswordBox = new PasswordBox
        {
            PlaceholderText = ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136850141)),
            PasswordRevealMode = PasswordRevealMode.Peek,
            MaxLength = 128
        };
        ctx.InfoBar = new InfoBar
        {
            IsOpen = true,
            IsClosable = false,
            Severity = InfoBarSeverity.Informational,
            Message = ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136850107))
        };
        // The progress ring starts inactive and collapsed.
        ctx.ProgressRing = new ProgressRing
        {
            IsActive = false,
            Visibility = Visibility.Collapsed,
            Width = 28,
            Height = 28,
            HorizontalAlignment = HorizontalAlignment.Center
        };

        var panel = new StackPanel { Spacing = 12, MinWidth = 380 };
        panel.Children.Add(ctx.InfoBar);
        panel.Children.Add(ctx.PasswordBox);
        panel.Children.Add(ctx.ProgressRing);

        ctx.Dialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = GetDialogTheme(),
            Title = ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136850079)),
            Content = panel,
            PrimaryButtonText = ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136850047)),
            CloseButtonText = ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136845526)),
            DefaultButton = ContentDialogButton.Primary,
            IsPrimaryButtonEnabled = false
        };

        ctx.PasswordBox.PasswordChanged += ctx.OnPasswordChanged;
        // Backup is cleared before showing the dialog, so the null check afterwards reflects only
        // this dialog's outcome.
        ctx.Backup = null;
        ctx.Dialog.PrimaryButtonClick += ctx.OnPrimaryButtonClick;

        // Closing, cancelling, or a primary click that left Backup null all end the import here.
        if (await ctx.Dialog.ShowAsync() != ContentDialogResult.Primary || ctx.Backup == null)
            return;

        var clipCount = ctx.Backup.Sections.Clips.Count;
        var snippetCount = ctx.Backup.Sections.Snippets.Count;

        // Close is the default button, so pressing Enter on this confirmation dismisses it rather
        // than starting the restore.
        var confirmDialog = new ContentDialog
        {
            XamlRoot = Content.XamlRoot,
            RequestedTheme = GetDialogTheme(),
            Title = ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136850000)),
            Content = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Text = string.Format(ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136849983)), clipCount, snippetCount)
                    + ResourceLookup.GetString(1136852641)
                    + ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136849950))
                    + ResourceLookup.GetString(1136852641)
                    + ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136850429))
            },
            PrimaryButtonText = ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136850393)),
            CloseButtonText = ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136845526)),
            DefaultButton = ContentDialogButton.Close
        };

        if (await confirmDialog.ShowAsync() != ContentDialogResult.Primary)
            return;

        try
        {
            // Conversion, restore and settings run in one try block. If the repository restore
            // throws, the backup settings are not applied and the exception text is shown.
            var clips = BackupService.ToClipItems(ctx.Backup.Sections.Clips);
            var snippets = BackupService.ToSnippetItems(ctx.Backup.Sections.Snippets);
            App.GetClipRepository().RestoreFromBackup(clips, snippets, ctx.Backup.Sections.Images, ctx.Backup.IncludeImages);
            ApplyBackupSettings(ctx.Backup.Sections.Settings);
            await ShowMessageAsync(
                ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136850362)),
                ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136850332)));
        }
        catch (Exception ex)
        {
            await ShowMessageAsync(
                ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136850288)),
                ctx.Localizer.GetLocalizedString(ResourceLookup.GetString(1136850258)) + ResourceLookup.GetString(1136852641) + ex.Message);
        }
    }

    private async void OnCopyClipMenuClick(object sender, RoutedEventArgs e)
    {
        // Any use of the menu item resets the activity timer, even when nothing else happens.
        App.GetAccessService()?.ResetActivityTimer();
        // Only a sensitive ClipItem carried in the item's Tag is handled here. Other clips fall
        // through with no action.
        if (sender is MenuFlyoutItem { Tag: ClipItem clip }
            && clip.IsSensitive)
        {
            var canAccess = await EnsureUnlockAsync(AccessMode.Access);
            if (!canAccess) return;
            // Auto-hide is suspended once access is granted and before the reveal dialog opens.
            SuspendAutoHide();
            // Find the original ClipItem (with Content preserved)
            var originalClip = _clipRepository.GetAllClips()
                .FirstOrDefault(c => c.Id == clip.Id);
            // If no stored clip has this Id, the localized NoContent text is shown, and choosing
            // Copy would copy that text.
            var content = originalClip != null ? originalClip.Content : GetLocalizedText("NoContent");
            var textBox = new Microsoft.UI.Xaml.Controls.TextBox
    {
        Text = content,
        IsReadOnly = true,
        AcceptsReturn = true,
        TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap,
        MaxHeight = 300,
                FontFamily = new FontFamily("Cascadia Code, Consolas, monospace"),
        FontSize = 13
    };

            var dialog = new ContentDialog
            {
                XamlRoot = Content.XamlRoot,
                RequestedTheme = GetDialogTheme(),
                Title = string.Format(GetLocalizedText("BreathDialogTitle"), GetHumanType(clip.SensitiveType)),
                Content = textBox,
                CloseButtonText = GetLocalizedText("DimDialogButtonClose"),
                PrimaryButtonText = GetLocalizedText("DimDialogButtonCopy"),
                DefaultButton = ContentDialogButton.Close
            };

            var result = await dialog.ShowAsync();
            if (result == ContentDialogResult.Primary)
            {
                // Copying happens only on the primary button, and a flash message follows.
                SafeCopyToClipboard(content);
                ShowFlashMessage();
            }
        }
    }

    /// <summary>
    /// Returns true without any dialog when the access service exists and is unlocked. If the
    /// service is null, the unlock dialog is always shown.
    /// </summary>
    private async Task<bool> EnsureUnlockAsync(AccessMode mode)
    {
        if (App.GetAccessService() != null && App.GetAccessService().IsUnlocked)
            return true;

        var dialog = new UnlockDialog { XamlRoot = Content.XamlRoot };
        dialog.SetAccessMode(mode);
        var result = await dialog.ShowAsync();

        // After the dialog, access counts as granted if the dialog reports it or if the service
        // has become unlocked meanwhile.
        if (dialog.IsAccessGranted() || (App.GetAccessService() != null && App.GetAccessService().IsUnlocked))
            return true;

        return false;
    }
}
