namespace SyraRia.TBAUtilities
{
    public class CWebsiteUtilities
    {
        /// <summary>
        /// The site part of an address: scheme and host, without path, query or fragment
        /// ("https://www.example.com/a?b" gives "https://www.example.com").
        /// </summary>
        public string GetFirstPartOfWebsite(string strAddress)
        {
            int scheme = strAddress.IndexOf("://");
            int start = scheme < 0 ? 0 : scheme + 3;
            int end = strAddress.IndexOfAny(new char[] { '/', '?', '#' }, start);
            return end < 0 ? strAddress : strAddress.Substring(0, end);
        }
    }
}
