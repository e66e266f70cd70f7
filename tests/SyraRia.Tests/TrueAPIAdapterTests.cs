/*
 * Checks the conversions of the TrueAPIAdapter wrapper types. TA_String converts to and from an
 * sbyte buffer one byte per char. TA_Error converts to its code, its name and a failed flag.
 * TA_Property turns text into typed bytes by property kind, and the handle types zero their value
 * on Dispose.
 */
using System;
using TrueAPIAdapter;
using Xunit;

namespace SyraRia.Tests
{
    public class TrueAPIAdapterTests
    {
        [Fact]
        public void StringRoundTripKeepsLowBytesAndNeverGivesAnEmptyBuffer()
        {
            TA_String s = "abc\u00e9";
            sbyte[] data = s;
            // 'é' is U+00E9, which is 233 and is stored as the sbyte 233 - 256 = -23.
            Assert.Equal(new sbyte[] { 97, 98, 99, -23 }, data);
            Assert.Equal("abc\u00e9", (string)s);
            // A char above 255 keeps only its low 8 bits.
            Assert.Equal("A", (string)(TA_String)"\u0141");
            // The buffer handed out is the instance's own.
            data[0] = (sbyte)'x';
            Assert.Equal("xbc\u00e9", (string)s);

            // A null TA_String, an empty string and the default certificate value all convert to a
            // single zero byte.
            Assert.Equal(new sbyte[] { 0 }, (sbyte[])(TA_String)null);
            Assert.Equal(new sbyte[] { 0 }, (sbyte[])(TA_String)"");
            Assert.Equal(new sbyte[] { 0 }, (sbyte[])new TA_String(TA_TrueAPI._TA_CERTIFICATE_DEFAULT));
            // Unlike the conversion operator, the string constructor throws on null.
            Assert.Throws<NullReferenceException>(() => new TA_String((string)null));
        }

        [Fact]
        public void ErrorConvertsToCodeNameAndFailedFlag()
        {
            uint bufLen = 12;
            TA_Error error = TA_TrueAPI.TA_Execute(1, "<x/>", ref bufLen);
            Assert.Equal((short)TA_ErrorKinds.TA_Err_NotImplemented, (short)error);
            Assert.Equal("TA_Err_NotImplemented", (string)error);
            Assert.True((bool)error);
            // TA_Execute reports NotImplemented and leaves the caller's bufLen at 12. The bool
            // conversion is true for a failure.
            Assert.Equal(12u, bufLen);

            TA_Error none = TA_ErrorKinds.TA_Err_None;
            Assert.False((bool)none);
            Assert.Equal("TA_Err_None", (string)none);

            short unknown = 999;
            TA_Error undefined = new TA_Error(ref unknown);
            Assert.Null((string)undefined);
            // Code 999 has no name, yet it still counts as failed.
            Assert.True((bool)undefined);
            Assert.Equal("TA_Err_BufferTooSmall", new TA_Exception(TA_ErrorKinds.TA_Err_BufferTooSmall).Message);

            TA_Error native = NativeAPI.TA_ErrorKinds.TA_Err_InvalidHandle;
            // The native enum converts directly, and InvalidHandle has code 3.
            Assert.Equal((short)3, (short)native);
            Assert.Equal("TA_Err_InvalidHandle", (string)new TA_Error(native));
            Assert.Throws<NullReferenceException>(() => new TA_Error((TA_Error)null));
        }

        [Fact]
        public void ContextPropertiesAreTypedFromText()
        {
            TA_Property sensor = new TA_Property(TA_API_Context_Property.TA_API_HasSensor, "TRUE");
            // "TRUE" becomes the single byte 1 with size 1.
            Assert.Equal(new sbyte[] { 1 }, sensor.m_TA_PropData);
            Assert.Equal(1u, sensor.m_TA_PropSize);
            Assert.Equal("TA_API_HasSensor", sensor.m_TA_PropName);

            TA_Property timeout = new TA_Property(TA_API_Context_Property.TA_API_VerifyTimeoutSecs, "4294967040");
            // 4294967040 is 0xFFFFFF00, stored low byte first as 00 FF FF FF, which as sbytes is
            // 0, -1, -1, -1.
            Assert.Equal(new sbyte[] { 0, -1, -1, -1 }, timeout.m_TA_PropData);
            Assert.Equal(4u, timeout.m_TA_BufLen);

            TA_Property last = new TA_Property(TA_API_Context_Property.TA_API_LastError, "TA_Err_NotImplemented");
            // The error name parses to its code 6, written as two bytes with the low byte first.
            Assert.Equal(new sbyte[] { 6, 0 }, last.m_TA_PropData);
            Assert.Equal(2u, last.m_TA_PropSize);

            // Other properties keep the text as bytes, except the two boolean words.
            TA_Property version = new TA_Property(TA_API_Context_Property.TA_API_Version, "abc");
            Assert.Equal(new sbyte[] { 97, 98, 99 }, version.m_TA_PropData);
            Assert.Equal(3u, version.m_TA_PropSize);
            Assert.Equal(new sbyte[] { 0 }, new TA_Property(TA_Card_Property.TA_Card_Prop_AppLocked, "False").m_TA_PropData);

            // The three bad inputs fail differently: "yes" is not a boolean word, -1 does not fit
            // the unsigned mask, and the name is not a known error.
            Assert.Throws<FormatException>(() => new TA_Property(TA_API_Context_Property.TA_API_AllowWindowsPassword, "yes"));
            Assert.Throws<OverflowException>(() => new TA_Property(TA_API_Context_Property.TA_API_EventMask, "-1"));
            Assert.Throws<ArgumentException>(() => new TA_Property(TA_API_Context_Property.TA_API_LastError, "TA_Err_Unknown"));
        }

        [Fact]
        public void DisposeClearsTheHandleAndMayRunTwice()
        {
            uint handle = 42;
            TA_Handle[] handles = { new TA_App(ref handle), new TA_Context(ref handle), new TA_Identity(ref handle) };
            foreach (TA_Handle h in handles)
            {
                Assert.Equal(42u, (uint)h);
                ((IDisposable)h).Dispose();
                Assert.Equal(0u, (uint)h);
                ((IDisposable)h).Dispose();
                Assert.Equal(0u, (uint)h);
            }
        }
    }
}
