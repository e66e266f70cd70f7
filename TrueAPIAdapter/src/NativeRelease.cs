namespace TrueAPIAdapter
{
    // There is no native library behind this adapter (TA_Execute answers NotImplemented), so the
    // native release of a handle is clearing it; a second release finds 0 and changes nothing.

    public partial class TA_App
    {
        private void Destructor()
        {
            this.m_TA_Handle = 0;
        }
    }

    public partial class TA_Context
    {
        private void Destructor()
        {
            this.m_TA_Handle = 0;
        }
    }

    public partial class TA_Identity
    {
        private void Destructor()
        {
            this.m_TA_Handle = 0;
        }
    }
}
