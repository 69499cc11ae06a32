/*
 * Connects to a network share through the Windows WNet functions in mpr.dll. ConnectWNet passes
 * the given credentials. ConnectWNetPrompt first tries with empty credentials and flag 8, then on
 * a credential conflict retries with the given credentials. Both return true on success, when the
 * share is already assigned, or when a conflict remains after the retry, and false for any other
 * code.
 */
namespace CYNOVIK.Core.Utils
{
    using System.Runtime.InteropServices;

    public static class ActiveDirectoryUtils
    {
        /// <summary>
        /// With CharSet.Ansi, strings are marshaled as ANSI for these native calls.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int WNetAddConnection2(NetResource netResource, string password, string Username, int Flag);
        [DllImport("mpr.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int WNetCancelConnection2(string lpName, uint dwFlags, bool fForce);

        public static bool ConnectWNet(string path, string user, string password)
        {
            // A null LocalName means no local device is redirected, and the connection goes
            // straight to RemoteName.
            NetResource networkResource = new NetResource
           {
               dwScope = 2,
               dwType = 1,
               dwDisplayType = 3,
               dwUsage = 1,
               LocalName = null,
               RemoteName = path,
               Provider = null
           };

            var result = WNetAddConnection2(networkResource, password, user, 0x00000000);
            // One retry with the same arguments when the first call reports a credential conflict.
            if (result == (int)SystemErrors.ERROR_SESSION_CREDENTIAL_CONFLICT)
                result = WNetAddConnection2(networkResource, password, user, 0x00000000);

            if (result != (int)SystemErrors.ERROR_SUCCESS && result != (int)SystemErrors.ERROR_ALREADY_ASSIGNED
                && result != (int)SystemErrors.ERROR_SESSION_CREDENTIAL_CONFLICT)
            {
                // The returned value is not kept, so callers receive only false.
                Kernel32.GetLastError();
                return false;
            }
            return true;
        }

        public static bool ConnectWNetPrompt(string path, string user, string password)
        {
            NetResource networkResource = new NetResource
           {
               dwScope = 2,
               dwType = 1,
               dwDisplayType = 3,
               dwUsage = 1,
               LocalName = null,
               RemoteName = path,
               Provider = null
           };

            var result = WNetAddConnection2(networkResource, string.Empty, string.Empty, 0x00000008);
            if (result == (int)SystemErrors.ERROR_SESSION_CREDENTIAL_CONFLICT)
                result = WNetAddConnection2(networkResource, password, user, 0x00000000);

            if (result != (int)SystemErrors.ERROR_SUCCESS && result != (int)SystemErrors.ERROR_ALREADY_ASSIGNED
                && result != (int)SystemErrors.ERROR_SESSION_CREDENTIAL_CONFLICT)
            {
                Kernel32.GetLastError();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Win32 error codes the WNet calls can return. Only success, already assigned and
        /// credential conflict are tested here.
        /// </summary>
        public enum SystemErrors
        {
            ERROR_SUCCESS = 0,
            ERROR_ACCESS_DENIED = 5,
            ERROR_ALREADY_ASSIGNED = 85,
            ERROR_BAD_DEV_TYPE = 66,
            ERROR_BAD_DEVICE = 1200,
            ERROR_BAD_NET_NAME = 67,
            ERROR_BAD_PROFILE = 1206,
            ERROR_BAD_PROVIDER = 1204,
            ERROR_BUSY = 170,
            ERROR_CANCELLED = 1223,
            ERROR_CANNOT_OPEN_PROFILE = 1205,
            ERROR_DEVICE_ALREADY_REMEMBERED = 1202,
            ERROR_EXTENDED_ERROR = 1208,
            ERROR_INVALID_PASSWORD = 86,
            ERROR_NO_NET_OR_BAD_PATH = 1203,
            ERROR_NO_NETWORK = 1222,
            ERROR_SESSION_CREDENTIAL_CONFLICT = 1219,

        }

        /// <summary>
        /// Sequential layout keeps the fields in the native order, so they must not be reordered.
        /// Comment is never set and stays null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NetResource
        {
            public int dwScope;
            public int dwType;
            public int dwDisplayType;
            public int dwUsage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
           
        }

    }

}
