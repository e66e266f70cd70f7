/*
 * Builds a named property value held as an sbyte buffer. Each typed constructor first converts the
 * text to a temporary TA_Property through an implicit conversion. It then sets that object's name
 * to the enum member's name and copies it into this instance with op_Assign. The string conversion
 * stores one sbyte per character, except that "true" or "false" in any letter case takes the bool
 * form from TA_Property.Values.cs.
 */
using System;

namespace TrueAPIAdapter
{
    public partial class TA_Property
    {
        /// <summary>
        /// SetSize makes m_TA_PropSize and m_TA_BufLen both equal the data length.
        /// </summary>
        public sbyte[] m_TA_PropData;
        public uint m_TA_PropSize;
        public uint m_TA_BufLen;
        public string m_TA_PropName;
        public TA_Property()
        {
        }
        public TA_Property(TA_Card_Property prop, string ta_String)
        {
            TA_Property obj = ta_String;
            obj.m_TA_PropName = System.Enum.GetName(prop.GetType(), prop);
            this.op_Assign(obj);
        }
        public TA_Property(TA_App_Property prop, string ta_String)
        {
            TA_Property obj = ta_String;
            obj.m_TA_PropName = System.Enum.GetName(prop.GetType(), prop);
            this.op_Assign(obj);
        }
        public TA_Property(TA_Identity_Property prop, string ta_String)
        {
            TA_Property obj = ta_String;
            obj.m_TA_PropName = System.Enum.GetName(prop.GetType(), prop);
            this.op_Assign(obj);
        }
        public TA_Property(TA_API_Context_Property prop, string ta_String)
        {
            TA_Property obj;
            // ToBoolean takes "True" or "False" in any case, ToUInt32 throws on text that is not a
            // number or is out of range, and Enum.Parse needs an exact member name.
            switch (prop)
            {
                case TA_API_Context_Property.TA_API_HasSensor:
                case TA_API_Context_Property.TA_API_AllowWindowsPassword:
                    // Relies on the bool conversion in TA_Property.Values.cs.
                    obj = System.Convert.ToBoolean(ta_String);
                    break;

                case TA_API_Context_Property.TA_API_EventMask:
                case TA_API_Context_Property.TA_API_VerifyTimeoutSecs:
                    obj = System.Convert.ToUInt32(ta_String);
                    break;

                case TA_API_Context_Property.TA_API_LastError:
                    TA_ErrorKinds errorKind =
                           (TA_ErrorKinds)System.Enum.Parse(typeof(TA_ErrorKinds), ta_String);
                    obj = errorKind;
                    break;

                default:
                    obj = ta_String;
                    break;
            }
            
            obj.m_TA_PropName = System.Enum.GetName(prop.GetType(), prop);
            this.op_Assign(obj);
        }
        [System.Runtime.CompilerServices.SpecialName]
        public TA_Property op_Assign(TA_Property ta_Property)
        {
            this.m_TA_PropName = ta_Property.m_TA_PropName;
            this.m_TA_PropSize = ta_Property.m_TA_PropSize;
            this.m_TA_BufLen = ta_Property.m_TA_BufLen;
            // Clone gives this instance its own array, so later changes to the source's data do
            // not show here; the source's data must not be null.
            this.m_TA_PropData = (sbyte[])ta_Property.m_TA_PropData.Clone();
            return this;
        }

        public static implicit operator TA_Property(string ta_String)
        {
            TA_Property property = new TA_Property();
            // Checked before the copy, so a text property such as a password of "TRUE" becomes the
            // bool form rather than four bytes.
            if (ta_String.ToLower() == "false")
                return false;
            if (ta_String.ToLower() == "true")
                return true;

            property.SetSize(ta_String.Length);
            for (int i = 0; i < ta_String.Length; i++)
            {
                // A char cast to sbyte keeps only its low 8 bits: 'é' (233) becomes -23.
                property.m_TA_PropData[i] = (sbyte)ta_String[i];
            }
            return property;
        }
        public void SetSize(int length)
        {
            this.m_TA_PropData = new sbyte[length];
            this.m_TA_BufLen = (uint)length;
            this.m_TA_PropSize = this.m_TA_BufLen;
        }
    }
}
