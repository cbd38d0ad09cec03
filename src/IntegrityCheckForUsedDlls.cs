/*
 * Checks the DLLs in the directory of the executing assembly. Every name on
 * WhiteListDlls.AllowedDlls must exist there, and the files matching the StringTable.GetString47
 * pattern in all subdirectories are compared with that list. Each found file must pass WinTrust
 * verification with a certificate whose hash and public key pair appear in
 * WhiteListDlls.DllMappings, and two more files are then compared by SHA-256 with stored hashes.
 * CheckForWhiteList rebuilds FullPathName and the helpers record the offending name in
 * invalidDllName, which DllIntegrityCheck reports; all calls share these static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Class for bundled dll's sign check
    /// </summary>
    public static class IntegrityCheckForUsedDlls
    {
        /// <summary>
        /// Full path name list
        /// </summary>
        private static List<string> fullPathName;

        /// <summary>
        /// Invalid dll name
        /// </summary>
        private static string invalidDllName = string.Empty;

        /// <summary>
        /// Performs the dll integrity check
        /// </summary>
        /// <returns>Error list</returns>
        public static List<string> DllIntegrityCheck()
        {
            List<string> errorStringList = new List<string>();

            string executingAssemblyPath = Assembly.GetExecutingAssembly().Location;
            // Built over the assembly file path, so Parent is the folder that contains the
            // assembly.
            DirectoryInfo directoryInfo = new DirectoryInfo(executingAssemblyPath);
            string executingAssemblyDirectory = directoryInfo.Parent.FullName;

            // On failure, the list receives the single name the helpers left in invalidDllName,
            // and the hash checks below are skipped.
            if (!Directory.Exists(executingAssemblyDirectory) || !IntegrityCheckForBinariesDirectoryWithSign(executingAssemblyDirectory))
            {
                errorStringList.Add(invalidDllName);
            }
            else
            {
                /* check zstd.dll and apprepoproxy.dll */            
                Dictionary<string, string> dllHashes;
                dllHashes = new Dictionary<string, string>();
                dllHashes.Add(StringTable.GetString42(), StringTable.GetString43());
                dllHashes.Add(StringTable.GetString44(), StringTable.GetString45());

                foreach (KeyValuePair<string, string> item in dllHashes)
                {
                    // Each hashed file's path swaps the assembly file name for the dictionary key,
                    // so both files are expected beside the assembly; a file that is absent is not
                    // reported.
                    string dllPath = executingAssemblyPath.Replace("RenravelBrick.dll", item.Key);

                    if (File.Exists(dllPath))
                    {
                        // The comparison ignores case, so upper- and lower-case hex digests both
                        // match.
                        if (!DownloadBrick.SharedCode.GenerateSha256FromFile.GenerateSha256(dllPath).Equals(item.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            errorStringList.Add(executingAssemblyPath.Replace("RenravelBrick.dll", item.Key));
                        }
                    }
                }
            }

            return errorStringList;
        }

        /// <summary>
        /// Gets or sets full path name
        /// </summary>
        public static List<string> FullPathName
        {
            get { return fullPathName; }
            set { fullPathName = value; }
        }

        /// <summary>
        /// Performs the integrity check on binaries directory with sign
        /// </summary>
        /// <param name="targetDirectory">Target directory</param>
        /// <returns>true or false</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IntegrityCheckForBinariesDirectoryWithSign(string targetDirectory)
        {
            List<string> foundPathNames;
            int i;
            bool result = true;

            foundPathNames = new List<string>();

            if (Directory.Exists(targetDirectory))
            {
                int j;
                string foundPathName = string.Empty;
                DirectoryInfo directoryInfo;

                directoryInfo = new DirectoryInfo(targetDirectory);

                if (CheckForWhiteList(targetDirectory))
                {
                    foreach (FileInfo fi in directoryInfo.GetFiles(StringTable.GetString47(), SearchOption.AllDirectories))
                    {
                        foundPathName = Path.Combine(fi.DirectoryName, fi.Name);
                        if (!foundPathNames.Contains(foundPathName))
                        {
                            foundPathNames.Add(foundPathName);
                        }
                    }

                    // The allowed list is only compared when the counts differ. Each found file
                    // that is not on the list sets invalidDllName to its full path, and the last
                    // such file wins.
                    if (FullPathName.Count != foundPathNames.Count)
                    {
                        foundPathNames.Sort();
                        FullPathName.Sort();
                        for (i = 0; i < foundPathNames.Count; i++)
                        {
                            if (!FullPathName.Contains(foundPathNames[i]))
                            {
                                invalidDllName = foundPathNames[i];
                                result = false;
                            }
                        }
                    }

                    for (j = 0; j < foundPathNames.Count; j++)
                    {
                        // Every found file is verified. The loop stops at the first file that
                        // fails verification or whose certificate is not in DllMappings, and
                        // records only that file's name.
                        TrustResults ret = VerifySignedFile.GetTrustResult(foundPathNames[j], true);
                        if (ret == TrustResults.Success)
                        {
                            // the binary is signed, but what about the signer, is that legit?
                            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = VerifySignedFile.GetX509Certificate(foundPathNames[j]);
                            // Thumbprint and public key are lower-cased hex, so DllMappings must
                            // hold lower-case keys and values to match.
                            string cert_hash = cert.GetCertHashString().ToLowerInvariant();
                            string cert_pubkey = cert.GetPublicKeyString().ToLowerInvariant();
                            if (WhiteListDlls.DllMappings.ContainsKey(cert_hash) &&
                                WhiteListDlls.DllMappings[cert_hash] == cert_pubkey)
                            {
                                // the binary is signed by a trusted certificate
                            }
                            else
                            {
                                invalidDllName = Path.GetFileName(foundPathNames[j]);
                                result = false;
                                break;
                            }
                        }
                        else
                        {
                            invalidDllName = Path.GetFileName(foundPathNames[j]);
                            result = false;
                            break;
                        }
                    }
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool CheckForWhiteList(string targetDirectory)
        {
            // FullPathName is rebuilt on every call, so it reflects only this directory.
            if (FullPathName == null)
            {
                FullPathName = new List<string>();
            }
            else
            {
                FullPathName.Clear();
            }

            for (int i = 0; i < WhiteListDlls.AllowedDlls.Count; i++)
            {
                // Plain concatenation rather than Path.Combine: entries must begin with a
                // separator to equal the paths found above, e.g. C:\App plus \a.dll gives
                // C:\App\a.dll.
                string allowedDllPath = targetDirectory + WhiteListDlls.AllowedDlls[i];
                FullPathName.Add(allowedDllPath);
                // Stops at the first missing file, leaving FullPathName filled only up to and
                // including that entry.
                if (!File.Exists(allowedDllPath))
                {
                    invalidDllName = WhiteListDlls.AllowedDlls[i];
                    return false;
                }
            }

            return true;
        }
    }
}
