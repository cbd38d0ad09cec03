/*
 * Gzip-compresses a file to a hidden destination that grants the current Windows user full
 * control, and decompresses a gzip file back to a plain file. CompressFile returns silently when
 * the source is missing and lets I/O and permission errors propagate. DecompressFile catches every
 * exception, logs it through Serilog and reports the outcome as a boolean.
 */
using System.IO;
using System.IO.Compression;
using System.Security.AccessControl;
using System.Security.Principal;
using Serilog;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    ///  Name space for file compression and decompression of files
    /// </summary>
    public static class FileCompression
    {
        /// <summary>
        ///  Method to compress file
        /// </summary>
        /// <param name="sourcePath">source file path</param>
        /// <param name="destinationPath">destination file path</param>
        public static void CompressFile(string sourcePath, string destinationPath)
        {
            if (!File.Exists(sourcePath))
            {
                return;
            }

            FileSecurity destinationSecurity;

            using (FileStream originalFileStream = File.OpenRead(sourcePath))
            {
                // File.Create fails on a hidden file, so the hidden attribute left by an earlier
                // compression is cleared first; the file is then truncated and rewritten.
                if (File.Exists(destinationPath))
                {
                    File.SetAttributes(destinationPath, File.GetAttributes(destinationPath) & ~FileAttributes.Hidden);
                }

                using (FileStream compressedFileStream = File.Create(destinationPath))
                {
                    // Disposing the GZipStream before the file stream writes the final compressed
                    // block and the gzip footer into the destination.
                    using (GZipStream compressionStream = new GZipStream(compressedFileStream, CompressionMode.Compress))
                    {
                        originalFileStream.CopyTo(compressionStream);
                    }
                }
            }

            // Runs after the using blocks have closed both streams, so the ACL and attribute
            // changes apply to the finished file.
            destinationSecurity = File.GetAccessControl(destinationPath);
            System.Security.Principal.SecurityIdentifier sid = WindowsIdentity.GetCurrent().User;

            destinationSecurity.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.FullControl, AccessControlType.Allow));
            File.SetAccessControl(destinationPath, destinationSecurity);

            // Hidden is set last; the next call to this method clears it again before rewriting.
            File.SetAttributes(destinationPath, File.GetAttributes(destinationPath) | FileAttributes.Hidden);
        }

        /// <summary>
        ///  Method to decompress file
        /// </summary>
        /// <param name="sourcePath">source file path</param>
        /// <param name="destinationPath">destination file path</param>
        /// <returns>success or failure</returns>
        public static bool DecompressFile(string sourcePath, string destinationPath)
        {
            bool retMethod = false;
            try
            {
                if (!File.Exists(sourcePath))
                {
                    // A missing source yields false without logging.
                    return retMethod;
                }

                using (FileStream sourceFileStream = File.OpenRead(sourcePath))
                {
                    sourceFileStream.SetAccessControl(new FileSecurity(sourcePath, AccessControlSections.Access));

                    // FileMode.Create truncates an existing destination; FileShare.ReadWrite lets
                    // other handles read or write it while decompression runs.
                    using (FileStream destinationFileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    {
                        destinationFileStream.SetAccessControl(new FileSecurity(destinationPath, AccessControlSections.Access));

                        using (GZipStream decompressionStream = new GZipStream(sourceFileStream, CompressionMode.Decompress))
                        {
                            decompressionStream.CopyTo(destinationFileStream);
                            // Only reached after the whole stream was copied; a corrupt gzip
                            // source throws inside CopyTo and ends in the catch, which returns
                            // false.
                            retMethod = true;
                        }
                    }
                }
            }
            catch (System.Exception exe)
            {
                Log.Error(exe, "Error in file decompression");
                retMethod = false;
            }

            return retMethod;
        }
    }
}
