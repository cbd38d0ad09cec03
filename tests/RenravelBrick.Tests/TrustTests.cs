/*
 * Checks VerifySignedFile and the DLL integrity check against real files. For signing, a copy of
 * the assembly that holds Global is signed with a self-signed certificate made by the external
 * openssl and osslsigncode programs, both of which must be found by Process.Start. Each instance
 * works in its own temporary folder, made in the constructor and deleted in Dispose, and Run uses
 * that folder as its working directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using JaldeMex.SoftwareUpdate;
using Xunit;

namespace RenravelBrick.Tests
{
    public class TrustTests : IDisposable
    {
        /// <summary>
        /// The Guid gives each instance, and xUnit makes one per test, a folder no other test
        /// shares.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "RenravelBrick.Tests." + Guid.NewGuid());

        public TrustTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private void Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = _folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                // Standard output is read asynchronously while standard error is read
                // synchronously, so the child never blocks on a full pipe while the other one is
                // being drained.
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                // A nonzero exit fails the test and puts both outputs in the message.
                Assert.True(process.ExitCode == 0, program + ": " + output.Result + error);
            }
        }

        [Fact]
        public void SignedLibraryIsTrustedAndUnsignedOrForeignFilesAreNot()
        {
            var unsigned = Path.Combine(_folder, "unsigned.dll");
            var signed = Path.Combine(_folder, "signed.dll");
            var text = Path.Combine(_folder, "notes.txt");
            File.Copy(typeof(Global).Assembly.Location, unsigned);
            File.WriteAllText(text, "not a PE image");
            // -nodes leaves the private key unencrypted, so osslsigncode can read it without a
            // passphrase.
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 30 -subj /CN=RenravelBrick.Tests");
            Run("osslsigncode", "sign -certs cert.pem -key key.pem -in unsigned.dll -out signed.dll");

            Assert.Equal(TrustResults.Success, VerifySignedFile.GetTrustResult(signed, false));
            Assert.Equal("CN=RenravelBrick.Tests", VerifySignedFile.GetX509Certificate(signed).Subject);
            Assert.Equal(TrustResults.FileNotSigned, VerifySignedFile.GetTrustResult(unsigned, true));
            // A file that is not a PE image gives SubjectFormUnknown rather than FileNotSigned.
            Assert.Equal(TrustResults.SubjectFormUnknown, VerifySignedFile.GetTrustResult(text, true));
            Assert.ThrowsAny<CryptographicException>(() => VerifySignedFile.GetX509Certificate(unsigned));
        }

        [Fact]
        public void IntegrityCheckReportsTheFirstMissingWhitelistedLibrary()
        {
            // The check is expected to return exactly one entry, equal to that StringTable string.
            Assert.Equal(new[] { StringTable.GetString203() }, IntegrityCheckForUsedDlls.DllIntegrityCheck());
        }
    }
}
