namespace SyraRia.FPR
{
    /// <summary>
    /// Raised by the enrollment panel when the user leaves an enrollment (its Cancel button).
    /// </summary>
    public delegate void GUIStatus(COGUIStatus status);

    public enum COGUIStatus
    {
        /// <summary>Back to the main view: the running enrollment is given up.</summary>
        COGUIStatus_Main
    }

    /// <summary>
    /// What the enrollment panel's left button does: show the hand to pick a finger, or cancel
    /// the enrollment that runs.
    /// </summary>
    public enum BTSTATUS
    {
        BtStatus_SelectFinger,
        BtStatus_Cancel
    }

    /// <summary>
    /// The manager pages, by the numbers ExploreFeatures navigates with.
    /// </summary>
    public enum FPRPage
    {
        ManageUsers = 1,
        WebsiteLogon = 3,
        FileLock = 4,
        SetupFp = 5
    }
}
