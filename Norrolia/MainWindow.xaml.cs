/*
 * Code-behind for the main clipboard window. It opens and closes a separate clip window and tracks
 * which window handle is in front. It writes text to the system clipboard and starts an STA
 * background thread for monitoring. It maps filter and pin-grouping controls onto the view model
 * and saved settings, and shows a preview panel for a clicked clip, either as a scaled image or as
 * cleaned text. Wheel and arrow-key scrolling of the clipboard and snippet lists keep a target
 * offset in fields, so quick repeated inputs add up before the view catches up. The Attach
 * handlers use flags so their hooks are added only once.
 */
using System;
using System.Text;
using Norrolia.Core.Models;
using Norrolia.Core.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.System;

using Clipboard = Windows.ApplicationModel.DataTransfer.Clipboard;
using DataPackage = Windows.ApplicationModel.DataTransfer.DataPackage;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// When a clip window is open (isPasting), this either closes it if it is the current
    /// foreground window, or stores the foreground handle and brings the clip window to the front.
    /// Otherwise it stores the foreground handle, builds a new ClipWindow and marks it as open.
    /// </summary>
    private void ToggleClipWindow()
    {
        // Each toggle counts as user activity.
        App.GetActivityTracker()?.ResetActivityTimer();
        if (isPasting && clipWindow != null)
        {
            var hwnd = GetCurrentWindowHandle();
            if (hwnd == clipWindowHandle)
            {
                clipWindow.Close();
            }
            else
            {
                // Stores the window that was in front before the clip window is brought forward.
                SetWindowHandle(hwnd);
                SetCurrentWindowHandle(clipWindowHandle);
            }
            return;
        }

        SetWindowHandle(GetCurrentWindowHandle());
        // The new clip window gets the same data key, services and vertical offset this window
        // holds.
        clipWindow = new ClipWindow(dataKey, clipStackService, offsetYPx, clipCacheService);
        clipWindowHandle = WinRT.Interop.WindowNative.GetWindowHandle(clipWindow);
        // Closed is subscribed before Activate, so a close is seen even if it happens right away.
        clipWindow.Closed += OnWindowClosing;

        clipWindow.Activate(); 

        SetCurrentWindowHandle(clipWindowHandle);
        // Set last, after the handle is recorded, so the next toggle takes the open-window branch
        // above.
        isPasting = true;
    }

    /// <summary>
    /// Tries at most three times and returns true on the first success. Each failure except the
    /// last sleeps 150 ms on the calling thread. For example, fail, sleep, fail, sleep, fail
    /// returns false after about 300 ms. Flush asks the clipboard to keep the data after this app
    /// exits.
    /// </summary>
    private bool CopyTextToClipboard(string text)
    {
        for (int attempt = 1; attempt <= 3; attempt++)
        {
            try
            {
                var dataPackage = new DataPackage();
                dataPackage.SetText(text);
                Clipboard.SetContent(dataPackage);
                Clipboard.Flush();
                return true;
            }
            catch (Exception)
            {
                if (attempt < 3)
                {
                    System.Threading.Thread.Sleep(150);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// The state object carries this window and its handle to the new thread. With a zero handle no
    /// thread starts, and monitoring is unpaused in both the monitor and the view model instead.
    /// </summary>
    private void StartMonitorThread()
    {
        MonitorStartState state = new MonitorStartState();
        state.Owner = this;
        state.Handle = GetWindowHandle();
        if (state.Handle == IntPtr.Zero)
        {
            clipboardMonitor.SetPaused(false);
            GetViewModel().IsMonitoringPaused = false;
            return;
        }

        System.Threading.Thread hookThread = new System.Threading.Thread(new System.Threading.ThreadStart(state.Run));
        // The thread runs state.Run in a single-threaded apartment. IsBackground stops it from
        // keeping the process alive at exit.
        hookThread.SetApartmentState(System.Threading.ApartmentState.STA);
        hookThread.IsBackground = true;
        hookThread.Name = ResourceLookup.Get(1136840506);
        hookThread.Start();
    }

    /// <summary>
    /// Copies only the search box's selected text. An empty selection does nothing, and any
    /// clipboard exception is caught and ignored.
    /// </summary>
    private void CopySelectedText(object sender, RoutedEventArgs e)
    {
        try
        {
            string selectedText = ClipboardSearchInput.SelectedText;
            if (string.IsNullOrEmpty(selectedText))
            {
                return;
            }

            var dataPackage = new DataPackage();
            dataPackage.SetText(selectedText);
            Clipboard.SetContent(dataPackage);
        }
        catch {}
    }

    private void ClearSearchBox(object sender, RoutedEventArgs e)
    {
        ClipboardSearchInput.Text = string.Empty;
    }

    private void FocusSearchBox(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        ClipboardSearchInput.Focus(FocusState.Programmatic);
        // Marking the accelerator handled stops its keystroke from being processed further.
        args.Handled = true;
    }

    private void UpdateTimelineIcon()
    {
        // Glyph and brush come from resource keys, chosen by whether timeline mode is on.
        if (GetViewModel().IsTimelineMode)
        {
            TimelineIcon.Glyph = ResourceLookup.Get(1136840464);
            TimelineIcon.Foreground = (Brush)Application.Current.Resources[ResourceLookup.Get(1136840455)];
            return;
        }

        TimelineIcon.Glyph = ResourceLookup.Get(1136838884);
        TimelineIcon.Foreground = (Brush)Application.Current.Resources[ResourceLookup.Get(1136845733)];
    }

    /// <summary>
    /// Each known selector item maps to one filter. Any other selection, including none, gives All.
    /// The pin tooltip is then refreshed because its setting depends on whether the All tab is
    /// shown.
    /// </summary>
    private void OnFilterSelectionChanged(SelectorBar sender, SelectorBarSelectionChangedEventArgs args)
    {
        if (sender.SelectedItem == FilterTextButton)
        {
            GetViewModel().ClipFilter = ClipTypeFilter.Text;
        }
        else if (sender.SelectedItem == FilterFilesButton)
        {
            GetViewModel().ClipFilter = ClipTypeFilter.Files;
        }
        else if (sender.SelectedItem == FilterImagesButton)
        {
            GetViewModel().ClipFilter = ClipTypeFilter.Images;
        }
        else if (sender.SelectedItem == FilterHtmlButton)
        {
            GetViewModel().ClipFilter = ClipTypeFilter.Html;
        }
        else if (sender.SelectedItem == FilterJsonButton)
        {
            GetViewModel().ClipFilter = ClipTypeFilter.Json;
        }
        else if (sender.SelectedItem == FilterXmlButton)
        {
            GetViewModel().ClipFilter = ClipTypeFilter.Xml;
        }
        else
        {
            GetViewModel().ClipFilter = ClipTypeFilter.All;
        }

        UpdatePinTooltip();
    }

    private void UpdatePinTooltip()
    {
        // The All tab has its own grouping flag, and every typed tab shares
        // GroupPinnedInTypedTabs. The four tooltip keys cover the two-by-two combinations of tab
        // kind and grouping state.
        bool isAllTab = GetViewModel().ClipFilter == ClipTypeFilter.All;
        bool grouped = isAllTab ? GetViewModel().GroupPinnedInAllTab : GetViewModel().GroupPinnedInTypedTabs;
        PinGroupingIcon.Glyph = grouped ? '\uE8FD'.ToString() : '\uE718'.ToString();
        string toolTip = isAllTab
            ? grouped
                ? ResourceLookup.Get(1136838754)
                : ResourceLookup.Get(1136838809)
            : grouped
                ? ResourceLookup.Get(1136838835)
                : ResourceLookup.Get(1136838891);
        ToolTipService.SetToolTip(PinGroupingToggle, GetString(toolTip));
    }

    /// <summary>
    /// Flips the grouping flag of the current tab kind in the view model and, when a settings
    /// service exists, saves it. The local next is captured so the saved value matches the one
    /// shown.
    /// </summary>
    private void OnTogglePinGroupingClick(object sender, RoutedEventArgs e)
    {
        if (GetViewModel().ClipFilter == ClipTypeFilter.All)
        {
            bool next = !GetViewModel().GroupPinnedInAllTab;
            GetViewModel().GroupPinnedInAllTab = next;
            App.GetSettingsService()?.Update(settings => settings.GroupPinnedInAllTab = next);
        }
        else
        {
            bool next = !GetViewModel().GroupPinnedInTypedTabs;
            GetViewModel().GroupPinnedInTypedTabs = next;
            App.GetSettingsService()?.Update(settings => settings.GroupPinnedInTypedTabs = next);
        }

        UpdatePinTooltip();
    }

    private void ShowFlashMessage()
    {
        StatusText.Visibility = Visibility.Visible;
        // The timer is created once and reused on later calls.
        if (statusHideTimer == null)
        {
            statusHideTimer = new DispatcherTimer();
            statusHideTimer.Interval = TimeSpan.FromSeconds(1.5);
            statusHideTimer.Tick += OnHideStatusTick;
        }

        // Stop then Start restarts the 1.5 second countdown, so each call keeps the status text
        // visible for a full interval.
        statusHideTimer.Stop();
        statusHideTimer.Start();
    }

    private void OnClipItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is not ClipItem item)
        {
            return;
        }

        // Sensitive clips are copied at once and never shown in the preview panel.
        if (item.IsSensitive)
        {
            GetViewModel().CopyClipCommand.Execute(item);
            return;
        }

        // Kept so the preview's copy button knows which clip it acts on.
        previewClip = item;

        if (item.IsImage)
        {
            DetailLabel.Text = item.ImageLabel;
            DetailText.Visibility = Visibility.Collapsed;
            PasteButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Visible;
            PasteButton.Content = GetString(ResourceLookup.Get(1136851702));
            ZoomImageContainer.Visibility = Visibility.Visible;

            // Falls back to 600 when the window content is not a FrameworkElement. The panel may
            // use 60% of the height but no less than 260. For example, 800 gives 480, while 300
            // gives 180, which is raised to 260.
            double availableHeight = (Content as FrameworkElement)?.ActualHeight ?? 600;
            DetailPanel.MaxHeight = Math.Max(260, availableHeight * 0.6);
            // Pixel size is divided by the display scale so the image is not enlarged past its
            // native pixels. For example, 1920 px at scale 1.5 gives MaxWidth 1280. A scale of
            // zero or below is treated as 1, and a size of 0 means no limit.
            double imageScale = ZoomImage.XamlRoot?.RasterizationScale ?? 1.0;
            if (imageScale <= 0)
            {
                imageScale = 1;
            }

            ZoomImage.MaxWidth = item.ImageWidth > 0 ? item.ImageWidth / imageScale : double.PositiveInfinity;
            ZoomImage.MaxHeight = item.ImageHeight > 0 ? item.ImageHeight / imageScale : double.PositiveInfinity;

            DetailPanel.Visibility = Visibility.Visible;
            // The image loads without being awaited. The panel is already visible while it loads.
            _ = LoadClipPreviewAsync(item);
            return;
        }

        // Resets the image state so an earlier image preview does not stay behind the text.
        DetailPanel.MaxHeight = 260;
        ZoomImageContainer.Visibility = Visibility.Collapsed;
        ZoomImage.Source = null;
        DetailText.Visibility = Visibility.Visible;
        PasteButton.Visibility = Visibility.Visible;
        CancelButton.Visibility = Visibility.Visible;
        string rawText = item.Content ?? string.Empty;

        // Normalize line breaks
        string cleaned = rawText.Replace('\u2028', '\n')
                                .Replace('\u2029', '\n')
                                .Replace('\u0085', '\n')
                                .Replace(ResourceLookup.Get(1136838729), ResourceLookup.Get(1136852665))
                                .Replace('\r', '\n');

        // Strip control characters but preserve real newlines and tabs
        var sb = new StringBuilder(cleaned.Length);
        // Keeps newline, tab and every character from 0x20 up except DEL, dropping the rest.
        // Carriage returns are already turned into newlines above, so none survive here.
        foreach (var ch in cleaned)
        {
            if (ch == '\n' || ch == '\t')
            {
                sb.Append(ch);
            }
            else if (ch >= 0x20 && ch != 0x7F)
            {
                sb.Append(ch);
            }
        }
        cleaned = sb.ToString();

        // The label is taken from the raw text's first line, split on either line-break character.
        // A first line over 50 characters is cut to 50 and given a suffix. For example, 80
        // characters become 50 plus the suffix, and empty content gives an empty label.
        string firstLine = rawText.Split(new[] { '\n', '\r' })[0];
        string effectiveLabel = firstLine.Length > 50 ? firstLine.Substring(0, 50) + ResourceLookup.Get(1136846025) : firstLine;
        DetailLabel.Text = effectiveLabel;
        // The preview's copy button copies this cleaned text, not item.Content.
        DetailText.Text = cleaned;
        PasteButton.Content = GetString(ResourceLookup.Get(1136851702));
        DetailPanel.Visibility = Visibility.Visible;
    }

    private void OnCopyPreviewClick(object sender, RoutedEventArgs e)
    {
        if (previewClip == null)
        {
            return;
        }

        // Image clips are passed to SaveClipImageAsync instead of being copied as text.
        if (previewClip.IsImage)
        {
            _ = SaveClipImageAsync(previewClip);
            return;
        }

        // Copies exactly what the preview shows. An empty preview does nothing.
        string cachedText = DetailText.Text ?? string.Empty;
        if (cachedText.Length == 0)
        {
            return;
        }

        try
        {
            var dataPackage = new DataPackage();
            dataPackage.SetText(cachedText);
            Clipboard.SetContent(dataPackage);
            Clipboard.Flush();
            // The notice is shown only once the clipboard holds the text.
            ShowFlashMessage();
        }
        catch (Exception)
        {
        }
    }

    private void OnHidePreviewClick(object sender, RoutedEventArgs e)
    {
        DetailPanel.Visibility = Visibility.Collapsed;
        // Clearing previewClip makes the copy button do nothing until another clip is clicked.
        previewClip = null;
    }

    private void OnSnippetItemClick(object sender, ItemClickEventArgs e)
    {
        if (e.ClickedItem is SnippetItem snippet)
        {
            GetViewModel().CopySnippetCommand.Execute(snippet);
        }
    }

    private void OnCopySnippetMenuClick(object sender, RoutedEventArgs e)
    {
        // Context-menu items carry their snippet in Tag. Any other sender or tag is ignored.
        if (sender is MenuFlyoutItem m && m.Tag is SnippetItem s)
        {
            GetViewModel().CopySnippetCommand.Execute(s);
        }
    }

    private void OnDeleteSnippetMenuClick(object sender, RoutedEventArgs e)
    {
        if (sender is MenuFlyoutItem m && m.Tag is SnippetItem s)
        {
            GetViewModel().DeleteSnippetCommand.Execute(s);
        }
    }

    /// <summary>
    /// Returns null, empty, or text without the first prefix unchanged. A shortcut with the second
    /// prefix has the text after its first 22 characters put into a localized template. Four exact
    /// values map to localized names, and anything else is returned as it is.
    /// </summary>
    private static string ResolveDisplayName(string shortcut)
    {
        if (string.IsNullOrEmpty(shortcut) || !shortcut.StartsWith(ResourceLookup.Get(1136838704), StringComparison.Ordinal))
            return shortcut;
        if (shortcut.StartsWith(ResourceLookup.Get(1136838688), StringComparison.Ordinal))
        {
            var trigger = shortcut.Substring(22);
            return string.Format(GetString(ResourceLookup.Get(1136838659)), trigger);
        }

        string displayName;
        if (shortcut == ResourceLookup.Get(1136839160))
        {
            displayName = GetString(ResourceLookup.Get(1136839054));
        }
        else if (shortcut == ResourceLookup.Get(1136839130))
        {
            displayName = GetString(ResourceLookup.Get(1136839009));
        }
        else if (shortcut == ResourceLookup.Get(1136839103))
        {
            displayName = GetString(ResourceLookup.Get(1136838983));
        }
        else if (shortcut == ResourceLookup.Get(1136839059))
        {
            displayName = GetString(ResourceLookup.Get(1136838972));
        }
        else
        {
            displayName = shortcut;
        }
        return displayName;
    }

    /// <summary>
    /// Runs once. It finds the first ScrollViewer inside the list and stores it for both wheel and
    /// key scrolling. The handler is added to the scroll content with handledEventsToo, so it also
    /// gets wheel events that were already marked handled. If the content is not a UIElement, the
    /// flag stays false and a later call can try again.
    /// </summary>
    private void AttachListWheelHandler(object sender, RoutedEventArgs e)
    {
        if (clipboardContentWheelHooked)
        {
            return;
        }

        if (sender is not ListView listView || FindScrollViewer(listView) is not { } scrollViewer)
        {
            return;
        }

        clipboardContentScrollViewer = scrollViewer;

        if (scrollViewer.Content is not UIElement innerScrollContent)
        {
            return;
        }

        innerScrollContent.AddHandler(UIElement.PointerWheelChangedEvent, new PointerEventHandler(OnListPointerWheel), handledEventsToo: true);
        clipboardContentWheelHooked = true;
    }

    private void OnListPointerWheel(object sender, PointerRoutedEventArgs e)
    {
        // Does nothing until AttachListWheelHandler has stored a ScrollViewer.
        ScrollViewer? targetScrollViewer = clipboardContentScrollViewer;
        if (targetScrollViewer == null)
        {
            return;
        }

        int mouseWheelDelta = e.GetCurrentPoint(targetScrollViewer).Properties.MouseWheelDelta;

        if (mouseWheelDelta == 0)
        {
            return;
        }

        // Sync logical offset with DP layout offset automatically
        if (double.IsNaN(clipboardContentSyncOffset) || Math.Abs(clipboardContentSyncOffset - targetScrollViewer.VerticalOffset) < 1.0)
        {
            clipboardContentSyncOffset = targetScrollViewer.VerticalOffset;
        }

        // One notch of 120 moves 90 px, and a down notch has a negative delta. For example, -120
        // adds 90 to the offset. The result is then clamped to 0 through ScrollableHeight.
        clipboardContentSyncOffset -= (mouseWheelDelta / 120.0) * 90.0;
        if (clipboardContentSyncOffset < 0)
        {
            clipboardContentSyncOffset = 0;
        }

        double clipboardMaxScrollY = targetScrollViewer.ScrollableHeight;
        if (clipboardContentSyncOffset > clipboardMaxScrollY)
        {
            clipboardContentSyncOffset = clipboardMaxScrollY;
        }

        targetScrollViewer.ChangeView(null, clipboardContentSyncOffset, null);
        e.Handled = true;
    }

    /// <summary>
    /// Uses the same target-offset scheme as the wheel handler, with a 90 px step per Up or Down
    /// press. The change is animated.
    /// </summary>
    private void OnListKeyScroll(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Down && e.Key != VirtualKey.Up)
            return;

        var scrollViewer = clipboardContentScrollViewer;
        if (scrollViewer == null)
            return;
        if (double.IsNaN(clipboardContentSyncOffset) || Math.Abs(clipboardContentSyncOffset - scrollViewer.VerticalOffset) < 1.0)
            clipboardContentSyncOffset = scrollViewer.VerticalOffset;
        clipboardContentSyncOffset += e.Key == VirtualKey.Down ? 90.0 : -90.0;
        if (clipboardContentSyncOffset < 0)
            clipboardContentSyncOffset = 0;
        double clipScrollableHeight = scrollViewer.ScrollableHeight;
        if (clipboardContentSyncOffset > clipScrollableHeight)
            clipboardContentSyncOffset = clipScrollableHeight;
        scrollViewer.ChangeView(null, clipboardContentSyncOffset, null);
        e.Handled = true;
    }

    private void AttachWindowKeyHandler(object sender, RoutedEventArgs e)
    {
        if (windowKeyHandlerAttached)
        {
            return;
        }

        if (sender is not UIElement element)
        {
            return;
        }

        // The flag is set before hooking so later Loaded calls add nothing. The key handler uses
        // handledEventsToo so arrow keys reach it even after a list has handled them.
        windowKeyHandlerAttached = true;
        element.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler(OnTabKeyDown), handledEventsToo: true);
        Activated += OnWindowActivated;
        ClipboardSearchInput.Focus(FocusState.Programmatic);
    }

    private void OnWindowActivated(object sender, WindowActivatedEventArgs args)
    {
        // Nothing happens on deactivation. On activation, focus goes to the active tab's search
        // box unless a text or password box already has it. A failed focus lookup counts as no
        // focus.
        if (args.WindowActivationState == WindowActivationState.Deactivated)
        {
            return;
        }

        object? focused = null;
        try
        {
            XamlRoot? xamlRoot = (Content as FrameworkElement)?.XamlRoot;
            if (xamlRoot != null)
            {
                focused = FocusManager.GetFocusedElement(xamlRoot);
            }
        }
        catch
        {
        }

        if (focused is TextBox || focused is PasswordBox)
        {
            return;
        }

        FocusActiveTab();
    }

    private void OnTabKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Down && e.Key != VirtualKey.Up)
            return;

        int pageIdx = TabSelector.SelectedIndex;

        // Page 0 = clipboard tab
        if (pageIdx == 0)
        {
            OnListKeyScroll(sender, e);
            return;
        }

        // Page 3 = snippet tab
        if (pageIdx == 3)
        {
            if (e.Handled) return;
            ScrollByKey(e);
            return;
        }
    }

    /// <summary>
    /// Same offset scheme as OnListKeyScroll, but on the snippet list's fields and without
    /// animation. Does nothing while snippetListScrollViewer is null.
    /// </summary>
    private void ScrollByKey(KeyRoutedEventArgs e)
    {
        var scrollViewer = snippetListScrollViewer;
        if (scrollViewer == null)
            return;
        if (double.IsNaN(snippetListSyncOffset) || Math.Abs(snippetListSyncOffset - scrollViewer.VerticalOffset) < 1.0)
            snippetListSyncOffset = scrollViewer.VerticalOffset;
        snippetListSyncOffset += e.Key == VirtualKey.Down ? 90.0 : -90.0;
        if (snippetListSyncOffset < 0)
            snippetListSyncOffset = 0;
        double snipScrollableHeight = scrollViewer.ScrollableHeight;
        if (snippetListSyncOffset > snipScrollableHeight)
            snippetListSyncOffset = snipScrollableHeight;
        scrollViewer.ChangeView(null, snippetListSyncOffset, null, disableAnimation: true);
        e.Handled = true;
    }

    private void FocusActiveTab()
    {
        int pageIdx = TabSelector.SelectedIndex;
        // Only the clipboard and snippet tabs have a search box to focus. Other tabs keep their
        // current focus.
        if (pageIdx == 3)
        {
            SnippetSearchInput.Focus(FocusState.Programmatic);
            return;
        }
        if (pageIdx == 0)
        {
            ClipboardSearchInput.Focus(FocusState.Programmatic);
            return;
        }
    }

    /// <summary>
    /// Hooks the preview panel's wheel events once, including ones already handled.
    /// </summary>
    private void AttachPreviewWheelHandler(object sender, RoutedEventArgs e)
    {
        if (previewWheelHooked)
        {
            return;
        }

        previewWheelHooked = true;
        DetailPanel.AddHandler(UIElement.PointerWheelChangedEvent, new PointerEventHandler(OnPreviewPointerWheel), handledEventsToo: true);
    }

    private void OnPreviewPointerWheel(object sender, PointerRoutedEventArgs e)
    {
        // The ScrollViewer inside DetailText is searched for on first use and then cached.
        previewScrollViewer ??= FindScrollViewer(DetailText);
        if (previewScrollViewer == null)
        {
            return;
        }

        int mouseWheelDelta = e.GetCurrentPoint(DetailPanel).Properties.MouseWheelDelta;
        // Scrolls by the raw wheel delta in pixels, with no animation. For example, one notch down
        // (-120) moves 120 px further down.
        previewScrollViewer.ChangeView(
            null,
            previewScrollViewer.VerticalOffset - mouseWheelDelta,
            null,
            disableAnimation: true);
        e.Handled = true;
    }

    /// <summary>
    /// Depth-first search that returns root itself if it is a ScrollViewer. Otherwise it returns
    /// the first one found in child order, or null if there is none.
    /// </summary>
    private ScrollViewer? FindScrollViewer(DependencyObject root)
    {
        if (root is ScrollViewer directViewer)
        {
            return directViewer;
        }

        int childrenCount = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < childrenCount; i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(root, i);
            ScrollViewer? found = FindScrollViewer(child);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    private void OnLoadMoreClick(object sender, RoutedEventArgs e)
    {
        GetViewModel().LoadMoreClips();
    }

    private void OnCopyClipMenuClick(object sender, RoutedEventArgs e)
    {
        if (sender is MenuFlyoutItem m && m.Tag is ClipItem ci)
        {
            // Image clips are saved. Text clips are copied, and the status message is shown
            // without checking whether the copy worked.
            if (ci.IsImage)
            {
                _ = SaveClipImageAsync(ci);
            }
            else
            {
                GetViewModel().CopyClipCommand.Execute(ci);
                ShowFlashMessage();
            }
        }
    }

    private void OnTogglePinMenuClick(object sender, RoutedEventArgs e)
    {
        if (sender is MenuFlyoutItem m && m.Tag is ClipItem ci)
        {
            GetViewModel().TogglePinClipCommand.Execute(ci);
        }
    }
}
