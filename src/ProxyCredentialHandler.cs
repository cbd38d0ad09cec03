using System;
using System.Net;
using System.Reflection;
using System.Security;
using System.Threading;
using AdysTech.CredentialManager; //Manager or handler for credentials
using Serilog;

namespace JaldeMex.SoftwareUpdate	
{
    /// <summary>
    /// Static state shared by the whole process: one user name, password, target and saved flag.
    /// </summary>
    public static class ProxyCredentialHandler
    {
        private static string _username;
        private static SecureString _password;
        private static bool _saved;
        private static string _target = String.Empty;

        public static string UserName
        {
            get => _username;
            set => _username = value;
        }
        public static SecureString Password
        {
            get => _password;
            set => _password = value;
        }

        // Use credential manager (Keep in Mind: cleanup at refresh or uninstall) 
        public static string ReadKey()
        {
            string key = string.Empty;
            // IsPasswordSaved reads true after a ReadKey call only when a key was found.
            SetPasswordSaved(false);
            //try more times if it doesn't works: maybe credential is locked from another instance.
            const int Attempts = 10;
            // Up to 10 tries with 200 ms between failures, about 2 s at worst. A success breaks
            // out before the sleep.
            for (int i = 0; i < Attempts; i++)
            {  
                try
                {
                    //New implementation with Credential Manager
                    NetworkCredential result = CredentialManager.GetCredentials(GetTarget(), CredentialType.Generic);
                    {
                        if (result != null)
                        {
                            Log.Information(StringTable.GetString2());
                            key = result.Password;
                        }
                        else
                        {
                            // if a remote environment doesn't have the credential stored but the it is in the in-memory SecureString... 
                            if (!String.IsNullOrEmpty(UserName))
                            {
                                key = new NetworkCredential(UserName, Password).Password;
                            }
                            else
                            {
                                Log.Error(StringTable.GetString3(), i + 1);
                            }
                        }
                    }

                    // An empty password counts as a failure and is retried.
                    if (!String.IsNullOrEmpty(key))
                    {
                        SetPasswordSaved(true);
                        break;
                    }
                }
                catch (CredentialAPIException ex)
                {
                    Log.Error(ex, StringTable.GetString4()); 
                }
                //Add a wait period in case of multiple instance use the credential.
                Thread.Sleep(200);
            }
            // Empty string when every attempt fails.
            return key; 
        }

        public static bool IsPasswordSaved
        {
            //Raise this flag when salt is saved successful.
            //Value is usefull to selete if salt should be stored in headless responseFile
            get => _saved;
        }
        private static void SetPasswordSaved(bool value)
        {
            _saved = value;
        }
        
        public static void Save(string username, string password)
        {
            // Store salt credentials...to be kept for 'silence' operation 
            SetPasswordSaved(false);
            for (int i = 0; i < 10; i++)   
            {
                try
                {
                    //New implementation with Credential Manager
                    UserName = username;
                    // The in-memory name and password are set before the store call. That way the
                    // ReadKey fallback still works when saving fails.
                    Password = new NetworkCredential(username, password).SecurePassword; //Secure string are stored with the object
                    NetworkCredential proxyCredential = new NetworkCredential(UserName, Password); 
                    CredentialManager.SaveCredentials(GetTarget(), proxyCredential, CredentialType.Generic, false);
               }
                catch (Exception ex)
                {
                    Log.Error(ex, StringTable.GetString5(), i + 1);
                    Thread.Sleep(200);
                    continue;
                }
                SetPasswordSaved(true);
                Log.Information(StringTable.GetString6());
                return;
            }
        }

        /// <summary>
        /// The software target of the password credential
        /// </summary>
        public static string Target
        {
            get
            {
                if (String.IsNullOrEmpty(_target))
                {
                    // Resolved once and cached. Set Target before first use to use another name.
                    _target = Assembly.GetCallingAssembly().GetName().Name;
                }
                return _target;
            }
            // Setting null or empty falls back to the assembly name on the next read.
            set => _target = value; //This is from the caller for remote scenario 
        }

        private static string GetTarget()
        {
            return Target;
        }
    }
}
