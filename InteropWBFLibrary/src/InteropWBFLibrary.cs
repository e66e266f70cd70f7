/*
 * Declares the COM contracts .NET code uses to drive a biometric controller object and receive its
 * callbacks. _IWBFControllerEvents is the outgoing event interface, and the two delegates give
 * .NET handlers the same signatures as its members. IWBFController2 is the command surface:
 * initialize and close the system, start or abort enroll and verify transactions, query sensors
 * and settings, and convert identities.
 */
namespace InteropWBFLibrary
{
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The object raises these events through IDispatch, so it finds each member by its DispId, not
    /// by its name or position.
    /// </summary>
    [ComImport, Guid("490b39cf-3f3d-4e3a-a7b0-2bda146995a1"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _IWBFControllerEvents
    {
        
        [DispId(1)]
        void TestEvent();
        
        [DispId(2)]
        void TransactionUpdate(int tCode, int tDetail, [MarshalAs(UnmanagedType.BStr)] string description);
    }

    /// <summary>
    /// ComVisible(false) keeps this handler type out of what COM sees from the assembly.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IWBFControllerEvents_TestEventEventHandler();

    /// <summary>
    /// Its parameters mirror TransactionUpdate, so a handler receives tCode, tDetail and the BSTR
    /// description unchanged.
    /// </summary>
    [ComVisible(false)]
    public delegate void _IWBFControllerEvents_TransactionUpdateEventHandler(int tCode, int tDetail, [MarshalAs(UnmanagedType.BStr)] string description);
    
    /// <summary>
    /// Being a ComImport dual interface, calls can go through the vtable, so member order and
    /// DispIds must match the COM object's layout.
    /// </summary>
    [ComImport, Guid("92de2298-ac1b-4e0e-b219-d5d81a2dc477"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IWBFController2 : IWBFController
    {
        
        [DispId(1)]
        bool InitializeSystem();
        
        [DispId(2)]
        void Test();
        
        [DispId(3)]
        bool CloseSystem();
        
        [DispId(4)]
        void StartEnrollTransaction(uint fingerindex, uint lBioUnitID);
        
        /// <summary>
        /// UnmanagedType.Struct marshals the object argument as a VARIANT.
        /// </summary>
        [DispId(5)]
        bool StartVerifyTransaction([MarshalAs(UnmanagedType.Struct)] object UserIdentity);
        
        [DispId(6)]
        bool AbortTransaction();
        
        [DispId(7)]
        void WinBioSetCredentialPasswordGeneric([MarshalAs(UnmanagedType.BStr)] string sPassword);
        
        /// <summary>
        /// Both arguments are in/out, so the caller supplies values and reads the updated ones
        /// after the call.
        /// </summary>
        [DispId(8)]
        bool GetSupportedSensors(ref uint bioUnitCount_InOut, [MarshalAs(UnmanagedType.BStr)] ref string sSupportedSensors_InOut);
        
        [DispId(9)]
        bool RegisterEventMonitor([MarshalAs(UnmanagedType.Struct)] object UserIdentity);
        
        [DispId(10)]
        bool UnregisterEventMonitor();
        
        [DispId(11)]
        bool SetFUSStatus(int iStatus);
        
        [DispId(12)]
        bool GetSessionHandle(ref uint bioSessionHandle_InOut);
        
        [DispId(13)]
        bool ConvertSID2Identity(uint SIDSize, [MarshalAs(UnmanagedType.Struct)] object SIDData, [MarshalAs(UnmanagedType.Struct)] ref object IdentityData);
        
        /// <summary>
        /// The SID size and data come back through the ref parameters, with the data as a VARIANT.
        /// </summary>
        [DispId(14)]
        bool ConvertIdentity2SID([MarshalAs(UnmanagedType.Struct)] object IdentityData, ref uint SIDSize, [MarshalAs(UnmanagedType.Struct)] ref object SIDData);
        
        [DispId(15)]
        uint GetSubFactorCount([MarshalAs(UnmanagedType.Struct)] object Identity, uint bioUnitID, [MarshalAs(UnmanagedType.BStr)] ref string sFingerindex_InOut);
        
        [DispId(16)]
        bool DeleteFingerTemplate([MarshalAs(UnmanagedType.Struct)] object Identity, int fingerindex, uint bioUnitID);
        
        [DispId(17)]
        bool GetWinBioEnabled(ref bool bStatus, ref uint sourceType);
        
        [DispId(18)]
        bool GetLoginEnabled(ref bool bStatus, ref uint sourceType);
        
        [DispId(19)]
        bool GetDomainLoginEnabled(ref bool bStatus, ref uint sourceType);

        [DispId(20)]
        bool WinBioGetCredentialPasswordGeneric([MarshalAs(UnmanagedType.Struct)] object Identity, ref bool bStatus);
    }
}
