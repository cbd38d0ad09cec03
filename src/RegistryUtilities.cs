/*
 * Reads and writes this application's string settings under SOFTWARE\JaldeMex\SoftwareUpdate,
 * mostly in the current user's hive through the 32-bit registry view, and reads a few Windows
 * values from HKLM. Most readers catch and log exceptions and fall back to a default, so callers
 * get a value rather than an error; ComputeProductKeyHash() without arguments has no catch. Typed
 * wrappers store booleans as "True"/"False" strings and parse them back. GetProxyDescription
 * combines several settings with a password taken from a compressed file through
 * CreateDecryptionFile, and a COM object reached by ProgID offers one more read path.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using JaldeMex.RenravelBrick.DAD;
using Serilog;

namespace JaldeMex.SoftwareUpdate
{
    public static class RegistryUtilities
    {
        /// <summary>
        /// The settings registry key name
        /// </summary>
        public static readonly string SettingsRegistryKeyName = "SOFTWARE\\JaldeMex\\SoftwareUpdate";

        /// <summary>
        /// Same path as SettingsRegistryKeyName. GetRenravelValuesFromRegistry opens it under HKLM; the
        /// other settings helpers open the HKCU copy.
        /// </summary>
        public static readonly string BaseKeyRegistrySoftwareUpdate = @"SOFTWARE\JaldeMex\SoftwareUpdate";

        /// <summary>
        /// Opened in HKLM by both product-key methods, with the 64-bit view on 64-bit Windows and
        /// the 32-bit view otherwise.
        /// </summary>
        internal static readonly string ProductKeyRegistryPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Late-bound COM object, created on demand and cleared after each read. Each call to
        /// ReadRegistryLikeOldRenravel therefore creates a fresh instance.
        /// </summary>
        private static dynamic _renravel;

        /// <summary>
        /// Reads a value through the COM object's ReadRegistry method and returns what it gives.
        /// Returns null when the COM class cannot be created, when the read throws
        /// DirectoryNotFoundException (logged at debug level as a missing value), or on any other
        /// error.
        /// </summary>
        public static string ReadRegistryLikeOldRenravel(string path)
        {
            string result = null;

            if (_renravel == null)
            {
                // Type.GetTypeFromProgID returns null when the ProgID is not registered; then no
                // instance is created and the check below logs it.
                Type renravelType = Type.GetTypeFromProgID("Renravel_Client.Renravel_Client");
                _renravel = renravelType == null ? null : Activator.CreateInstance(renravelType);
            }

            if (_renravel == null)
            {
                Log.Fatal("We can't create the ro_renravel");
                return result;
            }

            try
            {
                result = _renravel.ReadRegistry(path);
            }
            catch (DirectoryNotFoundException)
            {
                Log.Debug("Registry value " + path + " not found");
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Error reading registry {path}", path);
                result = null;
            }

            _renravel = null;

            return result;
        }

        /// <summary>
        /// Reads settingName from HKCU\SOFTWARE\JaldeMex\SoftwareUpdate in the 32-bit view. A
        /// missing key or value yields defaultValue, and a stored DWORD such as 5 comes back as "5"
        /// through ToString. If defaultValue is null and the value is absent, ToString throws, the
        /// catch logs it and null is returned.
        /// </summary>
        public static string ReadSettingFromRegistry(string settingName, string defaultValue)
        {
            var result = defaultValue;

            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                using (var settings = baseKey.OpenSubKey(SettingsRegistryKeyName, false))
                {
                    if (settings != null)
                    {
                        result = settings.GetValue(settingName, defaultValue).ToString();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Can't read setting {settingName} from registry", settingName);
            }

            return result;
        }

        /// <summary>
        /// Same lookup in the given hive, but the fallback is DateTime.MinValue formatted with the
        /// current culture. A missing key or value returns that culture-dependent date text rather
        /// than null or empty.
        /// </summary>
        public static string ReadSettingFromRegistry(string settingName, RegistryHive registry)
        {
            var result = DateTime.MinValue.ToString();
            Log.Information("ReadSettingFromRegistry " + settingName);
            Log.Information("result = " + result);

            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(registry, RegistryView.Registry32))
                using (var settings = baseKey.OpenSubKey(SettingsRegistryKeyName, false))
                {
                    if (settings != null)
                    {
                        result = settings.GetValue(settingName, DateTime.MinValue).ToString();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Can't read setting {settingName} from registry", settingName);
            }

            Log.Information("Res result = " + result);
            return result;
        }

        /// <summary>
        /// Reads from HKLM instead of HKCU, in the 32-bit view, so on 64-bit Windows the key
        /// resolves under WOW6432Node. A missing key or value, or an error, gives an empty string.
        /// </summary>
        public static string GetRenravelValuesFromRegistry(string settingName)
        {
            var result = string.Empty;
            var defaultValue = string.Empty;

            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var settings = baseKey.OpenSubKey(BaseKeyRegistrySoftwareUpdate, false))
                {
                    if (settings != null)
                    {
                        result = settings.GetValue(settingName, defaultValue).ToString();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Can't read setting {settingName} from registry", settingName);
            }

            return result;
        }

        /// <summary>
        /// sid names a loaded user hive under HKEY_USERS, giving
        /// HKEY_USERS\&lt;sid&gt;\SOFTWARE\JaldeMex\SoftwareUpdate. If that hive is not loaded or
        /// the key is absent, OpenSubKey returns null and defaultValue comes back.
        /// </summary>
        public static string ReadSettingFromAnotherUsersRegistry(string sid, string settingName,
            string defaultValue)
        {
            var result = defaultValue;

            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry32))
                using (var settings = baseKey.OpenSubKey(sid + "\\" + SettingsRegistryKeyName, false))
                {
                    if (settings != null)
                    {
                        result = settings.GetValue(settingName, defaultValue).ToString();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Can't read setting {settingName} from registry", settingName);
            }

            return result;
        }

        /// <summary>
        /// Builds an identifier from the binary ProductId value. When ProductId is present, the
        /// result is two 64-character lowercase hex SHA-256 digests joined into 128 characters. The
        /// first hashes ProductId, followed by a fresh GUID's 16 bytes when withRandom is true, so
        /// it changes on every call. The second hashes SHA-256(ProductId) and stays stable. If the
        /// key is absent, only the hash of a new GUID is returned. If the value is missing or not
        /// binary, or an error occurs, the result is empty.
        /// </summary>
        public static string ReadProductKeyFromRegistry(bool withRandom = true)
        {
            var result = string.Empty;
            byte[] productId = null;

            try
            {
                // On 64-bit systems the native view reads CurrentVersion as 64-bit processes see
                // it, not its WOW6432Node copy.
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                           Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
                using (var settings = baseKey.OpenSubKey(ProductKeyRegistryPath, false))
                using (var sha256 = new SHA256Managed())
                {
                    var guid = Guid.NewGuid();
                    if (settings != null)
                    {
                        // `as byte[]` gives null for a string or DWORD value, so only a binary
                        // ProductId produces a hash.
                        productId = settings.GetValue("ProductId") as byte[];
                        if (productId != null)
                        {
                            var id = sha256.ComputeHash(productId);
                            var value = withRandom ? productId.Concat(guid.ToByteArray()).ToArray() : productId;
                            result = ComputeProductKeyHash(value);
                            result += ComputeProductKeyHash(id);
                        }
                    }
                    else
                    {
                        result = ComputeProductKeyHash(guid.ToByteArray());
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Can't read ProductId from registry");
            }

            return result;
        }

        /// <summary>
        /// Returns SHA-256 of data as lowercase hex, two characters per byte, so always 64
        /// characters; a byte 0x0A becomes "0a".
        /// </summary>
        private static string ComputeProductKeyHash(byte[] data)
        {
            var result = string.Empty;
            using (var sha256 = new SHA256Managed())
            {
                var hash = sha256.ComputeHash(data);
                var sb = new StringBuilder(hash.Length * 2);

                foreach (var b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }

                result = sb.ToString();
            }

            return result;
        }

        /// <summary>
        /// Hashes ProductId twice, so for the same machine it gives the same 64 characters as the
        /// second half of ReadProductKeyFromRegistry's output. Returns empty when the key or a
        /// binary ProductId is absent. Registry errors are not caught here and reach the caller.
        /// </summary>
        internal static string ComputeProductKeyHash()
        {
            var result = string.Empty;
            byte[] productId = null;

            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
                       Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
            using (var settings = baseKey.OpenSubKey(ProductKeyRegistryPath, false))
            using (var sha256 = new SHA256Managed())
            {
                if (settings != null)
                {
                    productId = settings.GetValue("ProductId") as byte[];

                    if (productId != null)
                    {
                        result = ComputeProductKeyHash(sha256.ComputeHash(productId));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds proxy settings from HKCU values. When UseProxyServer parses as true, address and
        /// port are combined: "proxy" and "8080" give "proxy:8080". A port alone is used by itself,
        /// and an address without a port yields nothing. Credentials are added only when both
        /// UseProxyServer and ProxyNeedsAuthentication are true. Properties of the returned
        /// ProxyDescription stay as constructed when no address or credential results.
        /// </summary>
        public static ProxyDescription GetProxyDescription()
        {
            var result = new ProxyDescription();

            var proxy = string.Empty;
            NetworkCredential credential = null;

            string proxyAddress;
            string proxyPort;

            if (ReadSettingFromRegistry("UseProxyServer", false))
            {
                string proxyServer;

                proxyAddress = ReadSettingFromRegistry("ProxyAddress", string.Empty);
                proxyPort = ReadSettingFromRegistry("ProxyPort", string.Empty);

                if (!string.IsNullOrEmpty(proxyPort) && !string.IsNullOrEmpty(proxyAddress))
                {
                    proxyServer = string.Format(@"{0}:{1}", proxyAddress, proxyPort);
                }
                else if (!string.IsNullOrEmpty(proxyPort) && string.IsNullOrEmpty(proxyAddress))
                {
                    proxyServer = proxyPort;
                }
                else
                {
                    proxyServer = string.Empty;
                }

                proxy = proxyServer;
            }

            if (ReadSettingFromRegistry("UseProxyServer", false) &&
                ReadSettingFromRegistry("ProxyNeedsAuthentication", false))
            {
                var username = ReadSettingFromRegistry("ProxyUsername", string.Empty);
                // PasswordEncryption.Unprotect receives the text CreateDecryptionFile extracts.
                // That text is empty when the file is missing or cannot be read.
                var password = PasswordEncryption.Unprotect(CreateDecryptionFile());

                credential = new NetworkCredential(username, password);
            }

            GC.Collect();

            if (!string.IsNullOrEmpty(proxy))
            {
                result.ProxyAddress = proxy;
            }

            if (credential != null)
            {
                result.ProxyCredential = credential;
            }

            return result;
        }

        /// <summary>
        /// Returns the text of the compressed file at Global._fileName. The file is decompressed to
        /// Global._tempFileName, read, decoded as UTF-8, and the temporary file is then deleted.
        /// Returns empty if the source file does not exist. Any exception is logged as a warning,
        /// and whatever result holds at that point is returned.
        /// </summary>
        public static string CreateDecryptionFile()
        {
            var result = string.Empty;

            try
            {
                if (!File.Exists(Global._fileName))
                    return result;

                FileCompression.DecompressFile(Global._fileName, Global._tempFileName);
                using (var readerFileStream = new FileStream(Global._tempFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // A single Read into a 65535-byte buffer; only the count of bytes it reports
                    // is decoded.
                    var bytes = new byte[65535];
                    var numBytesToRead = bytes.Length;
                    var numBytesRead = readerFileStream.Read(bytes, 0, numBytesToRead);
                    result = Encoding.UTF8.GetString(bytes, 0, numBytesRead);
                }

                File.Delete(Global._tempFileName);
            }
            catch (Exception exc)
            {
                Log.Warning(exc, "Unable to decipher create password file");
            }

            return result;
        }

        /// <summary>
        /// True when the named value exists under HKCU, even if it holds an empty string. False
        /// when the key or value is missing or reading fails.
        /// </summary>
        public static bool ValueExistInRegistry(string settingName)
        {
            var result = false;

            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                using (var settings = baseKey.OpenSubKey(SettingsRegistryKeyName, false))
                {
                    if (settings != null)
                    {
                        result = settings.GetValue(settingName) != null;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Can't read setting {settingName} from registry", settingName);
                result = false;
            }

            return result;
        }

        /// <summary>
        ///     Deletes the settings value in registry.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        public static void DeleteSettingsValueInRegistry(string settingName)
        {
            // The key is opened writable because DeleteValue needs write access; if the key is
            // missing, nothing is deleted.
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                using (var settings = baseKey.OpenSubKey(SettingsRegistryKeyName, true))
                {
                    if (settings != null)
                    {
                        settings.DeleteValue(settingName,
                            false); // No exception if the value is not set, fatal exception otherwise
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Can't delete setting {settingName} from registry", settingName);
            }
        }

        /// <summary>
        /// Reads the setting from registry.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="defaultValue">if set to <c>true</c> [default value].</param>
        /// <returns></returns>
        public static bool ReadSettingFromRegistry(string settingName, bool defaultValue)
        {
            // The default is passed down as "True" or "False", so a missing value parses back to
            // defaultValue. bool.TryParse ignores case and surrounding whitespace, so "true" or "
            // FALSE " work. Values such as "1" or "yes" fail to parse, and defaultValue is
            // returned.
            var result = defaultValue;
            var registryValue = ReadSettingFromRegistry(settingName, defaultValue.ToString());
            if (registryValue != null && bool.TryParse(registryValue, out var value))
            {
                result = value;
            }

            return result;
        }

        /// <summary>
        /// Writes the setting to registry.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value.</param>
        /// <param name="registry">The registry.</param>
        /// <returns>true if everything is ok</returns>
        public static bool WriteSettingToRegistry(string settingName, string value, RegistryHive registry)
        {
            var result = false;

            try
            {
                // CreateSubKey opens the key writable, creating it and any missing parents, and
                // the value is always written as REG_SZ. Any exception, such as lacking write
                // access to the chosen hive, is logged and false is returned.
                using (var baseKey = RegistryKey.OpenBaseKey(registry, RegistryView.Registry32))
                using (var settings = baseKey.CreateSubKey(SettingsRegistryKeyName))
                {
                    if (settings != null)
                    {
                        settings.SetValue(settingName, value, RegistryValueKind.String);
                        result = true;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "WriteSetting: Can't write {settingName} to registry", settingName);
            }

            return result;
        }

        /// <summary>
        /// Writes the setting to registry.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="value">The value.</param>
        /// <returns>true if everything is ok</returns>
        public static bool WriteSettingToRegistry(string settingName, string value)
        {
            var result = false;

            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                using (var settings = baseKey.CreateSubKey(SettingsRegistryKeyName))
                {
                    if (settings != null)
                    {
                        settings.SetValue(settingName, value, RegistryValueKind.String);
                        result = true;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "WriteSetting: Can't write {settingName} to registry", settingName);
            }

            return result;
        }

        /// <summary>
        /// Stores "True" or "False", the form the bool overload of ReadSettingFromRegistry parses.
        /// </summary>
        public static bool WriteSettingToRegistry(string settingName, bool value)
        {
            return WriteSettingToRegistry(settingName, value.ToString());
        }

        /// <summary>
        /// Returns the ReleaseId string from CurrentVersion, or "N/A" when it is absent, not a
        /// string or unreadable.
        /// </summary>
        public static string GetWindowsReleaseId()
        {
            const string subKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            const string value = "ReleaseId";
            var version = HKLM_TryGetString(subKey, value);

            if (string.IsNullOrEmpty(version))
            {
                version = "N/A";
            }

            return version;
        }

        /// <summary>
        /// As in GetWindowsReleaseId, an absent, non-string or unreadable value becomes "N/A".
        /// </summary>
        public static string GetClrVersionFromRegistry()
        {
            var version = HKLM_TryGetString(@"SOFTWARE\Microsoft\.NETFramework\policy\v4.0", "3146");

            if (string.IsNullOrEmpty(version))
            {
                version = "N/A";
            }

            return version;
        }

        /// <summary>
        /// Gets the name of the friendly operating system.
        /// </summary>
        /// <returns></returns>
        public static string GetFriendlyOperatingSystemName()
        {
            const string keyname = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
            const string productNameKey = "ProductName";
            const string editionNameKey = "EditionId";
            var productName = HKLM_TryGetString(keyname, productNameKey);
            var edition = HKLM_TryGetString(keyname, editionNameKey);

            if (string.IsNullOrEmpty(productName))
            {
                return string.Empty;
            }

            // Joins ProductName and EditionId: "Windows 10 Pro" with "Professional" gives "Windows
            // 10 Pro Professional". A name that does not start with "Windows" is prefixed with
            // "Microsoft ", and an empty edition adds nothing. An empty ProductName returns empty
            // whatever the edition.
            return (productName.StartsWith("Windows") ? string.Empty : "Microsoft ") + productName
                   + (!string.IsNullOrEmpty(edition) ? " " + edition : string.Empty);
        }

        /// <summary>
        /// This function try to get the registry string
        /// </summary>
        /// <param name="path">the path</param>
        /// <param name="value">the value</param>
        /// <returns>the string, string.Empty otherwise</returns>
        public static string HKLM_TryGetString(string path, string value)
        {
            string result = string.Empty;
            try
            {
                // Registry.LocalMachine uses the process's own view, so unlike the helpers above,
                // a 32-bit process reading here follows WOW64 redirection.
                using (var key = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (key != null)
                    {
                        // The cast throws for non-string values such as DWORD or binary; the catch
                        // logs it and the empty result stands.
                        result = (string) key.GetValue(value);

                        if (result == null)
                        {
                            result = string.Empty;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, "HKLM_TryGetString");
            }

            return result;
        }

        /// <summary>
        /// This function try to get the registry string
        /// </summary>
        /// <param name="path">the path</param>
        /// <param name="value">the value</param>
        /// <returns>the string, string.Empty otherwise</returns>
        public static string HKCU_TryGetString(string path, string value)
        {
            string result = string.Empty;
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(path))
                {
                    if (key != null)
                    {
                        // Same cast as in HKLM_TryGetString, so a non-string value is logged and
                        // empty is returned.
                        result = (string) key.GetValue(value);

                        if (result == null)
                        {
                            result = string.Empty;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, "HKCU_TryGetString");
            }

            return result;
        }
    }
}
