/*
 * Makes a salted SHA-256 check value for saved text, so a stored value can be compared with one
 * computed again.
 */
using System.Security.Cryptography;
using System.Text;

namespace alroVel.IO
{
    public static class dravivioSaveCheckValidator
    {
        private const string Salt = "dravivio.alroVel.save";

        /// <summary>Hex SHA-256 of the salted text.</summary>
        public static string GetSaveHash(string text)
        {
            // Always 64 lower-case hex characters, two per hash byte; the same text always gives
            // the same value.
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Salt + text));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
