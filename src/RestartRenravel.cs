/*
 * Relaunches the running executable with new arguments. It starts a hidden cmd.exe that waits
 * before starting the entry assembly again, then shuts the WPF application down, which gives the
 * old instance time to exit first.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using Serilog;

namespace JaldeMex.SoftwareUpdate
{
    public static class RestartRenravel
    {
        /// <summary>
        ///     Restarts the renravel with arguments.
        /// </summary>
        /// <param name="commandLineArgument">The command line argument.</param>
        public static void RestartRenravelWithArguments(string commandLineArgument)
        {
            //Close the application, and restart it
            var arguments = "/C CHOICE /C Y /N /D Y /T 2 & "
                            + "START \"\" \"" + Assembly.GetEntryAssembly().Location + "\" "
                            + " " + EscapeCommandArgument(commandLineArgument);

            // In the command built above, CHOICE with /D Y /T 2 waits two seconds and picks Y
            // without input. The empty "" is START's window title, which stops START from reading
            // the quoted path as a title.
            var procStartInfo = new ProcessStartInfo
            {
                Arguments = arguments,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                FileName = "cmd.exe"
            };

            Log.Information("Restart RENRAVEL with the command line " + commandLineArgument);
            Process.Start(procStartInfo);
            Application.Current.Shutdown(0);
        }

        /// <summary>
        /// Puts a caret before &amp; | &lt; &gt; ^ outside double quotes so cmd treats them
        /// literally; each quote toggles that state. Example: a&amp;"b&amp;c" becomes
        /// a^&amp;"b&amp;c". Null or empty input is returned unchanged.
        /// </summary>
        private static string EscapeCommandArgument(string argument)
        {
            if (string.IsNullOrEmpty(argument))
                return argument;

            var builder = new StringBuilder(argument.Length);
            var inQuotes = false;
            foreach (var character in argument)
            {
                if (character == '"')
                    inQuotes = !inQuotes;
                else if (!inQuotes && "&|<>^".IndexOf(character) >= 0)
                    builder.Append('^');
                builder.Append(character);
            }

            return builder.ToString();
        }
    }
}
