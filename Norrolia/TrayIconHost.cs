/*
 * Shows a notification-area icon for a WinUI window and makes the window's close button hide it
 * instead of closing it. The constructor hooks AppWindow.Closing, loads the icon, subclasses the
 * native window so the shell's icon callbacks reach WndProc, and then adds the icon. A
 * double-click shows the window. A right-click builds a native popup menu, and the chosen command
 * is queued on the UI dispatcher: show, toggle the view model's pause flag, clear history after a
 * confirmation box, or exit. Exit sets a flag, detaches the close handler and calls Dispose, which
 * removes the icon, the subclass and the icon handle.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Norrolia.Core.ViewModels;
using WinUI3Localizer;

public sealed class TrayIconHost : IDisposable
{
    /// <summary>
    /// Matches the comctl32 subclass callback signature; the instance passed to native code is kept
    /// in _proc.
    /// </summary>
    private delegate nint SubclassProcDelegate(
        nint hWnd, uint uMsg, nint wParam, nint lParam, nuint uIdSubclass, nuint dwRefData);

    private struct CursorPoint { public int X, Y; }

    /// <summary>
    /// Laid out sequentially so the shell reads fields in declared order; cbSize is set from
    /// Marshal.SizeOf of this struct, and the tooltip is marshaled inline as a fixed 128-character
    /// buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct NotifyIconData
    {
        public uint cbSize;
        public nint hWnd;
        public uint uID;
        public uint uFlags;
        public uint callbackMessage;
        public nint hIcon;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string tooltipText;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int MessageBoxW(nint hwnd, string text, string caption, uint type);
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern bool Shell_NotifyIconW(uint dwMessage, ref NotifyIconData pnid);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern nint LoadImage(nint hInst, string lpszName, uint uType, int cx, int cy, uint fuLoad);
    [DllImport("user32.dll")] private static extern bool DestroyIcon(nint hIcon);
    [DllImport("user32.dll")] private static extern int GetSystemMetrics(int nIndex);

    [DllImport("comctl32.dll")]
    private static extern bool SetWindowSubclass(nint hWnd, SubclassProcDelegate pfn, nuint id, nuint refData);
    [DllImport("comctl32.dll")]
    private static extern bool RemoveWindowSubclass(nint hWnd, SubclassProcDelegate pfn, nuint id);
    [DllImport("comctl32.dll")]
    private static extern nint DefSubclassProc(nint hWnd, uint msg, nint wParam, nint lParam);

    [DllImport("user32.dll")] private static extern nint CreatePopupMenu();
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool AppendMenuW(nint hMenu, uint flags, int id, string? label);
    [DllImport("user32.dll")]
    private static extern int TrackPopupMenuEx(nint hMenu, uint flags, int x, int y, nint hwnd, nint pTpm);
    [DllImport("user32.dll")] private static extern bool DestroyMenu(nint hMenu);
    [DllImport("user32.dll")] private static extern bool GetCursorPos(out CursorPoint pt);
    [DllImport("user32.dll")] private static extern bool SetForegroundWindow(nint hwnd);

    private readonly Window _window;
    private readonly AppWindow _appWindow;
    private readonly MainViewModel _vm;
    private readonly DispatcherQueue _dq;
    /// <summary>
    /// Native window handle shared by the subclass, every icon call, the popup menu owner and the
    /// message box owner.
    /// </summary>
    private nint _hwnd;
    private nint _hIcon;
    /// <summary>
    /// Holding the delegate in a field stops it being garbage collected while native code still
    /// calls it, and RemoveWindowSubclass needs this same instance.
    /// </summary>
    private SubclassProcDelegate _proc = null!;
    /// <summary>
    /// Makes Dispose run once, and makes WndProc forward every message untouched after disposal.
    /// </summary>
    private bool _disposed;
    /// <summary>
    /// Lets OnClosing allow a real close once exit has been chosen from the menu.
    /// </summary>
    private bool _exitRequested;

    public TrayIconHost(Window window, MainViewModel vm)
    {
        _window = window;
        _vm = vm;
        // Captures the constructing thread's dispatcher; the menu actions queued later run on that
        // thread.
        _dq = DispatcherQueue.GetForCurrentThread();
        _hwnd = WinRT.Interop.WindowNative.GetWindowHandle(_window);

        var winId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(_hwnd);
        _appWindow = AppWindow.GetFromWindowId(winId);
        _appWindow.Closing += OnClosing;

        Initialize();
    }

    private void OnClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (_exitRequested) return;
        // Cancelling the close and hiding the window keeps the process and tray icon alive.
        args.Cancel = true;
        _appWindow.Hide();
    }

    private void Initialize()
    {
        var icoPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Norrolia.ico");
        // Loads the icon at the system's small-icon size so it fits the notification area.
        var cx = GetSystemMetrics(49); // SM_CXSMICON
        var cy = GetSystemMetrics(50); // SM_CYSMICON
        _hIcon = LoadImage(IntPtr.Zero, icoPath, 1, cx, cy, 0x0010);

        // Assigned before subclassing so the delegate is rooted before native code can call it.
        _proc = WndProc;
        SetWindowSubclass(_hwnd, _proc, 1, UIntPtr.Zero);

        // uID 1 with this hWnd identifies the icon in later modify and delete calls; the shell
        // sends callbackMessage to the window, and WndProc tests for that value.
        var nid = new NotifyIconData
        {
            cbSize = (uint)Marshal.SizeOf<NotifyIconData>(),
            hWnd = _hwnd,
            uID = 1,
            uFlags = 0x1 | 0x4 | 0x2, // NIF_MESSAGE | NIF_ICON | NIF_TIP
            callbackMessage = 0x8001,
            hIcon = _hIcon,
            tooltipText = "Norrolia"
        };
        Shell_NotifyIconW(0, ref nid); // NIM_ADD
    }

    private nint WndProc(nint hWnd, uint msg, nint wParam, nint lParam, nuint id, nuint refData)
    {
        // After Dispose, every message goes straight to default processing.
        if (_disposed) return DefSubclassProc(hWnd, msg, wParam, lParam);

        if (msg == 0x8001)
        {
            // For this callback, lParam carries the mouse message that occurred on the icon.
            var evt = lParam.ToInt32();
            if (evt == 0x0203) // WM_LBUTTONDBLCLK
                _dq.TryEnqueue(ShowWindowFromTray);
            else if (evt == 0x0205) // WM_RBUTTONUP
                ShowContextMenu();
            // Icon callbacks are handled here and never passed on to default processing.
            return IntPtr.Zero;
        }

        return DefSubclassProc(hWnd, msg, wParam, lParam);
    }

    /// <summary>
    /// Returns the fallback when the lookup throws or yields null or empty text.
    /// </summary>
    private static string Localize(string key, string fallback)
    {
        try
        {
            var text = Localizer.Get().GetLocalizedString(key);
            return string.IsNullOrEmpty(text) ? fallback : text;
        }
        catch
        {
            return fallback;
        }
    }

    /// <summary>
    /// Unlike the menu labels, these strings have no fallback; the modal box defaults to No, and
    /// the method returns true only for Yes (6).
    /// </summary>
    private bool ConfirmClear()
    {
        var localizer = Localizer.Get();
        var caption = localizer.GetLocalizedString(ResourceLookup.oe(1136834774));
        var text = localizer.GetLocalizedString(ResourceLookup.oe(1136834738));
        return MessageBoxW(_hwnd, text, caption, 0x134) == 6; // MB_YESNO | MB_ICONWARNING | MB_DEFBUTTON2, IDYES
    }

    /// <summary>
    /// The menu is rebuilt on each right-click so the pause item's check mark and label match the
    /// current state; item ids 1–4 feed the switch below, and separators use id 0.
    /// </summary>
    private void ShowContextMenu()
    {
        var menu = CreatePopupMenu();
        AppendMenuW(menu, 0, 1, Localize(ResourceLookup.oe(1136834716), ResourceLookup.oe(1136834696)));
        AppendMenuW(menu, 0x800, 0, null); // MF_SEPARATOR
        var pauseFlags = _vm.IsMonitoringPaused ? 0x8u : 0u; // MF_CHECKED
        AppendMenuW(menu, pauseFlags, 2, _vm.IsMonitoringPaused
            ? Localize(ResourceLookup.oe(1136834613), ResourceLookup.oe(1136834607))
            : Localize(ResourceLookup.oe(1136834656), ResourceLookup.oe(1136834651)));
        AppendMenuW(menu, 0, 3, Localize(ResourceLookup.oe(1136834566), ResourceLookup.oe(1136835066)));
        AppendMenuW(menu, 0x800, 0, null); // MF_SEPARATOR
        AppendMenuW(menu, 0, 4, Localize(ResourceLookup.oe(1136835039), ResourceLookup.oe(1136835019)));

        GetCursorPos(out var pt);
        // Bringing the window to the foreground first lets the menu close when the user clicks
        // elsewhere.
        SetForegroundWindow(_hwnd);
        // With TPM_RETURNCMD the chosen id is returned (0 if dismissed) instead of being posted as
        // a message.
        var command = TrackPopupMenuEx(menu, 0x0182, pt.X, pt.Y, _hwnd, IntPtr.Zero); // TPM_RETURNCMD | TPM_NONOTIFY | TPM_RIGHTBUTTON
        DestroyMenu(menu);

        // A dismissed menu returns 0 and matches no case; for Clear, the confirmation box runs
        // during message handling and only the clearing is queued.
        switch (command)
        {
            case 1:
                _dq.TryEnqueue(ShowWindowFromMenu);
                break;
            case 2:
                _dq.TryEnqueue(TogglePause);
                break;
            case 3:
                if (ConfirmClear())
                    _dq.TryEnqueue(Clear);
                break;
            case 4:
                _dq.TryEnqueue(RequestExit);
                break;
        }
    }

    /// <summary>
    /// Sends only NIF_TIP, so the existing icon and callback message are left as they are.
    /// </summary>
    public void UpdateTooltip(string text)
    {
        var nid = new NotifyIconData
        {
            cbSize = (uint)Marshal.SizeOf<NotifyIconData>(),
            hWnd = _hwnd,
            uID = 1,
            uFlags = 0x4, // NIF_TIP
            tooltipText = text
        };
        Shell_NotifyIconW(1, ref nid); // NIM_MODIFY
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        var nid = new NotifyIconData
        {
            cbSize = (uint)Marshal.SizeOf<NotifyIconData>(),
            hWnd = _hwnd,
            uID = 1
        };
        // The delete is matched by hWnd and uID 1, the same pair used at add time.
        Shell_NotifyIconW(2, ref nid); // NIM_DELETE

        RemoveWindowSubclass(_hwnd, _proc, 1);
        if (_hIcon != IntPtr.Zero)
        {
            DestroyIcon(_hIcon);
            _hIcon = IntPtr.Zero;
        }
    }

    private void ShowWindowFromTray() => _appWindow.Show();
    private void ShowWindowFromMenu() => _appWindow.Show();
    private void TogglePause()
    {
        _vm.IsMonitoringPaused = !_vm.IsMonitoringPaused;
        // Unpausing restores the same tooltip the icon was created with.
        UpdateTooltip(_vm.IsMonitoringPaused ? ResourceLookup.oe(1136835005) : "Norrolia");
    }
    private void Clear() => _vm.ClearHistory();
    private void RequestExit()
    {
        // The flag and detach come first so the close triggered by Exit is not cancelled; Dispose
        // removes the tray icon before shutdown, and Environment.Exit runs only if Exit throws.
        _exitRequested = true;
        _appWindow.Closing -= OnClosing;
        Dispose();
        try { Microsoft.UI.Xaml.Application.Current.Exit(); }
        catch { Environment.Exit(0); }
    }
}
