namespace TrueAPIAdapter
{
    public partial class TA_Property
    {
        /// <summary>
        /// One byte, 1 for true and 0 for false.
        /// </summary>
        public static implicit operator TA_Property(bool ta_Bool)
        {
            TA_Property property = new TA_Property();
            property.SetSize(1);
            property.m_TA_PropData[0] = (sbyte)(ta_Bool ? 1 : 0);
            return property;
        }

        /// <summary>
        /// Four bytes, least significant first.
        /// </summary>
        public static implicit operator TA_Property(uint ta_UInt)
        {
            TA_Property property = new TA_Property();
            property.SetSize(4);
            for (int i = 0; i < 4; i++)
            {
                property.m_TA_PropData[i] = (sbyte)(byte)(ta_UInt >> (8 * i));
            }
            return property;
        }

        /// <summary>
        /// The 16-bit code in two bytes, least significant first.
        /// </summary>
        public static implicit operator TA_Property(TA_ErrorKinds ta_ErrorKind)
        {
            TA_Property property = new TA_Property();
            short code = (short)ta_ErrorKind;
            property.SetSize(2);
            property.m_TA_PropData[0] = (sbyte)(byte)code;
            property.m_TA_PropData[1] = (sbyte)(byte)(code >> 8);
            return property;
        }
    }
}
