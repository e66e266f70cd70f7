namespace TrueAPIAdapter
{
    /// <summary>
    /// 16-bit error codes, as TA_Error holds them; zero means no error.
    /// </summary>
    public enum TA_ErrorKinds : short
    {
        TA_Err_None = 0,
        TA_Err_General = 1,
        TA_Err_InvalidParameter = 2,
        TA_Err_InvalidHandle = 3,
        TA_Err_BufferTooSmall = 4,
        TA_Err_OutOfMemory = 5,
        TA_Err_NotImplemented = 6,
    }

    /// <summary>
    /// The error codes as the native interface declares them: a type of its own with the same
    /// values, so TA_Error takes either.
    /// </summary>
    public static class NativeAPI
    {
        public enum TA_ErrorKinds : short
        {
            TA_Err_None = 0,
            TA_Err_General = 1,
            TA_Err_InvalidParameter = 2,
            TA_Err_InvalidHandle = 3,
            TA_Err_BufferTooSmall = 4,
            TA_Err_OutOfMemory = 5,
            TA_Err_NotImplemented = 6,
        }
    }
}
