/*
 * Checks that a proxy key and a generated key come back as saved, that the proxy key falls back to
 * the in-memory user and password when nothing is saved, and that a protected password opens only
 * while the same key stays saved. xUnit builds a new instance for each test, so the store folder
 * is snapshotted before every test and Dispose undoes what the test changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using JaldeMex.SoftwareUpdate;
using Microsoft.Win32;
using Xunit;

namespace RenravelBrick.Tests
{
    /// <summary>
    /// The proxy key store and password protection, over the credential store that the package calls.
    /// Each test puts the store, the in-memory user and the ProductId back as they were.
    /// </summary>
    public class CredentialTests : IDisposable
    {
        // Where the credential store stand-in keeps its entries.
        private static readonly string Store = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".credstore");

        /// <summary>
        /// Maps each file path in the store folder to its bytes at construction; with no folder the
        /// map is empty, so Dispose later deletes every file the test created.
        /// </summary>
        private readonly Dictionary<string, byte[]> _entries = Directory.Exists(Store)
            ? Directory.GetFiles(Store).ToDictionary(f => f, File.ReadAllBytes)
            : new Dictionary<string, byte[]>();

        private readonly RegistryValues _productId = new RegistryValues(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductId");

        public void Dispose()
        {
            // Clears the in-memory values, such as the random Target set by the fallback test, so
            // the next test does not start with them.
            ProxyCredentialHandler.Target = null;
            ProxyCredentialHandler.UserName = null;
            ProxyCredentialHandler.Password = null;
            // Files present now but not in the snapshot were made by the test and are removed; a
            // missing folder gives an empty array and the loop does nothing.
            foreach (var file in Directory.Exists(Store) ? Directory.GetFiles(Store) : new string[0])
            {
                if (!_entries.ContainsKey(file))
                {
                    File.Delete(file);
                }
            }

            foreach (var entry in _entries)
            {
                // Writing back every snapshotted file restores entries the test overwrote as well
                // as entries it deleted.
                File.WriteAllBytes(entry.Key, entry.Value);
            }

            _productId.Dispose();
        }

        private static SecureString Secure(string text) => new NetworkCredential(string.Empty, text).SecurePassword;

        private static string Plain(SecureString secure) => new NetworkCredential(string.Empty, secure).Password;

        [Fact]
        public void ProxyKeyIsSavedAndReadBack()
        {
            ProxyCredentialHandler.Save("proxy", "key 1");
            // With the in-memory user name cleared, the expected key can only come from the saved
            // entry, which is also why IsPasswordSaved is expected to be true.
            ProxyCredentialHandler.UserName = null;

            Assert.Equal("key 1", ProxyCredentialHandler.ReadKey());
            Assert.True(ProxyCredentialHandler.IsPasswordSaved);
        }

        [Fact]
        public void ProxyKeyFallsBackToTheUserInMemory()
        {
            // A random target has no saved entry, so with no user ReadKey is expected to give an
            // empty string; once a user and password are set in memory, ReadKey returns that
            // password.
            ProxyCredentialHandler.Target = "RenravelBrick.Tests " + Guid.NewGuid();
            ProxyCredentialHandler.UserName = null;
            Assert.Equal(string.Empty, ProxyCredentialHandler.ReadKey());
            Assert.False(ProxyCredentialHandler.IsPasswordSaved);

            ProxyCredentialHandler.UserName = "proxy";
            ProxyCredentialHandler.Password = Secure("in memory");
            Assert.Equal("in memory", ProxyCredentialHandler.ReadKey());
        }

        [Fact]
        public void GeneratedKeyIsSavedAndReadBack()
        {
            GenerateKey.Save("generated", "key 2");
            Assert.Equal("key 2", GenerateKey.ReadKey());
        }

        [Fact]
        public void PasswordRoundTripsOnlyUnderTheKeyItWasProtectedWith()
        {
            _productId.Set("ProductId", new byte[] { 9, 8, 7, 6 }, RegistryValueKind.Binary);
            ProxyCredentialHandler.Save("proxy", "key A");

            var protectedText = PasswordEncryption.Protect(Secure("p@ss wörd"));
            Assert.NotEqual(string.Empty, protectedText);
            Assert.Equal("p@ss wörd", Plain(PasswordEncryption.Unprotect(protectedText)));

            ProxyCredentialHandler.Save("proxy", "key B");
            // After key B replaces key A, the text protected under key A no longer opens, and
            // Unprotect gives an empty SecureString instead of throwing.
            Assert.Equal(0, PasswordEncryption.Unprotect(protectedText).Length);

            // Drops the first 64 characters of the product key string read from the registry and
            // saves the rest twice over as the key; a protect and unprotect round trip must still
            // work under it.
            var hash = RegistryUtilities.ReadProductKeyFromRegistry(false).Substring(64);
            ProxyCredentialHandler.Save("proxy", hash + hash);
            Assert.Equal("doubled", Plain(PasswordEncryption.Unprotect(PasswordEncryption.Protect(Secure("doubled")))));

            // Null and empty input both give an empty SecureString.
            Assert.Equal(0, PasswordEncryption.Unprotect(null).Length);
            Assert.Equal(0, PasswordEncryption.Unprotect(string.Empty).Length);
        }
    }
}
