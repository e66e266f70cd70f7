/*
 * Base of the handle wrappers: keeps a copy of a uint handle and converts back to that uint
 * implicitly.
 */
namespace TrueAPIAdapter
{
    public class TA_Handle
    {
        protected uint m_TA_Handle;

        public TA_Handle(ref uint ta_Handle)
        {
            this.m_TA_Handle = ta_Handle;
        }

        public static implicit operator uint(TA_Handle ta_Handle)
        {
            return ta_Handle.m_TA_Handle;
        }
    }
}
