using System;
using System.IO;
using System.Security.Cryptography;

namespace FileInspectionLibrary
{
    /// <summary>
    /// The storage format of DistSettings.xml: the file's bytes encrypted with AES (key and IV
    /// size from the algorithm's defaults, key derived from a fixed passphrase and salt), a random
    /// IV before the cipher text, all written as base64 text. A file that still starts with '&lt;'
    /// is plain XML.
    /// </summary>
    public class EncryptDecrypt
    {
        private const string Passphrase = "FileInspection.DistSettings";
        private static readonly byte[] Salt = { 0x46, 0x49, 0x44, 0x53, 0x65, 0x74, 0x74, 0x69, 0x6E, 0x67, 0x73, 0x2E, 0x78, 0x6D, 0x6C, 0x31 };
        private const int Iterations = 10000;

        /// <summary>
        /// Encrypts the file in place; a file that is already encrypted is left as it is.
        /// </summary>
        public void SetEncryptSchedular(string filePath)
        {
            if (!IsPlainXml(filePath))
                return;
            byte[] plain = File.ReadAllBytes(filePath);
            using (Aes aes = CreateAes())
            {
                aes.GenerateIV();
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(plain, 0, plain.Length);
                    }
                    File.WriteAllText(filePath, Convert.ToBase64String(output.ToArray()));
                }
            }
        }

        /// <summary>
        /// Decrypts the file in place; a file that is still plain XML is left as it is.
        /// </summary>
        public void SetDecryptSchedular(string filePath)
        {
            if (IsPlainXml(filePath))
                return;
            byte[] stored = Convert.FromBase64String(File.ReadAllText(filePath).Trim());
            using (Aes aes = CreateAes())
            {
                int ivLength = aes.BlockSize / 8;
                byte[] iv = new byte[ivLength];
                Array.Copy(stored, iv, ivLength);
                aes.IV = iv;
                using (MemoryStream output = new MemoryStream())
                {
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(stored, ivLength, stored.Length - ivLength);
                    }
                    File.WriteAllBytes(filePath, output.ToArray());
                }
            }
        }

        private static bool IsPlainXml(string filePath)
        {
            return File.ReadAllText(filePath).TrimStart('\uFEFF', ' ', '\t', '\r', '\n').StartsWith("<");
        }

        private static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(Passphrase, Salt, Iterations))
            {
                aes.Key = keyBytes.GetBytes(32);
            }
            return aes;
        }
    }
}
