#pragma warning disable 1591

partial class MainWindow : global::Microsoft.UI.Xaml.Window
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2409")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public void Connect(int connectionId, object target)
    {
        switch(connectionId)
        {
        case 2:
            {
                global::Microsoft.UI.Xaml.Controls.Grid element2 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
                ((global::Microsoft.UI.Xaml.FrameworkElement)element2).Loaded += AttachWindowKeyHandler;
            }
            break;
        case 3:
            {
                this.TrayItemsViewSource = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Data.CollectionViewSource>(target);
            }
            break;
        case 4:
            {
                this.OverlayCanvas = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Canvas>(target);
            }
            break;
        case 5:
            {
                this.PageTabView = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TabView>(target);
                this.PageTabView.SelectionChanged += PageTabView_SelectionChanged;
            }
            break;
        case 6:
            {
                this.TrayListScrollViewer = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ScrollViewer>(target);
                ((global::Microsoft.UI.Xaml.FrameworkElement)this.TrayListScrollViewer).Loaded += ScrollStateWatching_Loaded;
            }
            break;
        case 7:
            {
                this.ScrollGutterGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
            }
            break;
        case 8:
            {
                this.ScrollThumbGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
            }
            break;
        case 9:
            {
                this.ScrollGutterTooltipTextBlock = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 10:
            {
                this.ScrollTooltipTextBlock = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 11:
            {
                global::Microsoft.UI.Xaml.Controls.Button element11 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element11).Click += ManageTabsButton_Click;
            }
            break;
        case 12:
            {
                global::Microsoft.UI.Xaml.Controls.Button element12 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element12).Click += AddTabButton_Click;
            }
            break;
        case 13:
            {
                global::Microsoft.UI.Xaml.Controls.HyperlinkButton element13 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element13).Click += SettingsButton_Click;
            }
            break;
        case 14:
            {
                this.NotificationBar = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 15:
            {
                this.UpgradeButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.UpgradeButton).Click += UpgradeButton_Click;
            }
            break;
        case 16:
            {
                this.CloseNotificationButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CloseNotificationButton).Click += CloseNotificationButton_Click;
            }
            break;
        case 17:
            {
                this.PasteBarPanelSaveButtons = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 18:
            {
                this.HeaderTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                ((global::Microsoft.UI.Xaml.UIElement)this.HeaderTextBox).PreviewKeyDown += HeaderTextBox_PreviewKeyDown;
                ((global::Microsoft.UI.Xaml.UIElement)this.HeaderTextBox).GotFocus += OnEditorGotFocus;
                ((global::Microsoft.UI.Xaml.UIElement)this.HeaderTextBox).LostFocus += OnEditorLostFocus;
            }
            break;
        case 19:
            {
                this.TypeDropDown = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.TypeDropDown).SelectionChanged += TypeDropDown_SelectionChanged;
            }
            break;
        case 20:
            {
                this.AlwaysOnTopToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                this.AlwaysOnTopToggle.Toggled += AlwaysOnTopToggle_Toggled;
            }
            break;
        case 21:
            {
                this.FontTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                ((global::Microsoft.UI.Xaml.UIElement)this.FontTextBox).PreviewKeyDown += FontTextBox_PreviewKeyDown;
                ((global::Microsoft.UI.Xaml.UIElement)this.FontTextBox).GotFocus += OnEditorGotFocus;
                ((global::Microsoft.UI.Xaml.UIElement)this.FontTextBox).LostFocus += OnEditorLostFocus;
            }
            break;
        case 22:
            {
                this.SizePanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
            }
            break;
        case 23:
            {
                this.NoSizeLimitToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 24:
            {
                this.AutoBackupToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                this.AutoBackupToggle.Toggled += ProjectSettingAnyValue_Changed;
            }
            break;
        case 25:
            {
                this.RereadWhenBackingUpToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                this.RereadWhenBackingUpToggle.Toggled += ProjectSettingAnyValue_Changed;
            }
            break;
        case 26:
            {
                this.SkipMonotonousToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                this.SkipMonotonousToggle.Toggled += ProjectSettingAnyValue_Changed;
            }
            break;
        case 27:
            {
                this.LimitPastesToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                this.LimitPastesToggle.Toggled += ProjectSettingAnyValue_Changed;
            }
            break;
        case 28:
            {
                this.BackupOnLoadToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                this.BackupOnLoadToggle.Toggled += ProjectSettingAnyValue_Changed;
            }
            break;
        case 29:
            {
                this.BackupOnCloseToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                this.BackupOnCloseToggle.Toggled += ProjectSettingAnyValue_Changed;
            }
            break;
        case 30:
            {
                this.BackupBeforeNewSnippetToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                this.BackupBeforeNewSnippetToggle.Toggled += ProjectSettingAnyValue_Changed;
            }
            break;
        case 31:
            {
                this.ClearClipboardAfterPastingToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                this.ClearClipboardAfterPastingToggle.Toggled += ProjectSettingAnyValue_Changed;
            }
            break;
        case 32:
            {
                this.PastesPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
            }
            break;
        case 33:
            {
                this.UnlimitedPastesToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 34:
            {
                this.TimeTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                ((global::Microsoft.UI.Xaml.UIElement)this.TimeTextBox).LostFocus += ProjectSettingTimeFormat_LostFocus;
            }
            break;
        case 35:
            {
                this.AutoTagPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 36:
            {
                this.AutoTagDropDown = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.AutoTagDropDown).SelectionChanged += AutoTagDropDown_SelectionChanged;
            }
            break;
        case 37:
            {
                this.TangentPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 38:
            {
                this.TangentDropDown = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.TangentDropDown).SelectionChanged += TangentDropDown_SelectionChanged;
            }
            break;
        case 39:
            {
                this.ReshowPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 40:
            {
                this.ReshowDropDown = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.ReshowDropDown).SelectionChanged += ReshowDropDown_SelectionChanged;
            }
            break;
        case 41:
            {
                this.OptionsDropDown = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.OptionsDropDown).SelectionChanged += ComboBox_SelectionChanged;
            }
            break;
        case 42:
            {
                this.EditorPanelIconDropDown = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.EditorPanelIconDropDown).SelectionChanged += EditorPanelIconDropDown_SelectionChanged;
            }
            break;
        case 43:
            {
                this.EditorPanelIconDropDownLoadingItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
            }
            break;
        case 44:
            {
                this.EditorPanelIconDropDownNoneItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
            }
            break;
        case 45:
            {
                this.EditorPanelIconDropDownPinItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
            }
            break;
        case 46:
            {
                this.EditorPanelIconDropDownWarningItem = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBoxItem>(target);
            }
            break;
        case 47:
            {
                this.ThemeOverrideDropDown = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ComboBox>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.Selector)this.ThemeOverrideDropDown).SelectionChanged += ThemeOverrideDropDown_SelectionChanged;
            }
            break;
        case 48:
            {
                this.EditorAutoExpandToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                this.EditorAutoExpandToggle.Toggled += EditorAutoExpandToggle_Toggled;
            }
            break;
        case 49:
            {
                this.SearchMovesToTopToggle = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ToggleSwitch>(target);
                this.SearchMovesToTopToggle.Toggled += SearchMovesToTopToggle_Toggled;
            }
            break;
        case 50:
            {
                this.WordWrapTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
            }
            break;
        case 51:
            {
                this.VisualStateIndicator = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 52:
            {
                this.AltMarkDownIndicator = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 53:
            {
                this.SaveSnippetButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SaveSnippetButton).Click += SaveSnippetButton_Click;
            }
            break;
        case 54:
            {
                this.EditorLoadingProgressRing = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ProgressRing>(target);
            }
            break;
        case 55:
            {
                this.EditorExpandedPanelContainer = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
            }
            break;
        case 56:
            {
                this.EditorHamburgerPanelContainer = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
            }
            break;
        case 57:
            {
                this.EditorBottomPanelContainer = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
            }
            break;
        case 58:
            {
                this.HistoryPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 59:
            {
                this.NewHistoryButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.NewHistoryButton).Click += NewHistoryButton_Click;
            }
            break;
        case 60:
            {
                this.HistoryTimeTextBlock = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 61:
            {
                this.CopiesTextBlock = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 62:
            {
                this.HistoryCountTextBlock = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 63:
            {
                this.WordsTextBlock = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 64:
            {
                this.TabletModeStatusBorder = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 65:
            {
                this.TabletModeStatusTextBlock = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 66:
            {
                this.SuggestBackupStatusBorder = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 67:
            {
                this.CollapsePanelButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CollapsePanelButton).Click += CollapsePanelButton_Click;
            }
            break;
        case 68:
            {
                this.FilterSortToolBarPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.StackPanel>(target);
            }
            break;
        case 69:
            {
                this.SearchGrid = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Grid>(target);
            }
            break;
        case 70:
            {
                this.TrayListView = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                ((global::Microsoft.UI.Xaml.Controls.ListViewBase)this.TrayListView).ItemClick += TrayListView_ItemClick;
            }
            break;
        case 71:
            {
                this.SavedNotice = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 72:
            {
                this.ProjectSettingsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ProjectSettingsButton).Click += ProjectSettingsButton_Click;
            }
            break;
        case 75:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element75 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element75.Click += MenuFlyoutItem_Click_0;
            }
            break;
        case 76:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element76 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element76.Click += MenuFlyoutItem_Click_1;
            }
            break;
        case 77:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element77 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element77.Click += MenuFlyoutItem_Click_2;
            }
            break;
        case 78:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element78 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element78.Click += MenuFlyoutItem_Click_3;
            }
            break;
        case 79:
            {
                global::Microsoft.UI.Xaml.Controls.Button element79 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element79).Click += HistoryBackButton_Click;
            }
            break;
        case 80:
            {
                this.HistoryForwardButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.HistoryForwardButton).Click += OnSecondaryClick;
            }
            break;
        case 81:
            {
                this.HideTraySearchButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.HideTraySearchButton).Click += OnPrimaryClick;
            }
            break;
        case 82:
            {
                this.DismissNewTrayItemsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.DismissNewTrayItemsButton).Click += DismissNewTrayItemsButton_Click;
            }
            break;
        case 83:
            {
                this.FilterCountTextBlock = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 84:
            {
                this.TraySearchBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                ((global::Microsoft.UI.Xaml.UIElement)this.TraySearchBox).KeyDown += PasswordBox_KeyDown;
            }
            break;
        case 85:
            {
                this.EditorPanelSearchBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.PasswordBox>(target);
                ((global::Microsoft.UI.Xaml.UIElement)this.EditorPanelSearchBox).KeyDown += PasswordBox_KeyDown;
            }
            break;
        case 86:
            {
                this.ResultCountTextBlock = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 87:
            {
                this.FilterTextTextBlock = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 88:
            {
                this.FilterTooltipTextBlock = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 89:
            {
                this.ClearFilterButtonsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ClearFilterButtonsButton).Click += PanelLeftClearPillButton_Click;
            }
            break;
        case 90:
            {
                this.SearchMenuButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.HyperlinkButton>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.SearchMenuButton).Click += ProjectSettingsButton_Click;
            }
            break;
        case 91:
            {
                this.SearchMenuPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 92:
            {
                this.ManageTabsCollapseButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.ManageTabsCollapseButton).Click += CollapsePanelButton_Click;
            }
            break;
        case 93:
            {
                global::Microsoft.UI.Xaml.Controls.Button element93 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)element93).Click += OnSnippetAsyncClick;
            }
            break;
        case 94:
            {
                global::Microsoft.UI.Xaml.Controls.ListView element94 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                ((global::Microsoft.UI.Xaml.Controls.ListViewBase)element94).ItemClick += OnSnippetItemClick;
            }
            break;
        case 97:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element97 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element97.Click += OnCopySnippetMenuClick;
            }
            break;
        case 98:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element98 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element98.Click += OnSnippetPreviewAsyncClick;
            }
            break;
        case 99:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element99 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element99.Click += OnDeleteSnippetMenuClick;
            }
            break;
        case 100:
            {
                this.ClipsListView = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.ListView>(target);
                ((global::Microsoft.UI.Xaml.Controls.ListViewBase)this.ClipsListView).ItemClick += OnClipItemClick;
                ((global::Microsoft.UI.Xaml.FrameworkElement)this.ClipsListView).Loaded += AttachListWheelHandler;
            }
            break;
        case 101:
            {
                this.LoadMoreButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.LoadMoreButton).Click += OnLoadMoreClick;
            }
            break;
        case 102:
            {
                this.EditTabsPanel = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 103:
            {
                this.PreviewTextBox = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
                ((global::Microsoft.UI.Xaml.FrameworkElement)this.PreviewTextBox).Loaded += AttachPreviewWheelHandler;
            }
            break;
        case 104:
            {
                this.UpdateNotification = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 105:
            {
                this.UpgradeIcon5 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Image>(target);
            }
            break;
        case 106:
            {
                this.UpgradeMessageTextBlock = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 107:
            {
                this.CopyPreviewButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.CopyPreviewButton).Click += OnCopyPreviewClick;
            }
            break;
        case 108:
            {
                this.RefreshButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.RefreshButton).Click += OnRefreshAsyncClick;
            }
            break;
        case 109:
            {
                this.HidePreviewButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.HidePreviewButton).Click += OnHidePreviewClick;
            }
            break;
        case 113:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element113 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element113.Click += OnCopyClipMenuClick;
            }
            break;
        case 114:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element114 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element114.Click += OnOpenSettingsAsync;
            }
            break;
        case 115:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element115 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element115.Click += MenuFlyoutItem_Click;
            }
            break;
        case 116:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element116 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element116.Click += MenuFlyoutItem_Click_6;
            }
            break;
        case 117:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element117 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element117.Click += MenuFlyoutItem_Click_7;
            }
            break;
        case 118:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element118 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element118.Click += OnTogglePinMenuClick;
            }
            break;
        case 119:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element119 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element119.Click += OnMenuAsyncClick;
            }
            break;
        case 120:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element120 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element120.Click += OnSettingsMenuAsyncClick;
            }
            break;
        case 121:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element121 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element121.Click += OnSettingsMenuAsyncClick;
            }
            break;
        case 122:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element122 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element122.Click += OnSettingsMenuAsyncClick;
            }
            break;
        case 123:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element123 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element123.Click += OnSettingsMenuAsyncClick;
            }
            break;
        case 124:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element124 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element124.Click += OnSettingsMenuAsyncClick;
            }
            break;
        case 125:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element125 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element125.Click += OnSettingsMenuAsyncClick;
            }
            break;
        case 126:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element126 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element126.Click += OnSettingsMenuAsyncClick;
            }
            break;
        case 127:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element127 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element127.Click += OnSettingsMenuAsyncClick;
            }
            break;
        case 128:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element128 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element128.Click += OnSettingsMenuAsyncClick;
            }
            break;
        case 129:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element129 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element129.Click += OnSettingsMenuAsyncClick;
            }
            break;
        case 130:
            {
                this.HeaderTextBoxHint = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBox>(target);
            }
            break;
        case 131:
            {
                this.StrategySelectorBar = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBar>(target);
                this.StrategySelectorBar.SelectionChanged += OnFilterSelectionChanged;
            }
            break;
        case 132:
            {
                this.StatusText = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        case 133:
            {
                this.NoSelectionStrategy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
            }
            break;
        case 134:
            {
                this.TitleStrategy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
            }
            break;
        case 135:
            {
                this.CommandFlowStrategy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
            }
            break;
        case 136:
            {
                this.DynamicStrategy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
            }
            break;
        case 137:
            {
                this.ClipStrategy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
            }
            break;
        case 138:
            {
                this.OneShotStrategy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
            }
            break;
        case 139:
            {
                this.PinAsItemStrategy = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>(target);
            }
            break;
        case 140:
            {
                this.NewSnippetButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.NewSnippetButton).Click += OnDeferredAsyncClick;
            }
            break;
        case 141:
            {
                this.GroupPinsButton = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Button>(target);
                ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)this.GroupPinsButton).Click += OnTogglePinGroupingClick;
            }
            break;
        case 142:
            {
                this.HistoryTimeSymbol = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
            }
            break;
        case 143:
            {
                this.HistoryCountSymbol = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
            }
            break;
        case 144:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element144 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element144.Click += CopySelectedText;
            }
            break;
        case 145:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element145 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element145.Click += HandleAsyncButtonClick;
            }
            break;
        case 146:
            {
                global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem element146 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem>(target);
                element146.Click += ClearSearchBox;
            }
            break;
        case 147:
            {
                global::Microsoft.UI.Xaml.Input.KeyboardAccelerator element147 = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Input.KeyboardAccelerator>(target);
                element147.Invoked += FocusSearchBox;
            }
            break;
        case 148:
            {
                this.PathLookupHelpBorder = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.Border>(target);
            }
            break;
        case 149:
            {
                this.PathLookupHelpIcon = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.FontIcon>(target);
            }
            break;
        case 150:
            {
                this.PathLookupHelpTextBlock = global::WinRT.CastExtensions.As<global::Microsoft.UI.Xaml.Controls.TextBlock>(target);
            }
            break;
        default:
            break;
        }
        this.isComponentLoaded = true;
    }

    /// <summary>
    /// GetBindingConnector(int connectionId, object target)
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2409")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
    {
        global::Microsoft.UI.Xaml.Markup.IComponentConnector __retVal = null; // Avoid warnings in case method is empty.

        if(connectionId == 1)
        {
            global::Microsoft.UI.Xaml.Window element1 = (global::Microsoft.UI.Xaml.Window)target;
            ViewConnector connector = new ViewConnector();
            __retVal = connector;
            connector.SetDataRoot(this);
            this.bindings = connector;
            element1.Activated += connector.Window_Activated;
        }
        return __retVal;
    }
}

#pragma warning restore 1591
