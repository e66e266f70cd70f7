/*
 * TA_Execute returns TA_Err_NotImplemented for any input and leaves bufLen unchanged.
 */
namespace TrueAPIAdapter
{
    public class TA_TrueAPI
    {
        public static TA_String _TA_CERTIFICATE_DEFAULT = "";

        public static TA_Error TA_Execute(short what, TA_String xml, ref uint bufLen)
        { return TA_ErrorKinds.TA_Err_NotImplemented; }
    }
}
