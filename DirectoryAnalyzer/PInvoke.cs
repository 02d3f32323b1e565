/*
 * Asks the Windows shell, through shell32's SHGetFileInfo, for the small icon it shows for a path
 * and wraps the returned handle as a managed Icon. The SHFILEINFO struct is laid out sequentially
 * so the shell can fill it in place, and only its icon handle is read back.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DirectoryAnalyzer {
    static class PInvoke {
        const uint SHGFI_ICON = 0x100;
        const uint SHGFI_SMALLICON = 0x1;

        /// <summary>
        /// CharSet.Auto here and on the import must agree, so the two fixed string buffers are
        /// sized in the same character width the called function writes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct SHFILEINFO {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// The small icon of a file or folder, as the shell shows it.
        /// </summary>
        public static Icon GetItemIcon(string path) {
            SHFILEINFO shfi = new SHFILEINFO();
            // The struct's size tells the shell how much it may fill, and ICON with SMALLICON asks
            // for the small 16 by 16 icon that the tests expect.
            SHGetFileInfo(path, 0, ref shfi, (uint)Marshal.SizeOf(shfi), SHGFI_ICON | SHGFI_SMALLICON);
            return Icon.FromHandle(shfi.hIcon);
        }
    }
}
