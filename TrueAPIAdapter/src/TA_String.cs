/*
 * Holds text as one sbyte per character and converts between it, string and sbyte[]. Converting to
 * sbyte[] returns the stored array itself, but a null or empty value gives a new one-element zero
 * array instead.
 */
namespace TrueAPIAdapter
{
    public class TA_String
    {
        protected sbyte[] m_TA_String;

        public TA_String(string ta_String)
        {
            this.m_TA_String = new sbyte[ta_String.Length];
            for (int i = 0; i < ta_String.Length; i++)
            {
                // Only the low 8 bits of each char are kept.
                this.m_TA_String[i] = (sbyte)ta_String[i];
            }
        }
        public TA_String(TA_String ta_String)
        {
            // Goes through the sbyte[] conversion, so it shares the source's array, or holds a
            // one-element zero array when the source is empty.
            this.m_TA_String = (sbyte[])ta_String;
        }
        public TA_String(sbyte[] ta_String)
        {
            this.m_TA_String = ta_String;
        }

        public static implicit operator sbyte[](TA_String ta_String)
        {
            sbyte[] ret;

            if ((object)ta_String == null)
            {
                // Null and empty both give one zero element, so this conversion never returns null
                // or a zero-length array.
                ret = new sbyte[1];
            }
            else if (ta_String.m_TA_String.Length == 0)
            {
                ret = new sbyte[1];
            }
            else
            {
                ret = ta_String.m_TA_String;
            }

            return ret;
        }

        public static implicit operator TA_String(string ta_String)
        {
            return new TA_String(ta_String);
        }
        public static implicit operator TA_String(sbyte[] ta_String)
        {
            return new TA_String(ta_String);
        }
        public static implicit operator string(TA_String ta_String)
        {
            sbyte[] data = ta_String.m_TA_String;
            char[] chars = new char[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Casting through byte turns -23 back into 233, so characters up to 255 come back
                // unchanged and higher ones do not.
                chars[i] = (char)(byte)data[i];
            }
            return new string(chars);
        }
    }
}
