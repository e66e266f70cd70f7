/*
 * A WPF panel lists registered website logons in a grid bound to the lstRegWebsiteData data
 * provider, and lets the user reveal or hide passwords, print selected entries, remove entries,
 * mark a quick-launch default and open a site. On Loaded it subscribes to the WebsiteLogon update
 * event and to the button clicks; on Unloaded it unsubscribes and saves edits, and b_WebSiteLoad
 * keeps each of these two steps from running twice in a row. Shared state lives in static lists on
 * WebsiteLogon: m_lstRegisteredWebsites holds the stored entries and lstRevealedWebsites holds the
 * entries whose passwords are shown. Most changes end in m_objWebsitelogon_eventWLOUpdated, which
 * refreshes the provider and toggles the empty-list tip. Edited passwords reach storage only
 * through SaveChangePassword, which runs before revealed entries are hidden or launched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using SyraRia.TBAUtilities;
using System.Windows.Threading;
using System.Diagnostics;
using System.Collections.ObjectModel;
using Xceed.Wpf.DataGrid;
using SyraRia.SharedResources;
using NLog;

namespace SyraRia.FPR
{
    public partial class WebSiteLogonPanel : UserControl
    {
        /// <summary>
        /// Host shell, set from outside; btnPrint_Click reads it to raise bIsInPrinting while
        /// printing, so it must be assigned before a print is started.
        /// </summary>
        public ApplicationShell shell;
        /// <summary>
        /// Static sort state shared by every instance of the panel; it is reset to 0 on load and on
        /// every grid refresh.
        /// </summary>
        public static int nSortType = 0;
        /// <summary>
        /// Static sort field shared by every instance; it is reset to empty together with
        /// nSortType.
        /// </summary>
        public static string strField = string.Empty;
        private WebsiteLogon m_objWebsitelogon;
        /// <summary>
        /// May stay null if the logger lookup throws, so every use below checks for null first.
        /// </summary>
        private Logger m_objLogger;
        private CQuickLaunchUtilities m_objCQuickLaunchUtilities;
        /// <summary>
        /// True between a handled Loaded and the next Unloaded. WPF can raise these events more
        /// than once for the same control, and this flag stops handlers from being attached twice
        /// or detached when they were never attached.
        /// </summary>
        public bool b_WebSiteLoad;
        /// <summary>
        /// Reports the module as on to the WebsiteLogon object; it has no effect on the grid.
        /// </summary>
        public void UpdateStatus()
        {
            m_objWebsitelogon.UpdataWebsiteLogonStatus((int)SyraRia.WLO.eWebLogOnStatus.WebLogOn_Module_On);
        }

        public WebSiteLogonPanel()
        {
            // Created before the logger and InitializeComponent, so the field is never null once
            // the control exists.
            m_objWebsitelogon = new WebsiteLogon();
            try
            {
                m_objLogger = NLog.LogManager.GetLogger("SyraRia.FPR.log");
            }
            catch (Exception)
            {
                m_objLogger = null;
            }
            
            InitializeComponent();

            b_WebSiteLoad = false;
            
            // Localizes labels, tooltips and column headers; if any step throws, the remaining
            // labels are skipped but construction still completes.
            try
            {
                TBAUtilities.ProjectGlobal.LoadStrings(LayoutRoot);
                
                Mui.SetString(this.btnPrint, 323);
                this.btnPrint.ToolTip = Mui.GetString(324);
                Mui.SetString(this.btnRevealPWD, 342);
                this.btnRevealPWD.ToolTip = Mui.GetString(178);
                Mui.SetString(this.btnHidePassword, 236);
                Mui.SetString(this.BtnRemove, 171);
                this.BtnRemove.ToolTip = Mui.GetString(173);

                // Header order follows the XAML column order of GridWebsites, so columns 0 to 3
                // must exist there.
                GridView gridview = this.GridWebsites.View as GridView;
                gridview.Columns[0].Header = Mui.GetString(670);
                gridview.Columns[1].Header = Mui.GetString(494);
                gridview.Columns[2].Header = Mui.GetString(477);
                gridview.Columns[3].Header = Mui.GetString(305);

                Mui.SetString(m_WebSiteLogonPanelRegisterWebSite, 332);
                Mui.SetString(m_WebSiteLogonPanelStep1, 120);
                Mui.SetString(m_WebSiteLogonPanelStep2, 124);
                Mui.SetString(m_WebSiteLogonPanelStep3, 125);

                // Only columns 0, 3 and 4 of the print grid get titles here; the other columns
                // keep the titles set in XAML.
                GridPrint.Columns[0].Title = Mui.GetString(494);
                GridPrint.Columns[3].Title = Mui.GetString(477);
                GridPrint.Columns[4].Title = Mui.GetString(305);


            }
            catch (Exception)
            {

            }

            

            // Event arguments are ignored; the real work is in the guarded Loaded and Unloaded
            // methods.
            this.Loaded += (e,i) => WebSiteLogonPanelLoaded();
            this.Unloaded += (e, i) => WebSiteLogonPanelUnloaded();

        }

        public void WebSiteLogonPanelLoaded()
        {
            if (b_WebSiteLoad == false)
            {
                try
                {
                    // Subscribes to the WebsiteLogon source before attaching the local handler,
                    // the reverse of the order used in WebSiteLogonPanelUnloaded.
                    m_objWebsitelogon.SubscribetoWLOEvent();
                    m_objWebsitelogon.eventWLOUpdated += new RefreshDataDelegate(m_objWebsitelogon_eventWLOUpdated);
                    BtnRemove.Click += new RoutedEventHandler(btnRemove_Click);
                    btnHidePassword.Click += new RoutedEventHandler(btnHidePassword_Click);
                    btnRevealPWD.Click += new RoutedEventHandler(btnShowPassword_Click);
                    btnPrint.Click += new RoutedEventHandler(btnPrint_Click);
                    // Passwords always start hidden when the panel is shown, because the revealed
                    // list is emptied before the first refresh.
                    WebsiteLogon.lstRevealedWebsites.Clear();

                    //Cleanup all the field. 
                    strField = string.Empty;
                    nSortType = 0;

                    // Refresh makes the provider run its query again, so the grid picks up the
                    // current contents of m_lstRegisteredWebsites.
                    ObjectDataProvider Query = (ObjectDataProvider)this.FindResource("lstRegWebsiteData");
                    Query.Refresh();

                    // The tip is shown only when no website is registered.
                    if (WebsiteLogon.m_lstRegisteredWebsites.Count > 0)
                    {
                        WLOTip.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        WLOTip.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception)
                { }

                b_WebSiteLoad = true;
            }
        }

        public void WebSiteLogonPanelUnloaded()
        {
            if (b_WebSiteLoad == true)
            {
                try
                {
                    // A new delegate can remove the earlier one because delegates compare equal
                    // when they have the same target and method.
                    m_objWebsitelogon.eventWLOUpdated -= new RefreshDataDelegate(m_objWebsitelogon_eventWLOUpdated);
                    m_objWebsitelogon.UnSubscribetoWLOEvent();
                    BtnRemove.Click -= new RoutedEventHandler(btnRemove_Click);
                    btnHidePassword.Click -= new RoutedEventHandler(btnHidePassword_Click);
                    btnRevealPWD.Click -= new RoutedEventHandler(btnShowPassword_Click);
                    btnPrint.Click -= new RoutedEventHandler(btnPrint_Click);
                    // Saves edited passwords and re-masks them whenever the panel is unloaded, so
                    // revealed passwords are not left in the revealed list.
                    UpdateData();
                }
                catch (Exception)
                { }

                b_WebSiteLoad = false;
            }
        }

        /// <summary>
        /// Shared refresh path, called by the WebsiteLogon update event and directly after reveal,
        /// hide, remove and launch. It clears the sort state, re-queries the provider and shows the
        /// tip only when the list is empty.
        /// </summary>
        private void m_objWebsitelogon_eventWLOUpdated()
        {
            strField = string.Empty;
            nSortType = 0;
            ObjectDataProvider Query = (ObjectDataProvider)this.FindResource("lstRegWebsiteData");
            Query.Refresh();

            if (WebsiteLogon.m_lstRegisteredWebsites.Count > 0)
            {
                WLOTip.Visibility = Visibility.Hidden;
            }
            else
            {
                WLOTip.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Puts the reveal/hide buttons back into their hidden-password state, saves any edits,
        /// then empties the revealed list. The save runs first because SaveChangePassword reads the
        /// grid while it still holds the revealed values.
        /// </summary>
        public void UpdateData()
        {
            btnRevealPWD.Visibility = System.Windows.Visibility.Visible;
            btnHidePassword.Visibility = System.Windows.Visibility.Hidden;
            SaveChangePassword();
            WebsiteLogon.lstRevealedWebsites.Clear();
        }

        public void OnCellEditEnding(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Prints the selected entries with their stored passwords. The outer loop runs at most
        /// once: its first item is used to check permission through ShowPasswordDetails and to ask
        /// for confirmation, and every path then ends in break.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // If SelectedItems cannot be cast to IList<object>, the cast yields null and Count
            // then throws.
            var selectedSites = GridWebsites.SelectedItems as IList<object>;
            if (selectedSites.Count == 0)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("lstRegisteredWebsite.Count = 0");
                }
                return;
            }

            if (m_objLogger != null)
            {
                m_objLogger.Trace("lstRegisteredWebsite.Count = " + selectedSites.Count);
            }

            foreach (RegisteredWebsite site in selectedSites)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Trace("objRegisteredWedsite..Address =  " + site.Address);
                }

                // Mode 2 is passed here, compared with 1 in the reveal path; a false result stops
                // printing before any dialog is shown.
                if (!m_objWebsitelogon.ShowPasswordDetails(site.Address, 2))
                {
                    break;
                }

                //Need password to proceed printing.
                SyraRiaMessageBox MBWindow = new SyraRiaMessageBox();
                bool bPrint = MBWindow.ShowMyDialog(

                    Mui.GetString(531)
                    , (int)SyraRiaMessageBox.ButtonMode.MODE_YESNO);
                if (bPrint == false)
                {
                    break;
                }

                // Builds a separate list of new objects so the print grid never shares instances
                // with GridWebsites.
                ObservableCollection<RegisteredWebsite> lstTemp = new ObservableCollection<RegisteredWebsite>();
                RegisteredWebsite objRegisteredWebsite = new RegisteredWebsite();
                
                // For each selected entry, the matching stored entry (same Address and UserName)
                // provides the password, user name and site name. If nothing matches, an empty
                // RegisteredWebsite is still added.
                foreach (RegisteredWebsite siteToPrint in selectedSites)
                {
                    foreach (RegisteredWebsite registeredsite in WebsiteLogon.m_lstRegisteredWebsites)
                    {
                        if (registeredsite.Address== siteToPrint.Address && registeredsite.UserName == siteToPrint.UserName)
                        {
                            objRegisteredWebsite.Password = registeredsite.Password;
                            objRegisteredWebsite.UserName = registeredsite.UserName;
                            objRegisteredWebsite.WebSiteName = registeredsite.WebSiteName;
                            break;
                        }

                    }
                    lstTemp.Add(objRegisteredWebsite);
                    // A fresh object is made after each Add; without it, every row in lstTemp
                    // would point to the same instance.
                    objRegisteredWebsite = new RegisteredWebsite();
                }
                // The flag stays raised only for the synchronous Print call and is lowered right
                // after it.
                shell.bIsInPrinting = true;

                GridPrint.ItemsSource = lstTemp;
                GridPrint.UpdateLayout();

                GridPrint.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                GridPrint.Print(true);

                shell.bIsInPrinting = false;
                break;
            }


        }

        /// <summary>
        /// Reveals passwords for all selected entries after ShowPasswordDetails with mode 1
        /// succeeds. As in printing, the outer loop exits on its first item, and the inner loop
        /// adds every selected entry to the revealed list.
        /// </summary>
        private void btnShowPassword_Click(object sender, RoutedEventArgs e)
        {
            var selectedSites = GridWebsites.SelectedItems as IList<object>;
            
            if (selectedSites.Count == 0)
            {
                return;
            }
            foreach (RegisteredWebsite site in selectedSites)
            {
                if (!m_objWebsitelogon.ShowPasswordDetails(site.Address, 1))
                {
                    break;
                }
                foreach (RegisteredWebsite siteToReveal in selectedSites)
                {
                    // lstRevealedWebsites holds the entries whose passwords are revealed. Adding to
                    // it and then refreshing is what makes the grid show them.
                    WebsiteLogon.lstRevealedWebsites.Add(siteToReveal);
                }


                // The refresh below rebuilds the grid items, which can clear the selection, so the
                // index is saved before it and restored after it.
                int lastSelectedIndex = GridWebsites.SelectedIndex;
                // the grid contains unencrypted data.
                m_objWebsitelogon_eventWLOUpdated();
                GridWebsites.SelectedIndex = lastSelectedIndex;
                // Swaps the buttons so that only Hide is offered while passwords are revealed.
                btnRevealPWD.Visibility = System.Windows.Visibility.Hidden;
                btnHidePassword.Visibility = System.Windows.Visibility.Visible;
                break;
            }

        }

        /// <summary>
        /// Walks the rows now in GridWebsites and matches each one to a stored entry by Address and
        /// UserName. A row still showing the nine-asterisk mask gets the stored password copied
        /// back; a row whose password differs from the stored one marks a change. Example: three
        /// rows where one password was edited from abc to abd set bPasswordChanged, and all three
        /// rows are sent to UpdataWebsiteLogonData. If no password differs, nothing is written.
        /// </summary>
        private void SaveChangePassword()
        {
            bool bPasswordChanged = false;

            ObservableCollection<RegisteredWebsite> lstCollection = new ObservableCollection<RegisteredWebsite>();
            System.Windows.Controls.ItemCollection lstRegistration = GridWebsites.Items;

            if (lstRegistration != null)
            {
                for (int i = 0; i < lstRegistration.Count; i++)
                {
                    RegisteredWebsite site = (RegisteredWebsite)lstRegistration.GetItemAt(i);
                    foreach (RegisteredWebsite storedSite in WebsiteLogon.m_lstRegisteredWebsites)
                    {
                        if (storedSite.Address == site.Address && storedSite.UserName == site.UserName)
                        {
                            // The mask is compared exactly, so a password typed as nine asterisks
                            // is treated as unchanged and replaced by the stored value.
                            if (site.Password == "*********")
                            {
                                site.Password = storedSite.Password;
                                break;
                            }
                            else if (site.Password != storedSite.Password)
                            {
                                
                                bPasswordChanged = true;
                            }
                            break;
                        }
                    }

                    // Every row is added, including rows with no stored match, because the update
                    // receives the whole list and not just the changed rows.
                    lstCollection.Add(site);

                }
            }


            if (bPasswordChanged && lstCollection != null)
            {
                m_objWebsitelogon.UpdataWebsiteLogonData(lstCollection);
            }
        }

        /// <summary>
        /// Saves before clearing the revealed list. After the refresh the grid shows masked values,
        /// and the edited text would no longer be readable.
        /// </summary>
        private void btnHidePassword_Click(object sender, RoutedEventArgs e)
        {
            SaveChangePassword();
            WebsiteLogon.lstRevealedWebsites.Clear();
            this.m_objWebsitelogon_eventWLOUpdated();
            btnHidePassword.Visibility = System.Windows.Visibility.Hidden;
            btnRevealPWD.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Removes the selected entries, then refreshes the grid.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            var selectedSites = GridWebsites.SelectedItems as IList<object>;
            if (selectedSites.Count == 0)
            {
                return;
            }

            // When the selection covers as many entries as are stored, everything is removed in
            // one call; otherwise each entry is removed by its Address and UserName pair.
            if (selectedSites.Count == WebsiteLogon.m_lstRegisteredWebsites.Count)
            {
                m_objWebsitelogon.RemoveAllWebsite();
            }
            else
            {
                foreach (RegisteredWebsite site in selectedSites)
                {
                    m_objWebsitelogon.RemoveProfile(site.Address, site.UserName);
                }
            }

            m_objWebsitelogon_eventWLOUpdated();
        }

        /// <summary>
        /// Handles the quick-launch default radio button in a row. When it is checked, the stored
        /// entry with the same Address and UserName takes the row's DefaultInQL value, and every
        /// other entry with that Address but a different UserName loses its default. Each address
        /// therefore keeps at most one default. Example: entries a.com/u1 and a.com/u2 where u1 is
        /// the default; checking u2 sets u2 and clears u1.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                var ws = ((System.Windows.Controls.RadioButton)sender).DataContext as RegisteredWebsite;
                string clickedWebSiteAddress = ws.Address;
                if (!string.IsNullOrEmpty(clickedWebSiteAddress))
                {
                    if (((System.Windows.Controls.RadioButton)sender).IsChecked == true)
                    {
                        foreach (RegisteredWebsite rWebSite in WebsiteLogon.m_lstRegisteredWebsites)
                        {
                            if (rWebSite.Address == ws.Address && rWebSite.UserName == ws.UserName)
                            {
                                if (rWebSite.DefaultInQL != ws.DefaultInQL)
                                {
                                    rWebSite.DefaultInQL = ws.DefaultInQL;
                                }
                            }
                            else if (rWebSite.Address == ws.Address && rWebSite.UserName != ws.UserName)
                            {
                                if (rWebSite.DefaultInQL == true)
                                {
                                    rWebSite.DefaultInQL = false;
                                }
                            }
                        }
                        // The whole stored list is saved after the loop, even if nothing changed.
                        m_objWebsitelogon.UpdataWebsiteLogonData(WebsiteLogon.m_lstRegisteredWebsites);
                    }

                    // The grid is refreshed even when the button was unchecked, so the row always
                    // shows the stored state.
                    ObjectDataProvider Query = (ObjectDataProvider)this.FindResource("lstRegWebsiteData");
                    Query.Refresh();
                }
            }
            catch (Exception ex)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error("error in RadioButton_Checked: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Opens the clicked link. Before launching, any revealed entries for that address are
        /// saved and re-masked.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The address is the ToString of the bound item, so it depends on what that item's
                // ToString returns.
                string strFullAddress = ((System.Windows.Documents.Hyperlink)sender).DataContext.ToString();

                if (WebsiteLogon.lstRevealedWebsites.Count > 0)
                {
                    SaveChangePassword();
                    List<RegisteredWebsite> lstTemp = new List<RegisteredWebsite>();
                    foreach (RegisteredWebsite site in WebsiteLogon.lstRevealedWebsites)
                    {
                        // Addresses are compared without regard to case by lowering both sides;
                        // one address can match several revealed entries with different user
                        // names.
                        if (site.FullAddress.ToLower() == strFullAddress.ToLower())
                        {
                            lstTemp.Add(site);
                        }
                    }

                    // Matches are collected first and removed afterwards, because removing items
                    // from a list while enumerating it with foreach throws.
                    if (lstTemp.Count > 0)
                    {
                        foreach (RegisteredWebsite site in lstTemp)
                        {
                            WebsiteLogon.lstRevealedWebsites.Remove(site);
                        }
                    }

                    this.m_objWebsitelogon_eventWLOUpdated();
                    // The Hide button is swapped back only when no revealed entry remains.
                    if (WebsiteLogon.lstRevealedWebsites.Count == 0)
                    {
                        btnHidePassword.Visibility = System.Windows.Visibility.Hidden;
                        btnRevealPWD.Visibility = System.Windows.Visibility.Visible;
                    }
                }

                // The quick-launch helper is created on first use and then reused.
                if (m_objCQuickLaunchUtilities == null)
                {
                    m_objCQuickLaunchUtilities = new CQuickLaunchUtilities();
                }

                Process p = null;
                // Addresses that are not executables go through the quick-launch helper; .exe
                // paths are started directly as processes.
                if (IsApp(strFullAddress) == false)
                {
                    List<string> list = new List<string>();
                    list.Add(strFullAddress);
                    m_objCQuickLaunchUtilities.LaunchWebsite(list);
                }
                else
                {
                    p = new Process();
                    p.StartInfo = new ProcessStartInfo(strFullAddress);
                    p.Start();
                }
                
            }
            catch (Exception ex)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error("error in Hyperlink_Click: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// True only when the string ends in .exe, checked without regard to case. Example:
        /// C:\Tools\App.EXE gives true, example.com gives false, and null gives false.
        /// </summary>
        private bool IsApp(string strSite)
        {
            bool bresult = false;
            if (strSite != null)
            {
                bresult = strSite.ToLower().EndsWith(".exe");
            }
            return bresult;
        }

        /// <summary>
        /// Fixes the first and last column widths. Columns 1 and 2 are set to 1 and then cleared so
        /// they return to automatic width, which makes WPF measure them again against their current
        /// content.
        /// </summary>
        private void AutoSizeColumns()
        {
            GridView gridView = this.GridWebsites.View as GridView;
            gridView.Columns[0].Width = 150;
            gridView.Columns[1].Width = 1;
            gridView.Columns[1].ClearValue(GridViewColumn.WidthProperty);
            gridView.Columns[2].Width = 1;
            gridView.Columns[2].ClearValue(GridViewColumn.WidthProperty);
            gridView.Columns[3].Width = 125;

        }

        /// <summary>
        /// Opens the selected grid entry, with the same save and re-mask step as Hyperlink_Click.
        /// Unlike that method, it starts a process for web addresses too instead of using the
        /// quick-launch helper.
        /// </summary>
        private void LaunchWebSite()
        {
            try
            {
                // With nothing selected, SelectedItem is null and the method returns without any
                // effect.
                RegisteredWebsite ws = (RegisteredWebsite)GridWebsites.SelectedItem;
                if (ws == null)
                {
                    return;
                }

                if (WebsiteLogon.lstRevealedWebsites.Count > 0)
                {
                    SaveChangePassword();
                    List<RegisteredWebsite> lstTemp = new List<RegisteredWebsite>();
                    foreach (RegisteredWebsite site in WebsiteLogon.lstRevealedWebsites)
                    {
                        if (site.FullAddress.ToLower() == ws.FullAddress.ToLower())
                        {
                            lstTemp.Add(site);
                        }
                    }

                    if (lstTemp.Count > 0)
                    {
                        foreach (RegisteredWebsite site in lstTemp)
                        {
                            WebsiteLogon.lstRevealedWebsites.Remove(site);
                        }
                    }

                    this.m_objWebsitelogon_eventWLOUpdated();
                    if (WebsiteLogon.lstRevealedWebsites.Count == 0)
                    {
                        btnHidePassword.Visibility = System.Windows.Visibility.Hidden;
                        btnRevealPWD.Visibility = System.Windows.Visibility.Visible;
                    }
                }



                if (m_objCQuickLaunchUtilities == null)
                {
                    m_objCQuickLaunchUtilities = new CQuickLaunchUtilities();
                }

                Process p = null;
                if (IsApp(ws.FullAddress) == false)
                {
                    string strTemp = ws.FullAddress;
                    if (!strTemp.StartsWith("http"))
                    {
                        strTemp = strTemp.Insert(0, "http://");
                    }
                    p = new Process();
                    p.StartInfo = new ProcessStartInfo(strTemp);
                    p.Start();
                }
                else
                {
                    p = new Process();
                    p.StartInfo = new ProcessStartInfo(ws.FullAddress);
                    p.Start();
                }

                
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, unlike the full ToString logged by
                // the other handlers.
                if (m_objLogger != null)
                {
                    m_objLogger.Error(ex.Message);
                }
            }
        }
               
        #region Mouse Click

        /// <summary>
        /// Clicking a site logo launches the selected entry, not necessarily the row the logo
        /// belongs to.
        /// </summary>
        private void _wsLogo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.LaunchWebSite();
        }

        /// <summary>
        /// A double-click anywhere in the grid launches the currently selected entry.
        /// </summary>
        private void GridWebsites_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.LaunchWebSite();
        }

        #endregion
    }
}
