/*
 * Checks that RijndaelSimple.Encrypt produces URL-safe base64 of a 16-byte IV followed by AES
 * ciphertext under the 32-byte key read from SYRARIA_STORE_KEY. The test decrypts the output with
 * the same key, and then expects Encrypt to refuse to run once the variable is cleared.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using SyraRia.URLupdater;
using Xunit;

namespace SyraRia.Tests
{
    public class URLupdaterTests
    {
        [Fact]
        public void StoreDataIsUrlSafeAesUnderTheSetKey()
        {
            byte[] key = new byte[32];
            // A random 32-byte key gives AES-256.
            RandomNumberGenerator.Create().GetBytes(key);
            Environment.SetEnvironmentVariable("SYRARIA_STORE_KEY", Convert.ToBase64String(key));
            try
            {
                string text = "s;SyraRia Premium;0409";
                string data = RijndaelSimple.Encrypt(text);
                Assert.Matches(new Regex("^[A-Za-z0-9_-]+$"), data);
                string base64 = data.Replace('-', '+').Replace('_', '/');
                // The URL-safe characters are mapped back and the '=' padding is restored, so a
                // 22-character string gets (4 - 22 % 4) % 4 = 2 '=' signs.
                byte[] bytes = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    // The first 16 bytes are the IV and the rest is the ciphertext.
                    aes.IV = bytes.Take(16).ToArray();
                    byte[] plain = aes.CreateDecryptor().TransformFinalBlock(bytes, 16, bytes.Length - 16);
                    Assert.Equal(text, Encoding.UTF8.GetString(plain));
                }

                Environment.SetEnvironmentVariable("SYRARIA_STORE_KEY", null);
                Assert.Throws<InvalidOperationException>(() => RijndaelSimple.Encrypt(text));
            }
            finally
            {
                // Clearing the variable in finally stops the key from leaking into other tests in
                // the process.
                Environment.SetEnvironmentVariable("SYRARIA_STORE_KEY", null);
            }
        }
    }
}
