/*
 * Copies a SecureString into an ordinary managed string by marshaling it to an unmanaged BSTR,
 * reading that back, then zeroing and freeing the BSTR.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Torritix.QuickConnect.ServiceModel
{
    internal static class ConvertationManager
    {
        public static string ConvertToString(this SecureString secureString)
        {
            System.IntPtr ptrValue = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(secureString);
            try
            {
                return System.Runtime.InteropServices.Marshal.PtrToStringBSTR(ptrValue);
            }
            finally
            {
                // Runs in finally, so the plaintext buffer is wiped even if reading it fails.
                System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptrValue);
            }
        }
    }
}
