/*
 * Holds a card's numeric handle; unlike TA_App, it defines no Dispose.
 */
namespace TrueAPIAdapter
{
    public class TA_Card : TA_Handle
    {
        public TA_Card(ref uint ta_Handle) : base(ref ta_Handle)
        {
        }
    }
}
