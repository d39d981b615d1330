/*
 * Hashes a string's UTF-8 bytes with MD5 and returns the digest as 32 uppercase hex characters.
 */
using System.Security.Cryptography;
using System.Text;

namespace Core.Helpers.Util
{
    public static class Md5Hash
    {
        public static string GetMd5Hash(string str)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                StringBuilder sBuilder = new StringBuilder();

                foreach (byte t in md5Hash.ComputeHash(Encoding.UTF8.GetBytes(str)))
                {
                    sBuilder.Append(t.ToString("X2"));
                }

                return sBuilder.ToString();
            }
        }
    }
}
