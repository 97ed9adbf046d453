using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;
using Microsoft.UI.Xaml.Markup;

public sealed partial class MainWindow : Microsoft.UI.Xaml.Window, IComponentConnector
{
    private interface IWeakConnectorMap
    {
        WeakReference GetWeakReference();
        void SetWeakReference(WeakReference reference);
        bool HasConnector(int connectionId);
        void SetConnector(int connectionId, IComponentConnector connector);
    }

    [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2409")]
    private interface IBindingHost
    {
        void Refresh();
        void Initialize();
        void Release();
        void Refresh(int phase);
    }

    [StructLayout(LayoutKind.Explicit, Size = 40)]
    private struct NativeKeyInput
    {
        [FieldOffset(0)]
        public uint Type;
        [FieldOffset(8)]
        public ushort VirtualKey;
        [FieldOffset(10)]
        public ushort ScanCode;
        [FieldOffset(12)]
        public uint KeyFlags;
        [FieldOffset(16)]
        public uint Time;
        [FieldOffset(24)]
        public nuint ExtraInfo;
    }
}
