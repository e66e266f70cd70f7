/*
 * Three identity properties, user name, domain and SID, numbered from zero.
 */
namespace TrueAPIAdapter
{
    public enum TA_Identity_Property
    {
        TA_Identity_Prop_Username = 0,
        TA_Identity_Prop_Domain = 1,
        TA_Identity_Prop_SID = 2,
    }
}
