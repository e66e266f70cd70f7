/*
 * Numeric ids for API context, application and card properties, card kinds and an API version.
 * TA_Property stores a member's name from Enum.GetName as the property name, so renaming a member
 * changes that stored name. The TA_API_Context_Property member also selects how the TA_Property
 * constructor parses its text.
 */
namespace TrueAPIAdapter
{
    public enum TA_API_Context_Property
    {
        TA_API_Version = 0,
        TA_API_HasSensor = 1,
        TA_API_LastError = 2,
        TA_API_LastErrorStr = 3,
        TA_API_UserEnrollmentCount = 4,
        TA_API_EventMask = 100,
        TA_API_AllowWindowsPassword = 101,
        TA_API_VerifyTimeoutSecs = 102,
        TA_API_TemplateData = 1001,
    }

    public enum TA_API_Version_Number
    {
        TA_Vers_020 = 512,
    }

    public enum TA_App_Property
    {
        TA_App_Name = 1,
        TA_App_Icon_ico = 2,
        TA_App_Icon_png = 3,
        TA_App_Icon_jpg = 4,
        /// <summary>
        /// The Begin/End pairs mark the bounds of numbered ranges; no code here checks values
        /// against them.
        /// </summary>
        TA_App_Public_Begin = 1000,
        TA_App_Public_End = 2000,
        TA_App_Private_Begin = 10000,
        TA_App_Private_End = 20000,
    }

    public enum TA_Card_Kind
    {
        TA_Card_Any = 0,
        TA_Card_User = 1,
        TA_Card_PaymentCard = 4,
        TA_Card_SocialSecurity = 5,
        TA_Card_WebCard = 999,
        TA_Card_AppBase = 1000,
    }

    public enum TA_Card_Property
    {
        TA_Card_Prop_Kind = 0,
        TA_Card_Prop_NonExportable = 3,
        TA_Card_Prop_AppLocked = 4,
        TA_Card_Prop_Domain = 5,
        TA_Card_Prop_ShortName = 10,
        TA_Card_Prop_Description = 11,
        TA_Card_Prop_Credential = 12,
        TA_Card_Prop_Username = 13,
        TA_Card_Prop_Password = 14,
        TA_Card_Prop_Avatar = 15,
    }
}
