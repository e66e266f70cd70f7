using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SyraRia.TBAUtilities;

namespace SyraRia.URLupdater
{
    /// <summary>
    /// Encrypts the data the purchase panel sends to the store. The key is shared with the store
    /// and is not part of the product's tree, so it is a setting: SYRARIA_STORE_KEY, else the
    /// value StoreKey under HKLM\Software\SyraRia, as Base64 of a 16, 24 or 32 byte AES key.
    /// </summary>
    public static class RijndaelSimple
    {
        /// <summary>
        /// AES-CBC (PKCS7) of the UTF-8 text under a fresh random IV; the result is the IV followed
        /// by the cipher text in URL-safe Base64 ('-' and '_', no padding), fit for a query string.
        /// </summary>
        public static string Encrypt(string plainText)
        {
            string setting = Environment.GetEnvironmentVariable("SYRARIA_STORE_KEY");
            if (string.IsNullOrEmpty(setting))
                setting = new CRegistryServices().GetValue((int)CRegistryServices.REGHIVES.HKLM, CRegistryServices.ProductKey, "StoreKey");
            if (string.IsNullOrEmpty(setting))
                throw new InvalidOperationException("The store key is not set (SYRARIA_STORE_KEY or StoreKey under HKLM\\Software\\SyraRia)");
            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(setting);
                aes.GenerateIV();
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                }
            }
        }
    }
}
