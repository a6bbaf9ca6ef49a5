/*
 * Gets a shell stock icon, such as the shield, as a managed bitmap through shell32.
 * GetBitmapSource sizes an info struct, asks the shell to fill it with an icon handle, turns a
 * failing result into an exception, and copies the icon into a bitmap. It then frees the native
 * handle.
 */
using System;
using System.Runtime.CompilerServices;

namespace TelvoFen
{
    [Flags]
    public enum StockIconOptions : uint
    {
        Small = 0x1,
        ShellSize = 0x4,
        Handle = 0x100,
        SystemIndex = 0x4000,
        LinkOverlay = 0x8000,
        Selected = 0x10000
    }

    /// <summary>Stock icon identifiers (SHSTOCKICONID)</summary>
    public enum StockIconIdentifier : uint
    {
        Shield = 77,
    }
}

namespace TelvoFen
{
    using System.Drawing;
    using System.Runtime.InteropServices;

    public static class StockIcon
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHSTOCKICONINFO
        {
            public uint cbSize;
            public IntPtr hIcon;
            public int iSysImageIndex;
            public int iIcon;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPath;
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetStockIconInfo(StockIconIdentifier siid, StockIconOptions uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The stock icon as a bitmap; throws when the shell cannot give it.
        /// </summary>
        public static Bitmap GetBitmapSource(StockIconIdentifier identifier, StockIconOptions flags)
        {
            SHSTOCKICONINFO info = new SHSTOCKICONINFO();
            // The shell reads cbSize to check the struct layout, so it must be set before the
            // call.
            info.cbSize = (uint)Marshal.SizeOf(typeof(SHSTOCKICONINFO));
            // Handle is always added so hIcon gets filled, and a failing result throws before any
            // handle is used.
            Marshal.ThrowExceptionForHR(SHGetStockIconInfo(identifier, flags | StockIconOptions.Handle, ref info));
            try
            {
                return Icon.FromHandle(info.hIcon).ToBitmap();
            }
            finally
            {
                // Runs after ToBitmap, so the handle is freed on success and on failure.
                DestroyIcon(info.hIcon);
            }
        }
    }
}
