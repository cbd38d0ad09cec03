/*
 * Test helpers that log when a calling method starts and ends, and that save, change and later put
 * back the machine state tests touch: registry values, a whole settings registry subtree, the
 * update manager JSON file and the download folder. Each change has a matching restore step. The
 * notification server value is copied to a name prefixed with "z", the JSON file to one prefixed
 * with "x", the download folder to its path plus "z", and the settings subtree to a backup subkey.
 * The notification server restore checks the static RegistryBackupKeys list that the backup step
 * fills, so both must run in the same process with the backup first. All registry access uses the
 * 32-bit view: the notification server value is under HKLM and the settings subtree is under HKCU.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using Serilog;
using JaldeMex.RenravelBrick.DAD;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace JaldeMex.SoftwareUpdate
{
    public class TestUtilities
    {
        /// <summary>
        /// Holds the names of backup values written by AddBackupKey during this process. It is only
        /// held in memory, so a backup value left by an earlier process is not restored by
        /// RestoreNotificationServerInRegistry.
        /// </summary>
        static readonly Collection<string> RegistryBackupKeys = new Collection<string>();

        /// <summary>
        /// Frame 1 is the immediate caller; frame 0 would be this method. A test that calls this
        /// gets its own method name back.
        /// </summary>
        public static string GetNameOfCallingMethod()
        {
            StackFrame frame = new StackFrame(1);
            return frame.GetMethod().Name;
        }
        /// <summary>
        /// Reads the caller's name the same way as GetNameOfCallingMethod, logs it with the current
        /// working directory, and then enables TLS 1.2 through InternetUtilities. Every caller that
        /// starts with this helper therefore has that setting in place before its own work runs.
        /// </summary>
        public static void LogStartMethod()
        {
            Global.GetExecutingAssemblyDirectory();
            StackFrame frame = new StackFrame(1);
            Log.Information("\r\n\r\nStarted Method: " + frame.GetMethod().Name);
            string current = Directory.GetCurrentDirectory();
            Log.Information("Process ID: " + current);
            InternetUtilities.EnableTls12();
        }

        public static void LogEndMethod()
        {
            StackFrame frame = new StackFrame(1);
            Log.Information("\r\n\r\nEnded Method: " + frame.GetMethod().Name);
        }

        /// <summary>
        /// If the settings key is missing, the null-conditional call does nothing. If the key
        /// exists but the value does not, DeleteValue(string) throws ArgumentException, which the
        /// catch logs as a warning.
        /// </summary>
        public static void DeleteSettingFromRegistry(string settingName)
        {
            try
            {
                using (RegistryKey hiveKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32),
                    key = hiveKey.OpenSubKey(RegistryUtilities.SettingsRegistryKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    key?.DeleteValue(settingName);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Unable to write to registry.");
            }
        }

        /// <summary>
        /// If the key exists, any current notification server value is first copied to its "z"
        /// backup and recorded, and then overwritten with the URL for the given server. If the key
        /// is missing, it is created and the URL is written with no backup recorded, so a later
        /// restore leaves the new value in place. Exceptions are not caught here.
        /// </summary>
        public static void RenameAndBackupNotificationServerInRegistry(NotificationServer server = NotificationServer.Production)
        {
            using (RegistryKey hiveKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
                key = hiveKey.OpenSubKey(Constants.OverrideRegistryKeyAppDataRenravel, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (key != null)
                {
                    AddBackupKey(key, RegistryUtilities.NotificationServerRegistrySettingName);
                    AddBackupKey(key, server);
                }
                else
                {
                    using (RegistryKey createdKey = hiveKey.CreateSubKey(Constants.OverrideRegistryKeyAppDataRenravel))
                    {
                        AddBackupKey(createdKey, server);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the value rather than renaming it: the original stays in place, and the other
        /// overload then overwrites it. For example, a setting "S" holding "a" gains "zS" = "a",
        /// and "zS" is added to RegistryBackupKeys. If the value is absent, nothing is written or
        /// recorded.
        /// </summary>
        static void AddBackupKey(RegistryKey hKey, string settingName)
        {
            if (hKey.GetValue(settingName) != null)
            {
                string backupKey = "z" + settingName;
                Log.Information("Renaming " + hKey.Name + " to " + backupKey);
                hKey.SetValue(backupKey, hKey.GetValue(settingName));
                RegistryBackupKeys.Add(backupKey);
            }
        }

        /// <summary>
        /// Writes the URL that RenravelConnect.GetServerUrl returns for the chosen server into the
        /// notification server setting.
        /// </summary>
        static void AddBackupKey(RegistryKey hKey, NotificationServer server)
        {
            hKey.SetValue(RegistryUtilities.NotificationServerRegistrySettingName, RenravelConnect.GetServerUrl(server));
            Log.Information("Modifying test server to " + RenravelConnect.GetServerUrl(server));
        }

        /// <summary>
        /// Runs only when the key exists and a backup of the setting was recorded in this process.
        /// It copies the "z" value back over the setting and then deletes the "z" value, so calling
        /// it again fails inside the catch and logs a warning.
        /// </summary>
        public static void RestoreNotificationServerInRegistry()
        {
            try
            {
                using (RegistryKey hiveKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
                    key = hiveKey.OpenSubKey(Constants.OverrideRegistryKeyAppDataRenravel, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (key != null && RegistryBackupKeys.Contains("z" + RegistryUtilities.NotificationServerRegistrySettingName))
                    {
                        Log.Information("Restoring notification server to backed up value.");
                        key.SetValue(RegistryUtilities.NotificationServerRegistrySettingName, key.GetValue("z" + RegistryUtilities.NotificationServerRegistrySettingName));
                        key.DeleteValue("z" + RegistryUtilities.NotificationServerRegistrySettingName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Unable to write to registry.");
            }
        }

        /// <summary>
        /// Copies UpdateManager.json to xUpdateManager.json, overwriting any older backup, and then
        /// deletes the original. RestoreUpdateManagerData reverses this. If the file is absent,
        /// nothing happens.
        /// </summary>
        public static void BackupAndDeleteUpdateManagerData()
        {
            if (File.Exists(Constants.RenravelLocalAppDataDirectory + @"\UpdateManager.json"))
            {
                File.Copy(Constants.RenravelLocalAppDataDirectory + @"\UpdateManager.json", Constants.RenravelLocalAppDataDirectory + @"\xUpdateManager.json", true);
                File.Delete(Constants.RenravelLocalAppDataDirectory + @"\UpdateManager.json");
            }
        }

        /// <summary>
        /// Works only when the download folder value read from the registry differs from the
        /// setting's own name string. The folder is created if it is missing, so the move can
        /// always proceed, and it is moved to the same path plus "z" (for example C:\D becomes
        /// C:\Dz). Returns true only when that move happened. If the "z" folder already exists, the
        /// original is left alone and false is returned.
        /// </summary>
        public static bool RenameDownloadFolder()
        {
            bool folderRenamed = false;
            try
            {
                if (RegistryUtilities.ReadSettingFromRegistry(RegistryUtilities.OverrideRegistryKeyAppData, RegistryUtilities.DownloadFolderRegistrySettingName) != RegistryUtilities.DownloadFolderRegistrySettingName)
                {
                    string originalDownloadFolder = RegistryUtilities.ReadSettingFromRegistry(RegistryUtilities.OverrideRegistryKeyAppData, RegistryUtilities.DownloadFolderRegistrySettingName);
                    if (!Directory.Exists(originalDownloadFolder))
                    {
                        Directory.CreateDirectory(originalDownloadFolder);
                    }
                    DirectoryInfo info = new DirectoryInfo(originalDownloadFolder);
                    if (info.Exists && !new DirectoryInfo(originalDownloadFolder + "z").Exists)
                    {
                        info.MoveTo(originalDownloadFolder + "z");
                        folderRenamed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error renaming download folder");
            }
            return folderRenamed;
        }

        /// <summary>
        /// Deletes every file in the whole tree but keeps the folders themselves. For example, a
        /// folder holding a.txt and sub\b.txt ends up as an empty folder with an empty sub.
        /// </summary>
        public static void EmptyFolder(DirectoryInfo directoryInfo)
        {
            if (directoryInfo.Exists)
            {
                foreach (FileInfo file in directoryInfo.GetFiles())
                {
                    file.Delete();
                }
                foreach (DirectoryInfo subfolder in directoryInfo.GetDirectories())
                {
                    EmptyFolder(subfolder);
                }
            }
        }

        public static void RestoreUpdateManagerData()
        {
            if (File.Exists(Constants.RenravelLocalAppDataDirectory + @"\xUpdateManager.json"))
            {
                File.Copy(Constants.RenravelLocalAppDataDirectory + @"\xUpdateManager.json", Constants.RenravelLocalAppDataDirectory + @"\UpdateManager.json", true);
                File.Delete(Constants.RenravelLocalAppDataDirectory + @"\xUpdateManager.json");
            }
        }

        /// <summary>
        /// Deletes whatever now sits at the download folder path and then moves the "z" copy back
        /// there. If no "z" folder exists, the current folder is still deleted and false is
        /// returned. Errors are logged only after newDownloadFolder has been assigned.
        /// </summary>
        public static bool RestoreDownloadFolder()
        {
            bool folderRenamed = false;
            DirectoryInfo newDownloadFolder = null;
            try
            {
                if (RegistryUtilities.ReadSettingFromRegistry(RegistryUtilities.OverrideRegistryKeyAppData, RegistryUtilities.DownloadFolderRegistrySettingName) != RegistryUtilities.DownloadFolderRegistrySettingName)
                {
                    string originalDownloadFolder = RegistryUtilities.ReadSettingFromRegistry(RegistryUtilities.OverrideRegistryKeyAppData, RegistryUtilities.DownloadFolderRegistrySettingName);
                    newDownloadFolder = new DirectoryInfo(originalDownloadFolder + "z");
                    DirectoryInfo info = new DirectoryInfo(originalDownloadFolder);
                    EmptyFolder(info);
                    if (info.Exists)
                    {
                        Directory.Delete(info.FullName, true);
                    }
                    if (newDownloadFolder.Exists)
                    {
                        newDownloadFolder.MoveTo(originalDownloadFolder);
                        folderRenamed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (newDownloadFolder != null)
                {
                    Log.Information(ex, "Error renaming download folder to {name}", newDownloadFolder.Name);
                }
            }
            return folderRenamed;
        }

        /// <summary>
        /// Empties the default local download directory. If that directory does not exist, it falls
        /// back to emptying the download folder set in the registry. The folders themselves stay in
        /// place either way.
        /// </summary>
        public static void DeleteAllDownloads()
        {
            try
            {
                DirectoryInfo info = new DirectoryInfo(Constants.RenravelLocalDownloadDirectory);
                Log.Information("Deleting all downloads in local dowload directory. " + info.FullName);
                if (info.Exists)
                {
                    EmptyFolder(info);
                    Log.Information("Deleted all downloads in local dowload directory. " + info.FullName);
                }
                else
                {
                    Log.Warning("Unable to delete download directory.");
                    if (RegistryUtilities.ReadSettingFromRegistry(RegistryUtilities.OverrideRegistryKeyAppData, RegistryUtilities.DownloadFolderRegistrySettingName) != RegistryUtilities.DownloadFolderRegistrySettingName)
                    {
                        DirectoryInfo overrideInfo = new DirectoryInfo(RegistryUtilities.ReadSettingFromRegistry(RegistryUtilities.OverrideRegistryKeyAppData, RegistryUtilities.DownloadFolderRegistrySettingName));
                        if (overrideInfo.Exists)
                        {
                            EmptyFolder(overrideInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to delete all downloads in local download directory.");
            }
        }

        /// <summary>
        /// CreateSubKey opens the backup key if it already exists, so values are merged into it and
        /// stale extra entries remain. If the settings key is absent, an empty backup key is still
        /// created, and a later restore then leaves an empty settings key. Exceptions are not
        /// caught.
        /// </summary>
        public static void BackupAllRegistrySettings()
        {
            using (RegistryKey hiveKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32),
                    parentKey = hiveKey.OpenSubKey(Constants.OverrideRegistryKeyAppDataRenravel, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                if (parentKey != null)
                {
                    using (RegistryKey backupKey = parentKey.CreateSubKey(RegistryUtilities.RegistrySettingBackupName),
                        settingsKey = parentKey.OpenSubKey(RegistryUtilities.RegistrySettingName))
                    {
                        if (settingsKey != null)
                        {
                            CopyKey(settingsKey, backupKey);
                        }
                    }
                }
            }
        }

        public static void RestoreAllRegistrySettings()
        {
            try
            {
                using (RegistryKey hiveKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32),
                        parentKey = hiveKey.OpenSubKey(Constants.OverrideRegistryKeyAppDataRenravel, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (parentKey != null && parentKey.GetSubKeyNames().Contains(RegistryUtilities.RegistrySettingBackupName))
                    {
                        // The live settings are deleted before the copy, so values added by a test
                        // do not survive the restore; without a backup nothing is touched.
                        parentKey.DeleteSubKeyTree(RegistryUtilities.RegistrySettingName, false);
                        // The backup key is opened read-only as the source. The settings key is
                        // created fresh, because it was just deleted.
                        CopyKey(parentKey.OpenSubKey(RegistryUtilities.RegistrySettingBackupName), parentKey.CreateSubKey(RegistryUtilities.RegistrySettingName));
                        // Removing the backup means a second restore call finds no backup and
                        // changes nothing.
                        parentKey.DeleteSubKeyTree(RegistryUtilities.RegistrySettingBackupName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to retore all registry settings.");
            }
        }

        /// <summary>
        /// Copies the subtree under the new name and only then deletes the old one, so the data
        /// exists in at least one place at every step. It returns true whenever it returns, and a
        /// failure in either step surfaces as an exception.
        /// </summary>
        public static bool RenameSubKey(RegistryKey parentKey, string subKeyName, string newSubKeyName)
        {
            CopyKey(parentKey, subKeyName, newSubKeyName);
            parentKey.DeleteSubKeyTree(subKeyName);

            return true;
        }

        /// <summary>
        /// The destination is created, or opened if it already exists, before the source is opened,
        /// so existing destination values are overwritten or kept rather than cleared.
        /// </summary>
        public static bool CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {
            //Create new key
            RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName);
            CopyKey(parentKey.OpenSubKey(keyNameToCopy), destinationKey);
            return true;
        }

        /// <summary>
        /// Copies depth-first: all values of a key first, then each subkey in turn.
        /// </summary>
        static void CopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            //Copy all the values
            foreach (string valueName in sourceKey.GetValueNames())
            {
                // DoNotExpandEnvironmentNames keeps %VAR% placeholders in expandable strings as
                // they are stored, and GetValueKind keeps the original value type.
                object objValue = sourceKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            //Copy all the sub keys
            foreach (string subKeyName in sourceKey.GetSubKeyNames())
            {
                // The destination subkey is created even when the source subkey is empty, so empty
                // subkeys are reproduced. Both handles are released after each recursion.
                using (RegistryKey sourceSubKey = sourceKey.OpenSubKey(subKeyName),
                    destSubKey = destinationKey.CreateSubKey(subKeyName))
                {
                    CopyKey(sourceSubKey, destSubKey);
                }
            }
        }

        /// <summary>
        /// Deletes the file without making a backup. Any I/O error is logged instead of thrown.
        /// </summary>
        public static void DeleteUpdateManagerData()
        {
            try
            {
                if (File.Exists(Constants.RenravelLocalAppDataDirectory + @"\UpdateManager.json"))
                {
                    File.Delete(Constants.RenravelLocalAppDataDirectory + @"\UpdateManager.json");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unable to delete update manager data.");
            }
        }
    }
}
