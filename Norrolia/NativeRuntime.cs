using System.Runtime.InteropServices;

internal static class NativeRuntime
{
    /// <summary>
    /// Returns an HRESULT; zero or positive means the Windows App runtime is loaded, negative is
    /// failure.
    /// </summary>
    [DllImport("Microsoft.WindowsAppRuntime.dll", EntryPoint = "WindowsAppRuntime_EnsureIsLoaded", ExactSpelling = true, CharSet = CharSet.Unicode)]
    internal static extern int WindowsAppRuntime_EnsureIsLoaded();
}
