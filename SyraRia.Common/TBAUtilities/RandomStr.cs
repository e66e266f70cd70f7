using System;
using System.Security.Cryptography;
using System.Text;

namespace SyraRia.TBAUtilities
{
    /// <summary>Cryptographically random strings, e.g. the per-identify AES key and IV.</summary>
    public class RandomStr
    {
        private const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        private const string Digits = "0123456789";

        /// <summary>A random string of iLength characters drawn only from letters and/or digits.</summary>
        public string GetRndStrOnlyFor(int iLength, bool bLetters, bool bDigits)
        {
            string chars = (bLetters ? Letters : "") + (bDigits ? Digits : "");
            if (chars.Length == 0)
                throw new ArgumentException("No character class chosen");
            // Bytes at or above the last whole multiple of the alphabet are drawn again, so every
            // character is equally likely.
            int limit = 256 - 256 % chars.Length;
            StringBuilder result = new StringBuilder(iLength);
            byte[] one = new byte[1];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                while (result.Length < iLength)
                {
                    rng.GetBytes(one);
                    if (one[0] < limit)
                        result.Append(chars[one[0] % chars.Length]);
                }
            }
            return result.ToString();
        }
    }
}
