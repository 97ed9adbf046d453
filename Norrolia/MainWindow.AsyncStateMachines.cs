/*
 * Drives several asynchronous window flows as explicit state machines. The flows are: exporting a
 * backup through a save picker and a password dialog, showing an error dialog, applying a language
 * change, previewing and copying a transform result, and checking access before opening a secure
 * note. Each MoveNext reads State and either starts fresh or resumes from a saved awaiter. When an
 * awaited task is still pending, it stores the next state and the awaiter, registers itself
 * through Builder.AwaitUnsafeOnCompleted and returns. A value of -1 means running, non-negative
 * values mark a pending await, and -2 means finished, at which point the builder receives
 * SetResult or SetException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Norrolia.Core.Models;
using Norrolia.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;
using WinUI3Localizer;

public sealed partial class MainWindow : Window
{
    private partial struct ExportBackupStateMachine : IAsyncStateMachine
    {
        /// <summary>
        /// Resumes the backup export. States 0 and 3 wait on a message task, 1 on the save picker
        /// and 2 on the export dialog; any other value starts the flow. The helpers return true
        /// when they have suspended, and in that case MoveNext returns without completing the
        /// builder.
        /// </summary>
        void IAsyncStateMachine.MoveNext()
        {
            int state = this.State;
            MainWindow owner = this.Owner;
            try
            {
                bool suspended;
                switch (state)
                {
                    // States 0 and 3 are both message awaits that end the flow, so they resume
                    // identically: observe the result and fall through to completion.
                    case 0:
                    case 3:
                        TaskAwaiter messageAwaiter = this.MessageAwaiter;
                        // The awaiter field is cleared before GetResult so the finished task is
                        // not kept alive, and State is set back to -1 so a nested suspension can
                        // overwrite it.
                        this.MessageAwaiter = default(TaskAwaiter);
                        this.State = -1;
                        messageAwaiter.GetResult();
                        suspended = false;
                        break;
                    case 1:
                        TaskAwaiter<StorageFile> pickerAwaiter = this.FilePickerAwaiter;
                        this.FilePickerAwaiter = default(TaskAwaiter<StorageFile>);
                        this.State = -1;
                        // Picking up after the picker continues straight into building the dialog,
                        // which may suspend again at state 2.
                        suspended = ContinueWithFile(owner, pickerAwaiter);
                        break;
                    case 2:
                        TaskAwaiter<ContentDialogResult> dialogAwaiter = this.ExportDialogAwaiter;
                        this.ExportDialogAwaiter = default(TaskAwaiter<ContentDialogResult>);
                        this.State = -1;
                        suspended = ContinueAfterDialog(owner, dialogAwaiter);
                        break;
                    default:
                        suspended = Start(owner);
                        break;
                }
                if (suspended)
                {
                    return;
                }
            }
            catch (Exception exception)
            {
                // Any exception from an awaited task or a helper ends here. State -2 marks the
                // machine as finished, and Context is dropped so the dialog and its controls are
                // no longer referenced.
                this.State = -2;
                this.Context = null;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.Context = null;
            this.Builder.SetResult();
        }

        /// <summary>
        /// Entry step. It creates the shared dialog context and captures the localizer once, so
        /// every later step uses the same instance. If the database or settings service is missing,
        /// it shows a message and ends at state 0 without opening a picker.
        /// </summary>
        private bool Start(MainWindow owner)
        {
            this.Context = new BackupDialogContext();
            this.Context.Localizer = WinUI3Localizer.Localizer.Get();
            ILocalizer localizer = this.Context.Localizer;
            if (App.GetDatabase() == null || App.GetSettingsService() == null)
            {
                return AwaitMessage(owner.ShowMessageAsync(localizer.GetLocalizedString(ResourceLookup.GetString(1136852093)), localizer.GetLocalizedString(ResourceLookup.GetString(1136852050))), 0);
            }
            FileSavePicker picker = new FileSavePicker { SuggestedStartLocation = PickerLocationId.DocumentsLibrary };
            // The suggested name is a fixed prefix followed by the current local time in a fixed
            // format, so each export proposes a distinct file name.
            picker.SuggestedFileName = string.Concat(ResourceLookup.GetString(1136852030), DateTime.Now.ToString(ResourceLookup.GetString(1136851989)));
            picker.FileTypeChoices.Add(localizer.GetLocalizedString(ResourceLookup.GetString(1136851972)), new List<string> { ResourceLookup.GetString(1136852472) });
            // A picker in a desktop WinUI app must be given the owning window handle before it is
            // shown, otherwise showing it fails.
            InitializeWithWindow.Initialize(picker, WindowNative.GetWindowHandle(owner));
            TaskAwaiter<StorageFile> awaiter = picker.PickSaveFileAsync().GetAwaiter();
            // If the picker finished synchronously, the flow carries on without suspending.
            // Otherwise the state and awaiter fields are written before registration, because the
            // builder resumes a copy of the machine that is taken at that point.
            if (!awaiter.IsCompleted)
            {
                this.State = 1;
                this.FilePickerAwaiter = awaiter;
                this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                return true;
            }
            return ContinueWithFile(owner, awaiter);
        }

        /// <summary>
        /// Reads the chosen file. A null result means the picker was dismissed, and the flow then
        /// ends with no dialog or message. Otherwise it builds the export dialog from the controls
        /// stored in Context so that the context's handlers can reach them.
        /// </summary>
        private bool ContinueWithFile(MainWindow owner, TaskAwaiter<StorageFile> pickerAwaiter)
        {
            StorageFile file = pickerAwaiter.GetResult();
            this.Context.SelectedFile = file;
            if (this.Context.SelectedFile == null)
            {
                return false;
            }
            ILocalizer localizer = this.Context.Localizer;
            this.Context.PasswordInput = new PasswordBox
            {
                PlaceholderText = localizer.GetLocalizedString(ResourceLookup.GetString(1136852456)),
                PasswordRevealMode = PasswordRevealMode.Peek,
                MaxLength = 128
            };
            this.Context.StatusBar = new InfoBar
            {
                IsOpen = true,
                IsClosable = false,
                Severity = InfoBarSeverity.Informational,
                Title = localizer.GetLocalizedString(ResourceLookup.GetString(1136852407)),
                Message = localizer.GetLocalizedString(ResourceLookup.GetString(1136852394))
            };
            TextBlock hint = new TextBlock
            {
                Text = localizer.GetLocalizedString(ResourceLookup.GetString(1136852367)),
                TextWrapping = TextWrapping.Wrap,
                FontSize = 12d,
                Foreground = (Brush)Application.Current.Resources[ResourceLookup.GetString(1136852327)]
            };
            // The progress ring starts collapsed and inactive and is only placed in the panel
            // here. Nothing in this method turns it on.
            this.Context.Spinner = new ProgressRing
            {
                IsActive = false,
                Visibility = Visibility.Collapsed,
                Width = 28d,
                Height = 28d,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            this.Context.IncludeImages = new CheckBox
            {
                Content = localizer.GetLocalizedString(ResourceLookup.GetString(1136852293)),
                IsChecked = false
            };
            // The panel order sets the visual order: status bar, password, hint, image option,
            // spinner.
            StackPanel panel = new StackPanel { Spacing = 12d, MinWidth = 380d };
            panel.Children.Add(this.Context.StatusBar);
            panel.Children.Add(this.Context.PasswordInput);
            panel.Children.Add(hint);
            panel.Children.Add(this.Context.IncludeImages);
            panel.Children.Add(this.Context.Spinner);
            this.Context.Dialog = new ContentDialog
            {
                XamlRoot = owner.Content.XamlRoot,
                RequestedTheme = owner.GetDialogTheme(),
                Title = localizer.GetLocalizedString(ResourceLookup.GetString(1136852260)),
                Content = panel,
                PrimaryButtonText = localizer.GetLocalizedString(ResourceLookup.GetString(1136852229)),
                CloseButtonText = localizer.GetLocalizedString(ResourceLookup.GetString(1136845526)),
                DefaultButton = ContentDialogButton.Primary,
                IsPrimaryButtonEnabled = false
            };
            this.Context.PasswordInput.PasswordChanged += this.Context.OnPasswordChanged;
            // Succeeded is reset before showing the dialog. ContinueAfterDialog only reports
            // success if it is true once the dialog has closed.
            this.Context.Succeeded = false;
            this.Context.Dialog.PrimaryButtonClick += this.Context.OnPrimaryButtonClick;
            TaskAwaiter<ContentDialogResult> awaiter = this.Context.Dialog.ShowAsync().GetAwaiter();
            if (!awaiter.IsCompleted)
            {
                this.State = 2;
                this.ExportDialogAwaiter = awaiter;
                this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                return true;
            }
            return ContinueAfterDialog(owner, awaiter);
        }

        /// <summary>
        /// The dialog's own result is ignored, and only Context.Succeeded decides the outcome. On
        /// success, it shows a message built from localized text, separators and the chosen file's
        /// path, awaiting it at state 3.
        /// </summary>
        private bool ContinueAfterDialog(MainWindow owner, TaskAwaiter<ContentDialogResult> dialogAwaiter)
        {
            dialogAwaiter.GetResult();
            if (!this.Context.Succeeded)
            {
                return false;
            }
            ILocalizer localizer = this.Context.Localizer;
            return AwaitMessage(owner.ShowMessageAsync(localizer.GetLocalizedString(ResourceLookup.GetString(1136852711)), string.Concat(new string[]
            {
                localizer.GetLocalizedString(ResourceLookup.GetString(1136852698)),
                ResourceLookup.GetString(1136852665),
                this.Context.SelectedFile.Path,
                ResourceLookup.GetString(1136852641),
                localizer.GetLocalizedString(ResourceLookup.GetString(1136852648))
            })), 3);
        }

        /// <summary>
        /// Shared await helper for message tasks. It returns true after suspending at the given
        /// state, or observes a completed task inline and returns false so the caller finishes.
        /// </summary>
        private bool AwaitMessage(Task message, int state)
        {
            TaskAwaiter awaiter = message.GetAwaiter();
            if (!awaiter.IsCompleted)
            {
                this.State = state;
                this.MessageAwaiter = awaiter;
                this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                return true;
            }
            awaiter.GetResult();
            return false;
        }

        /// <summary>
        /// Forwards the boxed machine reference to the builder so later resumptions run against
        /// that copy.
        /// </summary>
        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            this.Builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// One mutable string field inside a reference type, so every holder of the same instance reads
    /// and writes one shared value.
    /// </summary>
    private sealed class PasswordHolder
    {
        public string Password;
    }

    /// <summary>
    /// One mutable flag inside a reference type, so code sharing the instance sees updates made by
    /// the others.
    /// </summary>
    private sealed class AllTabPinState
    {
        public bool IsConfirmed;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ErrorDialogFlow : IAsyncStateMachine
    {
        /// <summary>
        /// -1 while running, 0 while waiting for the dialog, -2 once finished.
        /// </summary>
        public int State;

        public AsyncVoidMethodBuilder Builder;

        public MainWindow Owner;

        public string Message;

        private TaskAwaiter<ContentDialogResult> DialogAwaiter;

        /// <summary>
        /// Shows a localized error dialog with Message inserted into its template and a single
        /// close button, then completes when the dialog closes.
        /// </summary>
        void IAsyncStateMachine.MoveNext()
        {
            int state = this.State;
            MainWindow owner = this.Owner;
            try
            {
                TaskAwaiter<ContentDialogResult> awaiter;
                // Any state other than 0 means a fresh start, so the dialog is built and shown
                // here. State 0 means resuming after the dialog closed.
                if (state != 0)
                {
                    ContentDialog dialog = new ContentDialog
                    {
                        XamlRoot = owner.Content.XamlRoot,
                        RequestedTheme = owner.GetDialogTheme(),
                        Title = Localize(ResourceLookup.GetString(1136849891))
                    };
                    // Message fills the template's placeholder through string.Format. A null
                    // Message is formatted as empty text.
                    dialog.Content = string.Format(Localize(ResourceLookup.GetString(1136849846)), this.Message);
                    dialog.CloseButtonText = Localize(ResourceLookup.GetString(1136845222));
                    dialog.DefaultButton = ContentDialogButton.Close;
                    awaiter = dialog.ShowAsync().GetAwaiter();
                    if (!awaiter.IsCompleted)
                    {
                        this.State = 0;
                        this.DialogAwaiter = awaiter;
                        this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = this.DialogAwaiter;
                    this.DialogAwaiter = default(TaskAwaiter<ContentDialogResult>);
                    this.State = -1;
                }
                awaiter.GetResult();
            }
            catch (Exception exception)
            {
                this.State = -2;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            this.Builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// Reacts to a language selection. It saves the choice, switches the localizer, then refreshes
    /// text and menus and reveals the restart notice.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct LanguageChangeFlow : IAsyncStateMachine
    {
        public int State;

        public AsyncVoidMethodBuilder Builder;

        public MainWindow Owner;

        /// <summary>
        /// Held across the await so the same resolved language is applied after SetLanguage
        /// completes. It is cleared afterwards.
        /// </summary>
        private string Language;

        private TaskAwaiter LanguageAwaiter;

        void IAsyncStateMachine.MoveNext()
        {
            int state = this.State;
            MainWindow owner = this.Owner;
            try
            {
                // On resumption, state is 0 and the save step is skipped because it already ran
                // before suspending. On a fresh start, the flow goes on only if
                // SaveSelectedLanguage saved something.
                if (state == 0 || SaveSelectedLanguage(owner))
                {
                    try
                    {
                        TaskAwaiter awaiter;
                        if (state != 0)
                        {
                            // The language actually applied comes from App.ResolveLanguage, not
                            // directly from the combo box tag saved just before.
                            this.Language = App.ResolveLanguage();
                            awaiter = WinUI3Localizer.Localizer.Get().SetLanguage(this.Language).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                this.State = 0;
                                this.LanguageAwaiter = awaiter;
                                this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            awaiter = this.LanguageAwaiter;
                            this.LanguageAwaiter = default(TaskAwaiter);
                            // state is also reset here, keeping the local in step with the field
                            // after resuming.
                            state = (this.State = -1);
                        }
                        awaiter.GetResult();
                        // These run only after SetLanguage completes without throwing. A failure
                        // skips them and is absorbed by the empty catch.
                        App.ApplyLanguage(this.Language);
                        owner.RefreshLocalizedText();
                        owner.RefreshMenus();
                        this.Language = null;
                    }
                    catch (Exception)
                    {
                    }
                    // The restart notice is shown whether or not the switch above succeeded,
                    // provided the notice control exists.
                    if (owner.LanguageRestartNotice != null)
                    {
                        owner.LanguageRestartNotice.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception exception)
            {
                this.State = -2;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.Builder.SetResult();
        }

        /// <summary>
        /// Returns false, and saves nothing, while the window is still initializing or when the
        /// selected item is not a ComboBoxItem. In that case, the flow completes with no further
        /// effect.
        /// </summary>
        private static bool SaveSelectedLanguage(MainWindow owner)
        {
            LanguageSettings languageSettings = new LanguageSettings();
            if (owner.isInitializing)
            {
                return false;
            }
            if (owner.LanguageComboBox.SelectedItem is not ComboBoxItem item)
            {
                return false;
            }
            // A missing tag falls back to a fixed value, so a selected item always yields a
            // non-null setting.
            languageSettings.Value = item.Tag?.ToString() ?? ResourceLookup.GetString(1136847977);
            // The update is skipped when there is no settings service, yet true is still returned,
            // so the language switch proceeds anyway.
            App.GetSettingsService()?.Update(new Action<AppSettings>(languageSettings.Apply));
            return true;
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            this.Builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// Runs a text transform from a context-menu item on a clip, previews the result and copies it
    /// on confirmation. Users on the tier matched below get an upgrade dialog instead.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct CopyResultFlow : IAsyncStateMachine
    {
        public int State;

        public AsyncVoidMethodBuilder Builder;

        public MainWindow Owner;

        public object Sender;

        /// <summary>
        /// Keeps the transform output across the dialog await so CopyIfConfirmed can read it after
        /// resuming. It is cleared when the machine finishes.
        /// </summary>
        private string ResultText;

        private TaskAwaiter<ContentDialogResult> DialogAwaiter;

        void IAsyncStateMachine.MoveNext()
        {
            int state = this.State;
            MainWindow owner = this.Owner;
            try
            {
                bool suspended;
                TaskAwaiter<ContentDialogResult> awaiter;
                switch (state)
                {
                    // States 0 and 1 are the upgrade and error dialogs, whose outcome does not
                    // matter. State 2 is the result dialog, whose button choice decides the copy.
                    case 0:
                    case 1:
                        awaiter = this.DialogAwaiter;
                        this.DialogAwaiter = default(TaskAwaiter<ContentDialogResult>);
                        this.State = -1;
                        awaiter.GetResult();
                        suspended = false;
                        break;
                    case 2:
                        awaiter = this.DialogAwaiter;
                        this.DialogAwaiter = default(TaskAwaiter<ContentDialogResult>);
                        this.State = -1;
                        CopyIfConfirmed(awaiter.GetResult());
                        suspended = false;
                        break;
                    default:
                        suspended = Start(owner);
                        break;
                }
                if (suspended)
                {
                    return;
                }
            }
            catch (Exception exception)
            {
                this.State = -2;
                this.ResultText = null;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.ResultText = null;
            this.Builder.SetResult();
        }

        private bool Start(MainWindow owner)
        {
            // A missing settings service or a null tier falls back to the comparison string
            // itself. Either case therefore counts as matching and shows the upgrade dialog.
            if (string.Equals(App.GetSettingsService()?.Current.LicenseTier ?? ResourceLookup.GetString(1136847946), ResourceLookup.GetString(1136847946), StringComparison.OrdinalIgnoreCase))
            {
                ContentDialog upgradeDialog = new ContentDialog
                {
                    XamlRoot = owner.Content.XamlRoot,
                    RequestedTheme = owner.GetDialogTheme(),
                    Title = Localize(ResourceLookup.GetString(1136851587))
                };
                upgradeDialog.Content = Localize(ResourceLookup.GetString(1136851558));
                upgradeDialog.CloseButtonText = Localize(ResourceLookup.GetString(1136845222));
                // These two resource entries override dialog sizing values for this dialog only,
                // with 200 and 320.
                upgradeDialog.Resources[ResourceLookup.GetString(1136851525)] = 200d;
                upgradeDialog.Resources[ResourceLookup.GetString(1136851513)] = 320d;
                return ShowDialog(upgradeDialog, 0, out _);
            }
            // Without a menu item sender, a ClipItem tag or an automation id, the flow ends
            // quietly with nothing shown. The automation id names the transform to run.
            if (this.Sender is not MenuFlyoutItem item)
            {
                return false;
            }
            if (item.Tag is not ClipItem clip)
            {
                return false;
            }
            string transformId = AutomationProperties.GetAutomationId(item);
            if (string.IsNullOrEmpty(transformId))
            {
                return false;
            }
            TransformResult result = owner.transformService.Apply(transformId, clip.Content);
            if (!result.Success)
            {
                ContentDialog errorDialog = new ContentDialog
                {
                    XamlRoot = owner.Content.XamlRoot,
                    RequestedTheme = owner.GetDialogTheme(),
                    Title = Localize(ResourceLookup.GetString(1136851485))
                };
                // The error text goes through ResolveDisplayName before display, rather than being
                // shown raw.
                errorDialog.Content = ResolveDisplayName(result.Error);
                errorDialog.CloseButtonText = Localize(ResourceLookup.GetString(1136845222));
                return ShowDialog(errorDialog, 1, out _);
            }
            this.ResultText = result.Text;
            // Long results are cut for display only, and the full text is still what gets copied.
            // For example, a 1200-character result shows its first 500 characters plus a suffix
            // formatted with 500 and 1200.
            string preview = this.ResultText.Length > 500
                ? string.Concat(this.ResultText.Substring(0, 500), string.Format(Localize(ResourceLookup.GetString(1136851941)), 500, this.ResultText.Length))
                : this.ResultText;
            TextBlock previewText = new TextBlock
            {
                Text = preview,
                TextWrapping = TextWrapping.Wrap,
                IsTextSelectionEnabled = true,
                FontFamily = new FontFamily(ResourceLookup.GetString(1136851268)),
                FontSize = 13d
            };
            ScrollViewer scrollViewer = new ScrollViewer
            {
                Content = previewText,
                Width = 400d,
                MaxHeight = 300d,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            };
            ContentDialog resultDialog = new ContentDialog
            {
                XamlRoot = owner.Content.XamlRoot,
                RequestedTheme = owner.GetDialogTheme(),
                Title = string.Format(Localize(ResourceLookup.GetString(1136851905)), item.Text)
            };
            resultDialog.Content = scrollViewer;
            resultDialog.PrimaryButtonText = Localize(ResourceLookup.GetString(1136851702));
            resultDialog.CloseButtonText = Localize(ResourceLookup.GetString(1136845526));
            resultDialog.DefaultButton = ContentDialogButton.Primary;
            // If the dialog completed inline, the choice is handled here. Otherwise the choice
            // arrives in MoveNext at state 2.
            if (ShowDialog(resultDialog, 2, out ContentDialogResult choice))
            {
                return true;
            }
            CopyIfConfirmed(choice);
            return false;
        }

        /// <summary>
        /// Shows a dialog. It returns true after suspending at the given state with a default
        /// result, or false with the real result when the dialog task had already completed.
        /// </summary>
        private bool ShowDialog(ContentDialog dialog, int state, out ContentDialogResult result)
        {
            TaskAwaiter<ContentDialogResult> awaiter = dialog.ShowAsync().GetAwaiter();
            if (!awaiter.IsCompleted)
            {
                this.State = state;
                this.DialogAwaiter = awaiter;
                this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                result = default(ContentDialogResult);
                return true;
            }
            result = awaiter.GetResult();
            return false;
        }

        /// <summary>
        /// Copies only when the primary button was chosen. The Flush call lets the clipboard
        /// content remain available after the app closes. Clipboard errors are absorbed, so the
        /// flow still completes normally.
        /// </summary>
        private void CopyIfConfirmed(ContentDialogResult result)
        {
            if (result == ContentDialogResult.Primary)
            {
                try
                {
                    DataPackage package = new DataPackage();
                    package.SetText(this.ResultText);
                    Clipboard.SetContent(package);
                    Clipboard.Flush();
                }
                catch (Exception)
                {
                }
            }
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            this.Builder.SetStateMachine(stateMachine);
        }
    }

    /// <summary>
    /// A single counter inside a reference type, so every holder of the instance sees the same
    /// count.
    /// </summary>
    private sealed class TimerState
    {
        public int Ticks;
    }

    /// <summary>
    /// Resets the session's activity timer, then either opens a new secure note or shows an
    /// informational message, depending on whether the license grants ultimate access.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct AccessCheckFlow : IAsyncStateMachine
    {
        public int State;

        public AsyncVoidMethodBuilder Builder;

        public MainWindow Owner;

        private TaskAwaiter AccessAwaiter;

        void IAsyncStateMachine.MoveNext()
        {
            int state = this.State;
            MainWindow owner = this.Owner;
            try
            {
                TaskAwaiter awaiter;
                if (state != 0 && state != 1)
                {
                    App.GetSessionService()?.ResetActivityTimer();
                    int awaitState;
                    // A missing license service counts as having no access, so the informational
                    // message is shown.
                    if (App.GetLicenseService()?.HasUltimateAccess ?? false)
                    {
                        // A null note is passed. The two branches use different await states, 1
                        // and 0, although both resume through the same path below.
                        awaiter = owner.OpenSecureNoteAsync((SecureNote)null).GetAwaiter();
                        awaitState = 1;
                    }
                    else
                    {
                        awaiter = owner.ShowInfoAsync(Localize(ResourceLookup.GetString(1136845215)), Localize(ResourceLookup.GetString(1136845178))).GetAwaiter();
                        awaitState = 0;
                    }
                    if (!awaiter.IsCompleted)
                    {
                        this.State = awaitState;
                        this.AccessAwaiter = awaiter;
                        this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                        return;
                    }
                }
                else
                {
                    awaiter = this.AccessAwaiter;
                    this.AccessAwaiter = default(TaskAwaiter);
                    this.State = -1;
                }
                awaiter.GetResult();
            }
            catch (Exception exception)
            {
                this.State = -2;
                this.Builder.SetException(exception);
                return;
            }
            this.State = -2;
            this.Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
        {
            this.Builder.SetStateMachine(stateMachine);
        }
    }

    private sealed partial class ExportDialogContext
    {
        /// <summary>
        /// Holds the controls and values of the export dialog. Its nested click flow reaches them
        /// through its Context field while the dialog is open.
        /// </summary>
        public PasswordBox NewPasswordBox;

        public PasswordBox ConfirmPasswordBox;

        public TextBlock DescriptionText;

        public ILocalizer Localizer;

        public Brush Foreground;

        public TextBlock StatusText;

        public ContentDialog Dialog;

        public SolidColorBrush PrimaryBrush;

        public SolidColorBrush SecondaryBrush;

        public ProgressRing Spinner;

        public MainWindow Window;

        public InfoBar WarningBar;

        public StorageFile SelectedFile;

        /// <summary>
        /// Success flag, read after the dialog closes to decide what the caller reports.
        /// </summary>
        public bool Succeeded;

        [StructLayout(LayoutKind.Auto)]
        internal partial struct DialogClickFlow : IAsyncStateMachine
        {
            public int State;

            public AsyncVoidMethodBuilder Builder;

            /// <summary>
            /// Shared context whose controls and flags the click flow reads and updates.
            /// </summary>
            public ExportDialogContext Context;

            public ContentDialogButtonClickEventArgs Args;

            private DialogOptions Request;

            /// <summary>
            /// Deferral for the button click, which can hold the dialog open while asynchronous
            /// work runs.
            /// </summary>
            private ContentDialogButtonClickDeferral Deferral;

            /// <summary>
            /// Awaiter kept across suspension while the byte content is being produced.
            /// </summary>
            private TaskAwaiter<byte[]> BytesAwaiter;

            /// <summary>
            /// Awaiter kept across suspension while the produced bytes are being saved.
            /// </summary>
            private TaskAwaiter SaveAwaiter;
        }
    }
}
