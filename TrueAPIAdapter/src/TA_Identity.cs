using System;
using System.Runtime.InteropServices;

namespace TrueAPIAdapter
{
    public partial class TA_Identity : TA_Handle, IDisposable
    {
        public TA_Identity(ref uint ta_Handle) : base(ref ta_Handle)
        {
        }

        /// <summary>
        /// Native release runs only from Dispose(true); there is no finalizer, so a handle never
        /// disposed is not released.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.Destructor();
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            // Stops any finalizer from running after the handle has already been released.
            GC.SuppressFinalize(this);
        }
    }
}
