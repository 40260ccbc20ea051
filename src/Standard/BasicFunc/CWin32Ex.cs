/*
 * Declares two kernel32 calls through P/Invoke: LoadLibrary, which takes an ANSI file name, and
 * FreeLibrary, which releases the handle LoadLibrary returns.
 */
using System;
using System.Runtime.InteropServices;

namespace CALROREX.Standard.BasicFunc
{
    /// <summary>
    /// Aufrufe der Windows-API (kernel32).
    /// </summary>
    public class CWin32Ex
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
