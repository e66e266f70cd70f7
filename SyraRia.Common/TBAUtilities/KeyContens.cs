using System.Linq;

namespace SyraRia.TBAUtilities
{
    /// <summary>
    /// A purchase key ("XXXXX-XXXXX-XXXXX-XXXXX-XXXXX", the serial number the store's order page
    /// shows). The store's encoding of the purchase inside the groups is not in the product's tree,
    /// so the contents are the checked, normalized serial number.
    /// </summary>
    public class KeyContens
    {
        private string m_strSerial = "";

        /// <summary>Reads a key; false (and no contents) unless it is five groups of five letters or digits.</summary>
        public bool FromKey(string strKey)
        {
            string[] groups = (strKey ?? "").Trim().ToUpperInvariant().Split('-');
            bool valid = groups.Length == 5 && groups.All(g => g.Length == 5 && g.All(char.IsLetterOrDigit));
            m_strSerial = valid ? string.Join("-", groups) : "";
            return valid;
        }

        public override string ToString()
        {
            return "Serial number: " + m_strSerial;
        }
    }
}
