/*
 * Hosts an embedded browser for a purchase. The constructor builds a "s;product;language" string,
 * encrypts it with RijndaelSimple, and navigates to the store page with the result in the query. A
 * placeholder image is shown until the first LoadCompleted, which swaps in the browser at height
 * 425. After every load over HTTPS, the body HTML is read through late-bound COM calls and scanned
 * for an order row. If that row names the premium product, its serial number is saved to the
 * enrollment datastore and Cancel is replaced by Continue. Logging is optional: every logger use
 * is guarded against null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using NLog;
using SyraRia.URLupdater;
using System.Collections.Generic;


namespace SyraRia.FPR
{
    /// <summary>
    /// Interaction logic for purchasepanel.xaml
    /// </summary>
    public partial class PurchasePanel : UserControl
    {
        ApplicationShell mShell;
        /// <summary>
        /// Null when LogManager.GetLogger throws; each use checks it first.
        /// </summary>
        private Logger m_objLogger;

        public PurchasePanel(ApplicationShell shell, string productname)
        {
            InitializeComponent();

            try
            {
                m_objLogger = LogManager.GetLogger("SyraRia.FPR.log");
            }
            catch (Exception)
            {
                m_objLogger = null;
            }

            if (m_objLogger != null)
                m_objLogger.Trace("Entering PurchasePanel constructor");

            try
            {
                mShell = shell;
                TBAUtilities.Mui.SetString(btnCancel, (int)TBAUtilities.Mui.Str.K_CABEL_1);
                TBAUtilities.Mui.SetString(btnContinue, (int)TBAUtilities.Mui.Str.FP_CONTINUE_1);
                this.btnCancel.Visibility = System.Windows.Visibility.Visible;
                this.btnContinue.Visibility = System.Windows.Visibility.Collapsed;
                // A height of 0 together with Collapsed keeps the browser from taking layout space
                // until documentCompleteHandler shows it.
                this.myBrowser.Height = 0;

                this.myBrowser.Visibility = System.Windows.Visibility.Collapsed;
                // Hooks this control's dispatcher; the finalizer removes the subscription.
                this.Dispatcher.UnhandledException += exceptionHandler;
                myBrowser.Navigated += navigatedHandler;
                myBrowser.Navigating += navigatingHandler;
                myBrowser.LoadCompleted += documentCompleteHandler;
                string en_productname = productname;
                // For example, product "X" with language "0409" gives "s;X;0409" before
                // encryption. The encrypted text is appended to the query as returned.
                string str_tmp = "s;" + en_productname + ";" + GetLanguageID();
                string product = RijndaelSimple.Encrypt(str_tmp);
                myBrowser.Navigate(new Uri("https://redirect.store.example/gather.aspx?data=" + product));
            }
            catch (Exception except)
            {
                // Any exception from encryption or navigation is only logged. The panel then stays
                // with Cancel visible and the browser hidden.
                if ( m_objLogger != null )
                    m_objLogger.Error("Error in PurchasePanel constructor: " + except.ToString());
            }

            if (m_objLogger != null)
                m_objLogger.Trace("Exiting PurchasePanel constructor");
        }

        ~PurchasePanel()
        {
            try
            {
                if (m_objLogger != null)
                    m_objLogger.Trace("Entering ~PurchasePanel()");

                this.Dispatcher.UnhandledException -= exceptionHandler;
            }
            catch (Exception exce)
            {
                if (m_objLogger != null)
                    m_objLogger.Error("Error in ~PurchasePanel(): " + exce.ToString());
            }
        }
        
         /// <summary>
         /// Every unhandled dispatcher exception is logged, but only an exception whose exact type
         /// is WebException is marked handled. Subclasses and all other exceptions keep
         /// propagating.
         /// </summary>
         void exceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs e)
         {
             if (m_objLogger != null)
                 m_objLogger.Error("exceptionHandler: " + e.ToString());

            if (e.Exception.GetType() == typeof(System.Net.WebException))
            {
                e.Handled = true;
            }
         }
         

         private void navigatedHandler(object sender, NavigationEventArgs e)
         {
         }

        /// <summary>
        /// Runs after every completed navigation, so later page loads reapply the same sizes and
        /// repeat the key scan.
        /// </summary>
        private void documentCompleteHandler(object sender, NavigationEventArgs e)
        {
            if (m_objLogger != null)
                m_objLogger.Trace("Entering documentCompleteHandler");

            this.image1.Height = 0;
            this.image1.Visibility = System.Windows.Visibility.Collapsed;

            this.myBrowser.Height = 425;

            this.myBrowser.Visibility = System.Windows.Visibility.Visible;

            string strkey = "";
            string strProducts = "";
            // A null, relative or non-HTTPS URI skips scraping. Because && short-circuits,
            // ContainKey is not even called for such pages.
            bool bSecurePage = e.Uri != null && e.Uri.IsAbsoluteUri && e.Uri.Scheme == Uri.UriSchemeHttps;
            if (bSecurePage && ContainKey(ref strkey, ref strProducts))
            {
                bool includeTS = false;

                // ContainKey can return true while leaving strProducts empty, so this test is what
                // actually decides. It compares in lower case. A row accepted only under the other
                // product name does not enable Continue.
                if (strProducts.ToLower().Contains("syraria premium"))
                {
                    includeTS = true;
                    if (m_objLogger != null)
                        m_objLogger.Trace("Products contain SyraRia Premium");
                    // The serial number is stored in the singleton datastore before the buttons
                    // swap.
                    SyraRia.EDS.CEnrollmentDatastore.GetInstance().SetSerialNumber(strkey);
                }

                if (includeTS)
                {
                    this.btnContinue.Visibility = System.Windows.Visibility.Visible;
                    this.btnCancel.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            if (m_objLogger != null)
                m_objLogger.Trace("Exiting documentCompleteHandler");
        }

        /// <summary>
        /// Reads the document body's innerHTML through InvokeMember on a type obtained from a COM
        /// CLSID. It returns false unless both the OrderIDInfo and OrderDateInfo markers occur.
        /// Otherwise it scans line by line: a line containing "&lt;tr" starts a row, which is
        /// collected up to the line containing "&lt;/tr&gt;" and passed to AnalyseTable. The first
        /// parsed row whose product text contains one of two accepted names fills both outputs and
        /// returns true. If no row matches, it still returns true, and the outputs keep the
        /// caller's values.
        /// </summary>
        bool ContainKey(ref string strKey, ref string strProducts)
        {
            Type t = Type.GetTypeFromCLSID(new Guid("{3050F4E7-98B5-11CF-BB82-00AA00BDCE0B}"));
            object objDocument = myBrowser.Document;
            object objBody = t.InvokeMember("body", BindingFlags.GetProperty, null, objDocument, null);
            object objBodyText = t.InvokeMember("innerHTML", BindingFlags.GetProperty, null, objBody, null);
            string strBodyText = objBodyText.ToString();

            if (!strBodyText.Contains("class=OrderIDInfo"))
                return false;

            if (!strBodyText.Contains("class=OrderDateInfo"))
                return false;

            StringReader reader = new StringReader(strBodyText);
            string strLine = reader.ReadLine();

            while (strLine != null)
            {
                if (strLine.ToLower().Contains("<tr"))  //<tr valign=top>
                {
                    List<string> tablecontent = new List<string>();
                    while (strLine != null && !strLine.ToLower().Contains("</tr>"))
                    {
                        tablecontent.Add(strLine);
                        strLine = reader.ReadLine();
                    }
                    // Adds the closing-tag line as well, so the row passed on holds both its
                    // opening and closing lines.
                    tablecontent.Add(strLine);
                    string strT_Key = "";
                    string strT_Products = "";
                    if (AnalyseTable(tablecontent, ref strT_Key, ref strT_Products))
                    {
                        if (strT_Products.ToLower().Contains("syraria premium") || strT_Products.ToLower().Contains("lastpass"))
                        {
                            strProducts = strT_Products;
                            strKey = strT_Key;
                            reader.Close();
                            return true;
                        }
                    }
                }

                // After a row, this read skips the "</tr>" line; then the search for the next row
                // goes on.
                strLine = reader.ReadLine();
            }
            reader.Close();
            return true;
        }

        private bool AnalyseTable(List<string> table, ref string strKey, ref string strProduct)
        {
            // The first line must equal "<tr valign=top>" in lower case exactly; surrounding
            // whitespace is not trimmed, so indented rows are rejected.
            if (table[0].ToLower() != "<tr valign=top>")
            {
                return false;
            }

            strKey = "";
            strProduct = "";

            if (m_objLogger != null)
                m_objLogger.Trace("Table");


            // Every line of the row is checked, and later matches overwrite earlier ones, so the
            // last product line and the last key line win.
            foreach (string line in table)
            {
                //<td class=collapsed><strong>SyraRia® Premium - 1 License</strong>
                string prefix = "<strong>";
                string sufix = "</strong>";
                if (line.ToLower().Contains("<td class=collapsed>") && line.ToLower().Contains(prefix) && line.ToLower().Contains(sufix))
                {
                    // For "<td class=collapsed><strong>Abc</strong>", start is 20, startIndex is
                    // 28, end is 31 and length is 3, which gives "Abc".
                    int start = line.ToLower().IndexOf(prefix);
                    int end = line.ToLower().IndexOf(sufix);
                    int startIndex = start + prefix.Length;
                    int length = end - startIndex;
                    strProduct = line.Substring(startIndex, length);
                }

                prefix = "<span class=bodycopyboldred>";
                sufix = "</span>";
                if ( line.ToLower().Contains(prefix) && line.ToLower().Contains("serial number:") )
                {
                    int start = line.ToLower().IndexOf(prefix);
                    // The closing span is searched for after the opening tag. The key is the 29
                    // characters right after it, the length of five dash-separated groups of five
                    // like the key in buttonGetKeyTest. The line needs at least that many
                    // characters after the tag, or Substring throws.
                    int end = line.ToLower().IndexOf(sufix, start + prefix.Length );
                    strKey = line.Substring(end + sufix.Length, 29);
                }
            }

            // True if either a product or a key was found, even if the other is missing.
            if (strProduct == "" && strKey == "")
                return false;
            
            return true;
        }

        private void navigatingHandler(object sender, NavigatingCancelEventArgs e)
        {
        }
        
        /// <summary>
        /// Shows the first 200 characters of the loaded body. It then decodes a fixed key string
        /// with KeyContens.FromKey and displays the decoded contents.
        /// </summary>
        private void buttonGetKeyTest(object sender, RoutedEventArgs e)
        {
            Type t = Type.GetTypeFromCLSID(new Guid("{3050F4E7-98B5-11CF-BB82-00AA00BDCE0B}"));
            object objDocument = myBrowser.Document;
            object objBody = t.InvokeMember("body", BindingFlags.GetProperty, null, objDocument, null);
            object objBodyText = t.InvokeMember("innerHTML", BindingFlags.GetProperty, null, objBody, null);
            string strBodyText = objBodyText.ToString();
            if (strBodyText.Length > 200)
            {
                strBodyText = strBodyText.Substring(0, 200);
                strBodyText += "\r\n... ...";
            }
            MessageBox.Show(strBodyText, "This is data of the webpage. We can analyse it get key.");
            string strKey = "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX";
            MessageBox.Show("This is the test key: \r\n" + strKey, "Test Key");
            TBAUtilities.KeyContens kc = new TBAUtilities.KeyContens();
            kc.FromKey(strKey);
            MessageBox.Show("This is decrypted buy info\r\n" + kc.ToString(), "Buy Info");
        }

        #region language
        [System.Runtime.InteropServices.DllImport("Kernel32.dll")]
        internal static extern int GetUserDefaultUILanguage();

        /// <summary>
        /// Returns a four-hex-digit code for the payload. The full UI language is first matched
        /// against the LangId table. If that fails, its low byte is matched against the Dev table.
        /// Anything unmatched in both falls back to "0409".
        /// </summary>
        public string GetLanguageID() {
            int systemlanguage = GetUserDefaultUILanguage();
            string langid = "0409";
            int dev = 0;
            switch (systemlanguage) {
                case (int)TBAUtilities.Mui.LangId.LANG_ZH_TW:
                    langid = "0404";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_CH_HK:
                    langid = "0405";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_FR_FR:
                    langid = "0406";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_DE_DE:
                    langid = "0407";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_EN:
                    langid = "0409";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_FI_FI:
                    langid = "040b";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_FR_CA:
                    langid = "040c";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_IT_IT:
                    langid = "0410";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_JA_JP:
                    langid = "0411";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_KO_KR:
                    langid = "0412";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_NL_NL:
                    langid = "0413";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_NO_NO:
                    langid = "0414";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_RU_RU:
                    langid = "0419";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_SV_SE:
                    langid = "041d";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_ZH_CN:
                    langid = "0804";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_PT_BR:
                    langid = "0416";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_PT_PT:
                    langid = "0816";
                    break;
                case (int)TBAUtilities.Mui.LangId.LANG_SP_ES:
                    langid = "0c0a";
                    break;
                default:
                    // Keeping only the low 8 bits lets a UI language that has no exact LangId
                    // entry still pick up a code through its low byte.
                    dev = systemlanguage & 0x000000ff;
                    switch (dev) {
                        case (int)TBAUtilities.Mui.Dev.LANG_ZH_TW:
                            langid = "0404";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_CH_HK:
                            langid = "0405";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_FR_FR:
                            langid = "0406";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_DE_DE:
                            langid = "0407";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_EN:
                            langid = "0409";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_SP_ES:
                            langid = "0c0a";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_FI_FI:
                            langid = "040b";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_FR_CA:
                            langid = "040c";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_IT_IT:
                            langid = "0410";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_JA_JP:
                            langid = "0411";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_KO_KR:
                            langid = "0412";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_NL_NL:
                            langid = "0413";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_NO_NO:
                            langid = "0414";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_RU_RU:
                            langid = "0419";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_SV_SE:
                            langid = "041d";
                            break;
                        case (int)TBAUtilities.Mui.Dev.LANG_PT_PT:
                            langid = "0816";
                            break;
                        default:
                            break;
                    }
                    break;
            }
            return langid;
        }
         #endregion
    }
}
