/*
 * Drives a visible countdown, clears the clipboard when a pending copy expires, builds keyboard
 * input records and exposes window state to static callers. OnCountdownTick decrements
 * remainingSeconds and updates SavedNotice until it reaches zero, then stops cleanupTimer.
 * ResetClipboardState stops both timers, clears a pending clipboard and starts a three-second
 * timer for the notice. The window handle and AppWindow sit in static fields for static readers.
 */
using System;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Norrolia.Core.ViewModels;
using Windows.ApplicationModel.DataTransfer;
using DispatcherTimer = Microsoft.UI.Xaml.DispatcherTimer;

public sealed partial class MainWindow
{
    void OnCountdownTick(object sender, object e)
    {
        // Decrementing before the check means a start value of 3 shows 2, then 1, and the third
        // tick stops the timer without changing the text.
        remainingSeconds--;
        if (remainingSeconds > 0)
        {
            SavedNotice.Text = $"{ResourceLookup.oe(1136836825)}{remainingSeconds}{ResourceLookup.oe(1136840498)}";
            return;
        }
        cleanupTimer.Stop();
    }

    void ResetClipboardState(object sender, object e)
    {
        // Both timers stop first so no countdown tick runs during the clear; a failed clear
        // restarts only clipboardTimer.
        clipboardTimer.Stop();
        cleanupTimer.Stop();
        if (clipboardPending)
        {
            // A failure to clear, such as another process holding the clipboard, keeps the pending
            // flag and restarts the timer, so the clear is tried again on its next tick.
            try
            {
                Clipboard.Clear();
            }
            catch (Exception)
            {
                clipboardTimer.Start();
                return;
            }
            clipboardPending = false;
            SavedNotice.Text = Localize(ResourceLookup.oe(1136836774));
            var hideTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            hideTimer.Tick += OnHideSavedNoticeTick;
            hideTimer.Start();
        }
    }

    static NativeKeyInput CreateKeyInput(ushort virtualKey, uint keyFlags)
    {
        // Scan code and time stay zero, so only the virtual key and flags describe the event.
        return new NativeKeyInput
        {
            Type = 1u,
            VirtualKey = virtualKey,
            ScanCode = 0,
            KeyFlags = keyFlags,
            Time = 0u,
            ExtraInfo = defaultExtraInfo
        };
    }

    public MainViewModel GetViewModel()
    {
        return viewModel;
    }

    public static nint GetWindowHandle()
    {
        return windowHandle;
    }

    public static void SetWindowHandle(nint handle)
    {
        windowHandle = handle;
    }

    /// <summary>
    /// Returns the window position and size; false when the window is missing, hidden or minimized.
    /// </summary>
    public static bool TryGetWindowBounds(out int x, out int y, out int width, out int height)
    {
        // Outputs are zeroed first, so every false return leaves them at 0.
        x = y = width = height = 0;
        AppWindow? window = appWindow;
        if (window == null)
            return false;
        if (!window.IsVisible)
            return false;
        if (window.Presenter is OverlappedPresenter presenter && presenter.State == OverlappedPresenterState.Minimized)
            return false;
        x = window.Position.X;
        y = window.Position.Y;
        width = window.Size.Width;
        height = window.Size.Height;
        return true;
    }
}
