using System.Runtime.InteropServices;

internal static class NativeWindowMethods
{
    /// <summary>
    /// Returns the window's dots per inch; 96 means 100 percent scaling, 144 means 150 percent.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetDpiForWindow")]
    private static extern uint GetDpiForWindow(nint hwnd);
}
