using System;
using System.Runtime.InteropServices;

namespace CALROREX.Standard.BasicFunc
{
    /// <summary>
    /// Aufrufe der Windows-Shell (shell32).
    /// </summary>
    public class Shell32
    {
        /// <summary>
        /// pFrom and pTo are lists that end in two null characters; the caller appends them.
        /// fAnyOperationsAborted marshals as a 4-byte BOOL.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Ansi)]
        public static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);
    }
}
