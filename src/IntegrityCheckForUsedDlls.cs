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

            string executingAssemblyDirectory = Assembly.GetExecutingAssembly().Location;
            DirectoryInfo directoryInfo = new DirectoryInfo(executingAssemblyDirectory);
            string executingAssemblyParentDirectory = directoryInfo.Parent.FullName;

            if (!Directory.Exists(executingAssemblyParentDirectory) || !IntegrityCheckForBinareisDirectoryWithSign(executingAssemblyParentDirectory))
            {
                errorStringList.Add(invalidDllName);
            }
            else
            {
                /* check zstd.dll and apprepoproxy.dll */            
                Dictionary<string, string> duoDllArray;
                duoDllArray = new Dictionary<string, string>();
                duoDllArray.Add(StringTable.GetString42(), StringTable.GetString43());
                duoDllArray.Add(StringTable.GetString44(), StringTable.GetString45());

                foreach (KeyValuePair<string, string> item in duoDllArray)
                {
                    string duoDllPath = executingAssemblyDirectory.Replace("RenravelBrick.dll", item.Key);

                    if (File.Exists(duoDllPath))
                    {
                        if (!DownloadBrick.SharedCode.GenerateSha256FromFile.GenerateSha256(duoDllPath).Equals(item.Value, StringComparison.OrdinalIgnoreCase))
                        {
                            errorStringList.Add(executingAssemblyDirectory.Replace("RenravelBrick.dll", item.Key));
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
        private static bool IntegrityCheckForBinareisDirectoryWithSign(string targetDirectory)
        {
            List<string> fullPathName;
            int i;
            bool result = true;

            fullPathName = new List<string>();

            if (Directory.Exists(targetDirectory))
            {
                int j;
                string fullPathname = string.Empty;
                DirectoryInfo directoryInfo;

                directoryInfo = new DirectoryInfo(targetDirectory);

                if (CheckForWhiteList(targetDirectory))
                {
                    foreach (FileInfo fi in directoryInfo.GetFiles(StringTable.GetString47(), SearchOption.AllDirectories))
                    {
                        fullPathname = Path.Combine(fi.DirectoryName, fi.Name);
                        if (!fullPathName.Contains(fullPathname))
                        {
                            fullPathName.Add(fullPathname);
                        }
                    }

                    if (FullPathName.Count != fullPathName.Count)
                    {
                        fullPathName.Sort();
                        FullPathName.Sort();
                        for (i = 0; i < fullPathName.Count; i++)
                        {
                            if (!FullPathName.Contains(fullPathName[i]))
                            {
                                invalidDllName = fullPathName[i];
                                result = false;
                            }
                        }
                    }

                    for (j = 0; j < fullPathName.Count; j++)
                    {
                        TrustResults ret = VerifySignedFile.GetTrustResult(fullPathName[j], true);
                        if (ret == TrustResults.Success)
                        {
                            // the binary is signed, but what about the signer, is that legit?
                            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = VerifySignedFile.GetX509Certificate(fullPathName[j]);
                            string cert_hash = cert.GetCertHashString().ToLowerInvariant();
                            string cert_pubkey = cert.GetPublicKeyString().ToLowerInvariant();
                            if (WhiteListDlls.DllMappings.ContainsKey(cert_hash) &&
                                WhiteListDlls.DllMappings[cert_hash] == cert_pubkey)
                            {
                                // the binary is signed by a trusted certificate
                            }
                            else
                            {
                                invalidDllName = Path.GetFileName(fullPathName[j]);
                                result = false;
                                break;
                            }
                        }
                        else
                        {
                            invalidDllName = Path.GetFileName(fullPathName[j]);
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
                string tmp = targetDirectory + WhiteListDlls.AllowedDlls[i];
                FullPathName.Add(tmp);
                if (!File.Exists(tmp))
                {
                    invalidDllName = WhiteListDlls.AllowedDlls[i];
                    return false;
                }
            }

            return true;
        }
    }
}
