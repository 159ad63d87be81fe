/*
 * Encrypts a DataContract-serialized object with AES under a key and IV derived from fixed seeds,
 * and decrypts it again. Both values are rebuilt the same way in every run, so text written by one
 * run can be read by another.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace alroVel.IO
{
    /// <summary>
    /// Keeps an object in stored files as encrypted base64 text.
    /// </summary>
    public static class dravivioSaveCryptor
    {
        private static readonly byte[] Key = Derive("dravivio.save.key", 32);
        private static readonly byte[] IV = Derive("dravivio.save.iv", 16);

        /// <summary>
        /// SHA-256 gives 32 bytes; Array.Resize keeps all of them for the key and truncates to the
        /// first 16 for the IV.
        /// </summary>
        private static byte[] Derive(string seed, int length)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(seed));
                Array.Resize(ref hash, length);
                return hash;
            }
        }

        public static string EncryptObject<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                using (var aes = Aes.Create())
                using (var cs = new CryptoStream(ms, aes.CreateEncryptor(Key, IV), CryptoStreamMode.Write))
                    new DataContractSerializer(typeof(T)).WriteObject(cs, obj);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>The object, or default when the text cannot be decrypted or read.</summary>
        public static T DecryptObject<T>(string text)
        {
            try
            {
                // Bad base64, padding errors and data of another type all end in the catch.
                using (var aes = Aes.Create())
                using (var cs = new CryptoStream(new MemoryStream(Convert.FromBase64String(text)), aes.CreateDecryptor(Key, IV), CryptoStreamMode.Read))
                    return (T)new DataContractSerializer(typeof(T)).ReadObject(cs);
            }
            catch (Exception)
            {
                // Callers cannot tell a failed read from a stored default value.
                return default(T);
            }
        }
    }
}
