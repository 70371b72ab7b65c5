using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace Melnovia
{
    /// <summary>
    /// Save text helpers: deflate + base64 to keep the save small and text-safe, and a salted
    /// SHA-256 hash to detect edited files.
    /// </summary>
    public static class SerializationHelper
    {
        public static string Hash(string data, string salt)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(data + salt));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public static string SyncZip(string data)
        {
            using (var output = new MemoryStream())
            {
                using (var deflate = new DeflateStream(output, CompressionMode.Compress))
                {
                    var bytes = Encoding.UTF8.GetBytes(data);
                    deflate.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Coroutine form of SyncZip: hands the zipped text to done.
        /// </summary>
        public static IEnumerator Zip(string data, Action<string> done)
        {
            done(SyncZip(data));
            yield break;
        }

        public static string Unzip(string zipped)
        {
            using (var input = new MemoryStream(Convert.FromBase64String(zipped)))
            using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
            using (var reader = new StreamReader(deflate, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
