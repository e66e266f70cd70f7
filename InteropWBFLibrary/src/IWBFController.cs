namespace InteropWBFLibrary
{
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Dual base interface of the controller. IWBFController2 redeclares every member in vtable
    /// order, so this base holds none of its own.
    /// </summary>
    [ComImport, Guid("7eb97a96-23bd-4da2-b84f-c64e66e4184c"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IWBFController
    {
    }
}
