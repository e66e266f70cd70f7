namespace SyraRia.FPR
{
    /// <summary>
    /// The trial notice of the premium edition. App only declares a field of this type; the
    /// purchase check itself (App.PremiumTrialVerify) shows nothing.
    /// </summary>
    class TrialNotification
    {
    }
}
