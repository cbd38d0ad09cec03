using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DownloadBrick.SharedCode
{
    /// <summary>
    /// SHA-256 of a file, as used by the bundled DLL check
    /// </summary>
    public static class GenerateSha256FromFile
    {
        /// <summary>
        /// Computes the SHA-256 of the file's bytes
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns>the hash as lowercase hex</returns>
        public static string GenerateSha256(string path)
        {
            using (var stream = File.OpenRead(path))
            using (var sha256 = SHA256.Create())
            {
                var sb = new StringBuilder();
                foreach (var b in sha256.ComputeHash(stream))
                {
                    sb.Append(b.ToString("x2"));
                }

                return sb.ToString();
            }
        }
    }
}
