/*
 * P/Invoke declarations for the Windows CryptoAPI: the CRYPT32 function that sets a property on a
 * certificate context, and the managed layout of the key provider record that such a property can
 * point to.
 */
using System;
using System.Runtime.InteropServices;


namespace EasySign
{
    internal class Win32
    {
        #region ---Define "CeSetCertificateContextProperty" to configure the publickey container--

        /// <summary>
        /// SetLastError lets a caller read the Win32 error with Marshal.GetLastWin32Error after a
        /// false return; pvData must point to unmanaged data that matches dwPropId.
        /// </summary>
        [DllImport("CRYPT32.DLL", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern bool CertSetCertificateContextProperty(System.IntPtr pCertContext, int dwPropId, int dwFlags, System.IntPtr pvData);

        #endregion

        #region ---Define the CRYPT_KEY_PROV_INFO structure to configure the public key container---

        /// <summary>
        /// Sequential layout keeps the native field order; both names are marshalled as wide-string
        /// pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        internal struct CRYPT_KEY_PROV_INFO
        {
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pwszContainerName;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string pwszProvName;
            internal UInt32 dwProvType;
            internal UInt32 dwFlags;
            internal UInt32 cProvParam;
            internal System.IntPtr rgProvParam;
            internal UInt32 dwKeySpec;
        }

        #endregion
    }
}
