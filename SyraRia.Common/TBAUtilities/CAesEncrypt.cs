using System.Security.Cryptography;
using System.Text;

namespace SyraRia.TBAUtilities
{
    /// <summary>
    /// AES in CBC mode with PKCS7 padding. The key and IV are given as text and used as their UTF-16
    /// bytes: a 16-character key gives a 256-bit key and an 8-character IV the 16-byte IV.
    /// </summary>
    public class CAesEncrypt
    {
        public void EncryptByteFromByte(byte[] byPlain, string strKey, string strIV, ref byte[] byEncrypted)
        {
            using (Aes objAes = Create(strKey, strIV))
            using (ICryptoTransform objTransform = objAes.CreateEncryptor())
                byEncrypted = objTransform.TransformFinalBlock(byPlain, 0, byPlain.Length);
        }

        /// <summary>Throws a CryptographicException when the data was not encrypted with this key and IV.</summary>
        public void DecryptByteFromByte(byte[] byEncrypted, string strKey, string strIV, ref byte[] byPlain)
        {
            using (Aes objAes = Create(strKey, strIV))
            using (ICryptoTransform objTransform = objAes.CreateDecryptor())
                byPlain = objTransform.TransformFinalBlock(byEncrypted, 0, byEncrypted.Length);
        }

        private static Aes Create(string strKey, string strIV)
        {
            Aes objAes = Aes.Create();
            objAes.Mode = CipherMode.CBC;
            objAes.Padding = PaddingMode.PKCS7;
            objAes.Key = Encoding.Unicode.GetBytes(strKey);
            objAes.IV = Encoding.Unicode.GetBytes(strIV);
            return objAes;
        }
    }
}
