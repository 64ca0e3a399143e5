/*
 * Converts between plain strings and SecureString, in both directions.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace WorkSpacesClient.Common.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// A null value gives an empty SecureString, and the result is made read-only, so callers
        /// cannot append to it.
        /// </summary>
        public static SecureString ToSecureString(string value)
        {
            var secure = new SecureString();
            foreach (var c in value ?? string.Empty)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        public static string FromSecureString(SecureString value)
        {
            if (value == null)
            {
                return null;
            }
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                // Runs even if the copy throws, and zeroes the unmanaged plain-text buffer before
                // freeing it.
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
