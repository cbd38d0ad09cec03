/*
 * Holds process-wide setup and helpers. Its static constructor runs once, before the first member
 * of Global is used: it computes two file paths from an environment variable, creates a shared log
 * directory under common application data, opens that directory's contents to everyone, and
 * configures the global Serilog logger with enrichers and sinks. The other methods read the
 * installed version from the registry, switch a speed-up mode on and off through a flag file
 * beside the executing assembly, and write an environment summary to the log. Log calls made
 * before Global is first touched do not reach these sinks.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using JaldeMex.RenravelBrick.DAD;
using Serilog;
using Serilog.Formatting.Compact;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Class with the static variables needed for RENRAVEL operation 
    /// </summary>
    public static class Global
    {
        /// <summary>
        ///  Temporary file name with path
        /// </summary>
        public static readonly string _tempFileName;

        /// <summary>
        ///  Final file name with path 
        /// </summary>
        public static readonly string _fileName;

        /// <summary>
        /// Static Constructor
        /// </summary>
        static Global()
        {
            // Both paths join the value of the environment variable named by
            // StringTable.GetString14 with a fixed file name; if the variable is unset, only the
            // backslash and file name remain, which resolves against the root of the current
            // drive.
            _tempFileName = Environment.GetEnvironmentVariable(StringTable.GetString14()) + "\\RENRAVEL.tmp";
            _fileName = Environment.GetEnvironmentVariable(StringTable.GetString14()) + "\\RENRAVEL.log";

            Directory.GetCurrentDirectory();
            GetExecutingAssemblyDirectory();

            System.Configuration.ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Common application data plus three StringTable segments; the per-user file sink
            // below reuses the same three segments under local application data.
            string sRenravelLogDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringTable.GetString17(), StringTable.GetString18(), StringTable.GetString19());
            if (!Directory.Exists(sRenravelLogDirectory))
            {
                Directory.CreateDirectory(sRenravelLogDirectory);
            }

            try
            {
                // The single rule grants the Everyone SID write plus read-and-execute with
                // container and object inheritance and InheritOnly, so it applies to files and
                // subfolders created inside, not to the directory itself. Any failure to set it is
                // ignored and logger setup continues.
                DirectorySecurity sRenravelLog = new DirectorySecurity();
                System.Security.Principal.SecurityIdentifier sid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
                sRenravelLog.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.Write | FileSystemRights.ReadAndExecute, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
                Directory.SetAccessControl(sRenravelLogDirectory, sRenravelLog);
            }
            catch (Exception)
            {                
            }

            var logConfig = new LoggerConfiguration();

            FileInfo entryFileInfo;

            // GetEntryAssembly is null when the process was started from unmanaged code; the
            // entry-name property is then simply not added.
            if (Assembly.GetEntryAssembly() != null)
            {
                entryFileInfo = new FileInfo(Assembly.GetEntryAssembly().Location);

                // Strips the extension, e.g. name "Updater.exe" with extension ".exe" gives
                // "Updater".
                var entryFileInfoName = entryFileInfo.Name.Substring(0, entryFileInfo.Name.Length - entryFileInfo.Extension.Length);

                logConfig = logConfig.Enrich.WithProperty(StringTable.GetString20(), entryFileInfoName, false);
            }

            String userName = WindowsIdentity.GetCurrent().Name;

            logConfig = logConfig.Enrich.WithProperty(StringTable.GetString21(), userName.Substring(userName.LastIndexOf('\\') + 1), false);
            
            logConfig = logConfig.Enrich.WithMachineName();
            logConfig = logConfig.Enrich.WithProcessId();
            logConfig = logConfig.Enrich.WithProcessName();
            logConfig = logConfig.Enrich.WithThreadId();
            logConfig = logConfig.Enrich.WithThreadName();

            // Serilog settings from the appSettings section of the configuration file are applied
            // on top of the enrichers and sinks configured in code.
            logConfig = logConfig.ReadFrom.AppSettings();
            logConfig = logConfig.WriteTo.Debug();
            logConfig = logConfig.WriteTo.Console();
            // Per-user sink: compact JSON under local application data, rolled daily and also when
            // a file reaches 2 MB, keeping the 3 newest files; shared lets several processes
            // append to the same file.
            logConfig = logConfig.WriteTo.File(new CompactJsonFormatter(), Path.Combine(
                                                                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                                            StringTable.GetString17(),
                                                                            StringTable.GetString18(),
                                                                            StringTable.GetString19(),
                                                                            StringTable.GetString23()),
                                                                                retainedFileCountLimit: 3,
                                                                                fileSizeLimitBytes: 2 * 1024 * 1024, // 2 MB
                                                                                shared: true,
                                                                                rollingInterval: RollingInterval.Day,
                                                                                rollOnFileSizeLimit: true);

            // Machine-wide sink in the directory prepared above: one file per day of up to 1 GB,
            // 31 files kept. Without rollOnFileSizeLimit, events are dropped for the rest of the
            // day once the limit is reached.
            logConfig = logConfig.WriteTo.File(new CompactJsonFormatter(), Path.Combine(
                                                                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                                            StringTable.GetString17(),
                                                                            StringTable.GetString18(),
                                                                            StringTable.GetString19(),
                                                                            StringTable.GetString24()),
                                                                                retainedFileCountLimit: 31,
                                                                                fileSizeLimitBytes: 1024 * 1024 * 1024, // 1 GB
                                                                                shared: true,
                                                                                rollingInterval: RollingInterval.Day);

            // Assigning Log.Logger routes every static Log call in the program, including those in
            // the other classes here, through this configuration.
            Log.Logger = logConfig.CreateLogger();
        }
        public static string GetRenravelVersionForProfileUpload()
        {
            // An empty or missing registry value is reported as "UNAVAILABLE", so callers always
            // receive a non-empty string.
            string renravelClientVersion = RegistryUtilities.GetRenravelValuesFromRegistry(StringTable.GetString7());
            if (string.IsNullOrEmpty(renravelClientVersion))
            {
                Log.Warning("Installer_8S, RENRAVEL version not found in registry");
                renravelClientVersion = "UNAVAILABLE";
            }
            return renravelClientVersion;
        }
        public static string GetExecutingAssemblyDirectory()
        {
            // Directory of the assembly holding this code, not of the entry executable; the
            // speed-up flag file lives here.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        /// <summary>
        /// Function to read if RENRAVEL cycles should be consided as speedUp or not
        /// </summary>
        /// <returns>boolean</returns>
        public static bool AreRenravelCyclesInSpeedupMode()
        {
            bool returnValue = false;

            // Speed-up mode is represented only by the flag file existing; its content is never
            // read. The log line is written only when the mode is on.
            if (File.Exists(Path.Combine(GetExecutingAssemblyDirectory(), StringTable.GetString10())))
            {
                returnValue = true;
                Log.Information("Method AreRenravelCyclesInSpeedupMode finished, return : " + returnValue.ToString());
            }

            return returnValue;

        }
        /// <summary>
        /// Function to set if RENRAVEL cycles should be consided as speedUp
        /// </summary>
        /// <returns>boolean, indicating the file has been saved.-> if speedup file exists </returns>
        public static bool SetRenravelCyclesInSpeedupMode()
        {
            bool returnValue = false;


            string speedupModeFlagFileName = Path.Combine(GetExecutingAssemblyDirectory(), StringTable.GetString10());
            // Returns true only when this call created the file. If the file already existed the
            // result is false even though the mode is on, so use the query method above to read
            // the state.
            if (!File.Exists(speedupModeFlagFileName))
            {
                // Dispose closes the handle from File.Create at once, leaving an empty file with
                // no open handle on it.
                File.Create(speedupModeFlagFileName).Dispose();
                Log.Information("Method SetRenravelCyclesInSpeedupMode finished, speedUp flag file is created : " + speedupModeFlagFileName);
                returnValue = true;
            }

            return returnValue;

        }
        /// <summary>
        /// Function to unset if RENRAVEL cycles should be consided as speedUp
        /// </summary>
        /// <returns>void -> if speedup file is deleted </returns>
        public static void UnsetRenravelCyclesInSpeedupMode()
        {

            string speedupModeFlagFileName = Path.Combine(GetExecutingAssemblyDirectory(), StringTable.GetString10());
            // Nothing happens when the flag is absent, so repeated calls do no harm.
            if (File.Exists(speedupModeFlagFileName))
            {
                File.Delete(speedupModeFlagFileName);
                Log.Information("Method UnsetRenravelCyclesInSpeedupMode finished, speedUp flag file is deleted : " + speedupModeFlagFileName);
            }

        }
        /// <summary>
        /// Logs the current environment
        /// </summary>
        public static void LogEnvironment()
        {
            // Values are padded on the right to 60 characters, so shorter values gain trailing
            // spaces in the log.
            int PAD_VALUE = 60;
            Assembly entryAssembly = Assembly.GetEntryAssembly();

            Log.Information("################# Environment ####################");
            Log.Information("Entry assembly: " + entryAssembly?.FullName);
            Log.Information("Entry assembly path: " + entryAssembly?.Location);
            Log.Information("Exe Directory: " + GetExecutingAssemblyDirectory().PadRight(PAD_VALUE));
            // With no entry assembly, the null-conditional makes the whole expression null and the
            // line logs an empty value.
            Log.Information("Exe Version: " + entryAssembly?.GetName().Version.ToString().PadRight(PAD_VALUE));
            Log.Information("File Version: " + (entryAssembly == null ? null : FileVersionInfo.GetVersionInfo(entryAssembly.Location).ProductVersion));
            Log.Information("Current Directory: " + Environment.CurrentDirectory.PadRight(PAD_VALUE));
            Log.Information("Operating System: " + Environment.OSVersion.ToString().PadRight(PAD_VALUE));
            Log.Information("Product Name: " + RegistryUtilities.GetFriendlyOperatingSystemName().PadRight(PAD_VALUE));
            Log.Information("64 bit OS: " + Environment.Is64BitOperatingSystem.ToString().PadRight(PAD_VALUE));
            Log.Information(".NET CLR Version (Environment Variable): " + Environment.Version.ToString().PadRight(PAD_VALUE));
            Log.Information("Username: " + Environment.UserName.PadRight(PAD_VALUE));
            Log.Information("User Domain Name: " + Environment.UserDomainName.PadRight(PAD_VALUE));
            Log.Information("Thread Culture: " + Thread.CurrentThread.CurrentCulture.ToString().PadRight(PAD_VALUE));

            try
            {
                // Any failure creating the connection or reading its values is logged, and the
                // closing banner is still written.
                using (RenravelConnect renravel = new RenravelConnect())
                {
                    Log.Information("Probe ClientId: " + renravel.ClientId.PadRight(PAD_VALUE));
                    Log.Information("DAD Version: " + renravel.Version.PadRight(PAD_VALUE));
                }

            }
            catch (Exception exc)
            {
                Log.Error(exc, "Probe Client ID Failed");
            }

            Log.Information("################# Environment ####################");
        }
    }
}
