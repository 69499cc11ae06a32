namespace CYNOVIK.Core.Utils
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// kernel32 functions that ActiveDirectoryUtils calls.
    /// </summary>
    internal static class Kernel32
    {
        /// <summary>
        /// Returns the calling thread's last Win32 error code.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetLastError();
    }
}
