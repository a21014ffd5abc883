using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Aras.Utils
{
	#region EasyFileInfo
	/// <summary>
	/// This class contains some easy static function to obtain file information.
	/// </summary>
	public static class EasyFileInfo
    {
        /// <summary>
        /// This function return the MD5 checksum of the provided file.
        /// </summary>
        /// <param name="fileName">Make sure to pass the full path of the file.</param>
        /// <returns>It can throw ArgumentException.</returns>
        public static string GetFileChecksum(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            if (!File.Exists(fi.FullName))
            {
                throw new ArgumentException("The spcecified file doesn't exist.", "fileName");
            }

            // A directory path already fails the File.Exists check above, so this branch is a
            // second guard.
            if (Directory.Exists(fi.FullName))
            {
                throw new ArgumentException("The specified path is a directory and not a file.", "fileName");
            }

            // The hash is returned as uppercase hex, two characters per byte, 32 in all for MD5.
            MD5 md5Obj = MD5.Create();
            byte[] hash;

            using (FileStream inFileStream = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BufferedStream inBufferedStream = new BufferedStream(inFileStream, 0x8000))
                {
                    hash = md5Obj.ComputeHash(inBufferedStream);
                }
            }

            StringBuilder sb = new StringBuilder(hash.Length);
            for (int i = 0; i < hash.Length; i++)
            {
                // The high nibble goes first, e.g. byte 0x3F gives "3F".
                byte firstHalf = (byte)((hash[i] & 0xF0) >> 4);
                byte secondHalf = (byte)(hash[i] & 0x0F);
                if (firstHalf < 10)
                {
                    sb.Append((char)('0' + firstHalf));
                }
                else
                {
                    // if 10 it needs to be added to A=65
                    sb.Append((char)('A' + (firstHalf - 10)));
                }

                if (secondHalf < 10)
                {
                    sb.Append((char)('0' + secondHalf));
                }
                else
                {
                    // if 10 it needs to be added to A=65
                    sb.Append((char)('A' + (secondHalf - 10)));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// This function return the file size in bytes.
        /// </summary>
        /// <param name="fileName">Make sure to pass the full path of the file.</param>
        /// <returns>It can throw ArgumentException.</returns>
        public static long GetFileSize(string fileName)
        {
            // The length returned is read from the file system at call time.
            FileInfo fi = new FileInfo(fileName);
            if (!File.Exists(fi.FullName))
            {
                throw new ArgumentException("The spcecified file doesn't exist.", "fileName");
            }

            if (Directory.Exists(fi.FullName))
            {
                throw new ArgumentException("The specified path is a directory and not a file.", "fileName");
            }

            return fi.Length;
        }
    }
	#endregion
}
