/*
 * Checks a file's Authenticode signature through the Windows WinVerifyTrust function and reads its
 * signing certificate. GetTrustResult turns a connection flag into cache-only mode. The private
 * overload builds a TrustData over a TrustFileInfo, copies it and the action GUID into unmanaged
 * buffers and makes the native call. Its raw status is cast straight to TrustResults.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace JaldeMex.SoftwareUpdate
{
    public class VerifySignedFile
    {
        #region SignatureVerify

        /// <summary>
        /// The System32 search path loads wintrust only from the system directory, not from a
        /// same-named DLL beside the application.
        /// </summary>
        [DllImport("Wintrust", EntryPoint = "WinVerifyTrust", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        static extern UInt32 WinVerifyTrust(IntPtr hWnd, IntPtr policyGUID, IntPtr pWinTrustData);

      
 
        #endregion

        static uint WinVerifyTrust(string fileName, bool isCachedOnly)
        {
            Guid wintrust_action_generic_verify_v2 = new Guid(StringTable.GetString166());
            uint result = uint.MaxValue;

            using (TrustFileInfo fileInfo = new TrustFileInfo(fileName, Guid.Empty))
            {
                // Both buffers are sized from the managed layouts so the copies below fit exactly.
                using (NativeBuffer guidPtr = new NativeBuffer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), NativeBufferMode.HGlobal))
                {
                    using (NativeBuffer wvtDataPtr = new NativeBuffer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TrustData))), NativeBufferMode.HGlobal))
                    {
                        TrustData wd = new TrustData(fileInfo);

                        if (isCachedOnly)
                        {
                            // With no connection revocation is not checked, and URL retrieval is
                            // limited to the local cache, so the check makes no network requests.
                            wd.RevocationChecks = default(RevocationChecksKind);

                            // Disallow sending network requests
                            wd.ProviderFlags |= TrustProviderFlags.WTD_CACHE_ONLY_URL_RETRIEVAL;
                        }
                        IntPtr pGuid = guidPtr;
                        IntPtr pWvtData = wvtDataPtr;
                        // The native function takes pointers, so the GUID and trust data are
                        // copied into unmanaged memory first.
                        Marshal.StructureToPtr(wintrust_action_generic_verify_v2, pGuid, true);
                        Marshal.StructureToPtr(wd, pWvtData, true);

                        result = WinVerifyTrust(IntPtr.Zero, pGuid, pWvtData);
                        // Disposed only after the native call has used the copied structure.
                        wd.Dispose();
                    }
                }
            }

            return result;
        }

        public static TrustResults GetTrustResult(string filename, bool isConnected)
        {
            // Offline, for example isConnected false, gives cache-only mode.
            bool isCachedOnly = !isConnected;
            uint result = WinVerifyTrust(filename, isCachedOnly);
            // A code missing from TrustResults becomes an unnamed enum value, not an error.
            return (TrustResults)result;
        }

        public static X509Certificate2 GetX509Certificate(string filename)
        {
            // This reads the signer's certificate without checking trust, and throws if the file
            // has no signature.
            X509Certificate2 cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(filename));
            return cert;
        }

    }

 

}
