/*
 * Reads a whole file into a byte array, and appends a byte array to a file.
 */
using System.IO;

namespace Utilities
{
    public sealed class FileAccessUtils
    {
        public static byte[] GetFileAsByteArray(string filePath)
        {
            return File.ReadAllBytes(filePath);
        }

        public static void AppendByteArrayToFile(string filePath, byte[] bytes)
        {
            // FileMode.Append creates the file when it is missing and writes after any existing
            // bytes.
            using (FileStream fs = new FileStream(filePath, FileMode.Append, FileAccess.Write))
            {
                fs.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
