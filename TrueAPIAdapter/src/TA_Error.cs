/*
 * Wraps a short error code and converts it from either error-kind enum, and to short, bool or the
 * TA_ErrorKinds member name. A nonzero code converts to true, so testing an error as a bool checks
 * for a failure.
 */
using System;
using System.Runtime.InteropServices;

namespace TrueAPIAdapter
{
    public class TA_Error
    {
        protected short m_TA_Error;
        public TA_Error(TA_Error ta_Error)
        {
            // The cast uses the short conversion below, so this copies only the code.
            this.m_TA_Error = (short)ta_Error;
        }

        public TA_Error(ref short ta_Error)
        {
            this.m_TA_Error = ta_Error;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static TA_Error op_Implicit(ref short ta_Error)
        {
            return new TA_Error(ref ta_Error);
        }

        public static implicit operator TA_Error(TA_ErrorKinds ta_ErrorKind)
        {
            short code = (short)ta_ErrorKind;
            return new TA_Error(ref code);
        }
        public static implicit operator TA_Error(NativeAPI.TA_ErrorKinds ta_ErrorKind)
        {
            short code = (short)ta_ErrorKind;
            return new TA_Error(ref code);
        }

        public static implicit operator short(TA_Error ta_Error)
        {
            return ta_Error.m_TA_Error;
        }
        public static implicit operator string(TA_Error ta_Error)
        {
            TA_ErrorKinds kind = (TA_ErrorKinds)ta_Error.m_TA_Error;
            // A code that matches no TA_ErrorKinds member makes GetName return null, so the string
            // result is null.
            return System.Enum.GetName(kind.GetType(), kind);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public static implicit operator bool(TA_Error ta_Error)
        {
            return ta_Error.m_TA_Error != 0;
        }
    }
}
