using System;
using System.Security;
using System.Security.Cryptography;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    /// Encrypts and decrypts with DPAPI for the current Windows user, using the credential store
    /// key as extra entropy. Data can only be decrypted by the same user with the same entropy.
    /// </summary>
    public static class PasswordEncryption
    {
        private static string _salt = String.Empty;

        public static SecureString Unprotect(string encryptedText)
        {
            var convertedSecureStr = new SecureString();
   
            if (!String.IsNullOrEmpty(encryptedText))
            {
                // Decrypting the password
                try
                {
                    // The salt is reloaded on every call, so Protect and Unprotect use the same
                    // entropy. A mismatch makes Unprotect throw, and the result is empty.
                    ReloadSalt();

                    byte[] encryptedData = Convert.FromBase64String(encryptedText);
                    // An empty salt passes null entropy. Both directions follow the same rule, so
                    // their entropy stays in step.
                    byte[] entropy = String.IsNullOrEmpty(_salt)
                        ?
                        null 
                        :
                        System.Text.Encoding.UTF8.GetBytes(_salt);

                    // A wrong user or wrong entropy throws here. The catch below logs it and
                    // leaves the result empty.
                    byte[] clearData = ProtectedData.Unprotect(encryptedData, entropy, DataProtectionScope.CurrentUser);

                    char[] passWordChars = System.Text.Encoding.UTF8.GetChars(clearData);
                    Array.Clear(clearData, 0, clearData.Length);

                    foreach (char c in passWordChars)
                    {
                        convertedSecureStr.AppendChar(c);
                    }

                    Array.Clear(passWordChars, 0, passWordChars.Length);
                }
                catch (Exception ex)
                {
                    Serilog.Log.Warning(ex, StringTable.GetString77());
                }
            }

            GC.Collect();

            // Never null. It is empty when the input is null or empty, or when decryption fails.
            return convertedSecureStr;

        }

        private static void ReloadSalt()
        {
            // _salt is cached 
            _salt = ProxyCredentialHandler.ReadKey();
   
            //Check in installation environment to avoid _salt is doubled: ex. _salt=#601B977Q##601B977Q#
            //AND/OR if user change manually password and KEY
            string saltHexString = RegistryUtilities.ComputeProductKeyHash();
            // Doubling the hash catches a key stored twice. For example, hash "AB" makes "ABAB".
            string salt = saltHexString + saltHexString; 
            
            // _salt = doubled -> _salt
            if (_salt.Equals(salt)) 
            {
                _salt = saltHexString;
            }
            //_salt  = #601B977Q##601B977Q# -> _salt = #601B977Q#
            else if (_salt.Contains(saltHexString)) 
            {
                // Replaces every occurrence of the hash, not just the repeated one.
                _salt = _salt.Replace(saltHexString, StringTable.GetString78());
            }
            else
            {
                //This case means: Salt is different from password.
                Serilog.Log.Debug(StringTable.GetString79());
            } 
            GC.Collect();
        }

        public static string Protect(SecureString clearText)
        {   
            string encryptString = String.Empty;
            IntPtr ptr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(clearText);

            // A BSTR holds UTF-16, two bytes per char. A 5-char password gives 10 bytes, read from
            // the first char onward.
            int clearTextLength = clearText.Length * 2; //Unicode takes 2 times the size of ascii 
            byte[] clearTextByteArray = new byte[clearTextLength];          

            for (int i = 0; i < clearTextLength; i++)
            {
                //Read Length bytes from native string to Byte array, not from Byte to Byte.
                //Same value of 'i' will get different results when reading from Byte and Unicode array
                clearTextByteArray[i] = System.Runtime.InteropServices.Marshal.ReadByte(ptr, i);          
            }

            // Frees and zeroes the native copy before any step that can throw.
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptr);

            try
            {
				ReloadSalt();
				
                //Use Salt for encrypting
                byte[] encryptSalt = String.IsNullOrEmpty(_salt) ? null : System.Text.Encoding.UTF8.GetBytes(_salt);
                // encrypting routine uses Unicode array
                char[] clearTextUniCharArray = System.Text.Encoding.Unicode.GetChars(clearTextByteArray);
                //Clear parameter used for file encoding or encryption
                Array.Clear(clearTextByteArray, 0, clearTextByteArray.Length); 
                //Convert to UTF8 encoding
                byte[] utf8ClearTxtByteArray = System.Text.Encoding.UTF8.GetBytes(clearTextUniCharArray);        

                byte[] encryptData = ProtectedData.Protect(utf8ClearTxtByteArray, 
                                                           encryptSalt, 
                                                           DataProtectionScope.CurrentUser);
                Array.Clear(clearTextUniCharArray, 0, clearTextUniCharArray.Length);
                
                encryptString = Convert.ToBase64String(encryptData);
            }
            catch (Exception ex)
            {
                // Caller should check that the resultant string is not empty.
                Serilog.Log.Warning(ex, StringTable.GetString80());
            }

            GC.Collect();
            // Empty string on failure, so callers must check for it.
            return encryptString;
        }
    }
}
