/*
 * Saves a password as a generic Windows credential and reads it back, with both calls using a
 * target named after the calling assembly.
 */
using System;
using System.Reflection;
using AdysTech.CredentialManager;
using System.Net;

namespace JaldeMex.SoftwareUpdate
{
    public static class GenerateKey
    {
        public static string ReadKey()
        {
            NetworkCredential cred = CredentialManager.GetCredentials(GetCreds(), CredentialType.Generic);
            if (cred != null)
            {
                return cred.Password;
            }
            // If no credential is stored, this returns an empty string rather than null.
            return String.Empty;

        }

        public static void Save(string username, string password)
        {
            // The username is stored too, but ReadKey returns only the password.
            CredentialManager.SaveCredentials(GetCreds(), new NetworkCredential(username, password), CredentialType.Generic);
        }

        private static string GetCreds()
        {
            var callingName = Assembly.GetCallingAssembly().GetName();
            return callingName.Name;
        }

    }
}
