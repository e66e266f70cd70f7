using System;

namespace SyraRia.TBAUtilities
{
    /// <summary>Raised when a list a panel shows has changed.</summary>
    public delegate void RefreshDataDelegate();

    /// <summary>
    /// The remoting object the manager application publishes (URLHandlerServer, SingleCall): a
    /// client such as the product's URL handler asks it to open the purchase panel.
    /// </summary>
    public class URLHandlerObject : MarshalByRefObject
    {
        public delegate void ShowPurchasePanelDelegate(string productname);

        /// <summary>Set by the server that publishes this type; null while no server listens.</summary>
        public static ShowPurchasePanelDelegate ShowPurchasePanel;

        /// <summary>Opens the purchase panel for the product; false when no server is listening.</summary>
        public bool ShowPurchasePanelWithParams(string productname)
        {
            ShowPurchasePanelDelegate show = ShowPurchasePanel;
            if (show == null)
                return false;
            show(productname);
            return true;
        }
    }
}
