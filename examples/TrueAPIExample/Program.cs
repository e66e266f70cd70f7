/*
 * Prints to the console what the TrueAPIAdapter conversions give. It shows a TA_String as its
 * sbyte buffer and back as text, and the default certificate as a buffer. It shows the error of
 * one TA_Execute call as a number, a name and a failure flag, then properties built from a
 * property kind and a text value. Last comes a context handle before and after Dispose. Main runs
 * these steps in order and returns 0 once it reaches the end.
 */
using System;
using System.Linq;
using TrueAPIAdapter;

namespace TrueAPIExample
{
    class Program
    {
        static string Bytes(sbyte[] data)
        {
            // Each byte becomes two upper-case hex digits, separated by spaces, so {1, -1} prints
            // [01 FF].
            return "[" + string.Join(" ", data.Select(b => ((byte)b).ToString("X2"))) + "]";
        }

        static void Show(TA_Property property)
        {
            Console.WriteLine("  {0}: size {1}, bytes {2}", property.m_TA_PropName, property.m_TA_PropSize, Bytes(property.m_TA_PropData));
        }

        static int Main()
        {
            // Text to the native byte buffer and back.
            TA_String request = "<verify user=\"alice\"/>";
            sbyte[] buffer = request;
            Console.WriteLine("TA_String: " + buffer.Length + " bytes, back to text: " + (string)request);
            Console.WriteLine("Empty text as buffer: " + Bytes((sbyte[])TA_TrueAPI._TA_CERTIFICATE_DEFAULT));

            // A call into the API and its error code.
            uint bufLen = 64;
            // bufLen goes in as 64 and is printed after the call, so any value the call writes
            // back through the ref shows in the output.
            TA_Error error = TA_TrueAPI.TA_Execute(1, request, ref bufLen);
            Console.WriteLine("TA_Execute: code {0}, name {1}, failed {2}, bufLen {3}", (short)error, (string)error, (bool)error, bufLen);
            TA_Error none = TA_ErrorKinds.TA_Err_None;
            Console.WriteLine("TA_Err_None: failed " + (bool)none);

            // Properties built from text.
            Console.WriteLine("Context properties:");
            Show(new TA_Property(TA_API_Context_Property.TA_API_AllowWindowsPassword, "True"));
            Show(new TA_Property(TA_API_Context_Property.TA_API_VerifyTimeoutSecs, "30"));
            Show(new TA_Property(TA_API_Context_Property.TA_API_LastError, "TA_Err_BufferTooSmall"));
            Console.WriteLine("Card properties:");
            Show(new TA_Property(TA_Card_Property.TA_Card_Prop_Username, "alice"));
            Show(new TA_Property(TA_Card_Property.TA_Card_Prop_NonExportable, "false"));

            // A context handle released by Dispose.
            uint handle = 7;
            // The handle is passed by ref and read back through the uint cast both before and
            // after Dispose, so the output shows what releasing it did.
            TA_Context context = new TA_Context(ref handle);
            Console.WriteLine("Context handle {0}", (uint)context);
            context.Dispose();
            Console.WriteLine("After Dispose: {0}", (uint)context);
            return 0;
        }
    }
}
