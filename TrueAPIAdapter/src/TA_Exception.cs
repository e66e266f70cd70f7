/*
 * Exception whose message is the name of the given error kind's member.
 */
using System;

namespace TrueAPIAdapter
{
    public class TA_Exception : Exception
    {
        public TA_Exception(TA_ErrorKinds ta_ErrorKind)
            : base(System.Enum.GetName(ta_ErrorKind.GetType(), ta_ErrorKind))
        {
        }
    }
}
