/*
 * Lets the current Windows user delete enrolled fingerprint users or single fingers, and import or
 * export user profiles as passphrase-protected .tsd files. Deletions go through the
 * CWebsiteLogOnDatastore and CEnrollmentModule singletons. Afterwards the two ObjectDataProvider
 * resources are refreshed so both grids rebind, and when the session user has no fingers left the
 * controller clears EnrolledUser and opens the SetupFp page. Selection counts are compared with
 * ManageUser's static lists to pick a bulk path, and membership of the "Administrator" group
 * widens that path to every user. Passphrase and fingerprint verification results come back
 * through callbacks that write fields, and those fields are read right after the dialog or verify
 * call returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using SyraRia.EDS;
using SyraRia.OAE.Domain;
using SyraRia.ProfileManagement;
using SyraRia.SharedResources;
using System.Windows.Data;
using NLog;
using SyraRia.TBAUtilities;
using SyraRia.FPR.Dialog;
using SyraRia.ENRL;
using SyraRia.WDS;
using SyraRia.AUTH;

namespace SyraRia.FPR
{
    /// <summary>
    /// Interaction logic for ManageUsers.xaml
    /// </summary>
    public partial class ManageUsers : System.Windows.Controls.UserControl
    {
        #region constructors

        /// <summary>
        /// Assigned by the host. The import and export handlers write its m_ParentWindow, so it
        /// must be set before either button is used.
        /// </summary>
        public ApplicationShell shell;
        /// <summary>
        /// Source of eventManageUserUpdate. The subscription is added on Loaded and removed on
        /// Unloaded, so a control that is shown repeatedly holds one handler at a time.
        /// </summary>
        private ManageUser m_objManageuser;
        /// <summary>
        /// Null when logger creation or the group lookup throws in the constructor, which is why
        /// every use is guarded by a null check.
        /// </summary>
        private NLog.Logger m_objLogger = null;
        /// <summary>
        /// Static, so it is shared by every instance and overwritten by each constructor that
        /// completes the lookup. The delete and OK handlers compare it with the literal
        /// "Administrator".
        /// </summary>
        private static string m_UserGroup = null;
        /// <summary>
        /// Written only by PasswordEventHandler and read right after passphrase.ShowDialog returns;
        /// false makes import and export stop.
        /// </summary>
        private bool m_PasswordStatus;
        /// <summary>
        /// Passphrase delivered by the same callback and passed unchanged to the profile import and
        /// export calls.
        /// </summary>
        private string m_strCorrectPassword = "";
        /// <summary>
        /// Cleared at the start of VerifyCurrentSessionUser and set true only when
        /// VerificationUpdateForFPR receives VERIFIED.
        /// </summary>
        private bool m_bverifyuser;

        /// <summary>
        /// Localizes captions and column titles, then creates the ManageUser source, the logger and
        /// the current user's group, and hooks Loaded and Unloaded. Any localization failure is
        /// swallowed, so the control still builds with its XAML defaults.
        /// </summary>
        public ManageUsers()
        {
            InitializeComponent();
            try
            {
                ProjectGlobal.LoadStrings(LayoutRoot);
                Mui.SetString(m_ManageUersManageUsers, "account-edit");
                // Column indices follow the column order declared in the XAML. Reordering the
                // columns there changes which header gets which text.
                dataGrid1.Columns[0].Title = Mui.GetString("user"); 
                dataGrid1.Columns[1].Title = Mui.GetString("user-name");
                dataGrid1.Columns[2].Title = Mui.GetString("account-balance-wallet");
                Mui.SetString(m_ManageUersImportUsers, "archive");
                Mui.SetString(m_ManageUersExportSelectedUsers, "file-export");
                Mui.SetString(m_ManageUersDeleteSelectedUsers, "delete");
                Mui.SetString(m_ManageUersManageUsersFingers, "fingerprint");
                dataGrid2.Columns[0].Title = Mui.GetString("user");
                dataGrid2.Columns[1].Title = Mui.GetString("user-name");
                dataGrid2.Columns[2].Title = Mui.GetString("sitemap");
                dataGrid2.Columns[3].Title = Mui.GetString("sitemap");
                Mui.SetString(button1, "ok");
                m_ManageUersImportUsers.ToolTip = Mui.GetString("tooltip-import-users");
                m_ManageUersExportSelectedUsers.ToolTip = Mui.GetString("tooltip-export-users");
            }
            catch (Exception)
            {
            }

            // Created outside both try blocks, so the Loaded and Unloaded handlers have an object
            // to subscribe to even if logging setup fails.
            m_objManageuser = new ManageUser();

            try
            {
                m_objLogger = LogManager.GetLogger("SyraRia.FPR.log");
                m_objLogger.Trace("entet ManageUsers()");
                CLoginUserUtilities objCLoginUserUtilities = new CLoginUserUtilities();
                // If this lookup throws, the catch nulls the logger and m_UserGroup keeps whatever
                // value the static already held.
                m_UserGroup = objCLoginUserUtilities.GetCurrentUserGroup();
            }
            catch (Exception ex)
            {
                m_objLogger = null;
            }
            // Subscribing to the ManageUser update event is deferred to Loaded, so each load and
            // unload pair adds and removes exactly one handler.
            this.Loaded += (sender, e) => ManageUsersLoaded();
            this.Unloaded += (sender, e) => ManageUsersUnloaded();

        }

        #endregion
        #region functions

        /// <summary>
        /// Runs each time the control enters the visual tree. It hooks the update event and
        /// refreshes both data providers so the grids show current enrollment data. A failure here,
        /// such as a missing resource key, is swallowed.
        /// </summary>
        private void ManageUsersLoaded()
        {
            try
            {
            // This is added on every Loaded, so it relies on the matching Unloaded removal to
            // avoid duplicate refreshes.
            m_objManageuser.eventManageUserUpdate += new RefreshDataDelegate(m_objManageUser_eventManageUserUpdate);
            ObjectDataProvider objDataProvider = (ObjectDataProvider)this.FindResource("lstAllEnrolledUser");
            objDataProvider.Refresh();
            ObjectDataProvider objInfoDataProvider = (ObjectDataProvider)this.FindResource("lstAllEnrolledUserInfo");
            objInfoDataProvider.Refresh();

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Removing with a new delegate instance works because delegate equality compares the
        /// target object and method, not the instance.
        /// </summary>
        private void ManageUsersUnloaded()
        {
            try
            {
                m_objManageuser.eventManageUserUpdate -= new RefreshDataDelegate(m_objManageUser_eventManageUserUpdate);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Refreshes both providers so the user grid and the finger grid rebind. It is raised by
        /// ManageUser and also called directly after each delete, import or export. There is no
        /// catch here, so a FindResource failure goes to the caller.
        /// </summary>
        void m_objManageUser_eventManageUserUpdate()
        {
            if (m_objLogger != null)
            {
                m_objLogger.Trace("enter m_objManageUser_eventManageUserUpdate()");
            }
            ObjectDataProvider objDataProvider = (ObjectDataProvider)this.FindResource("lstAllEnrolledUser");
            objDataProvider.Refresh();
            ObjectDataProvider objInfoDataProvider = (ObjectDataProvider)this.FindResource("lstAllEnrolledUserInfo");
            objInfoDataProvider.Refresh();
        }

        /// <summary>
        /// Removes one user from the website logon store first, then from the enrollment module. It
        /// does no sensor check and shows no prompt; callers handle both.
        /// </summary>
        public void DeleteUserData(string strUserName, string strDomainName)
        {
            CWebsiteLogOnDatastore obCWebsiteLogOnDatastore = CWebsiteLogOnDatastore.GetInstance();
            obCWebsiteLogOnDatastore.CleanUpUser(strUserName, strDomainName);
            CEnrollmentModule objCEnrollmentModule = CEnrollmentModule.GetInstance();
            objCEnrollmentModule.DeleteEnrolledUser(strUserName, strDomainName);
        }

        /// <summary>
        /// Deletes one finger with a confirmation guard for the user's last finger. It returns
        /// silently if no sensor is connected. GetEnrolledFingerIDs returns the count and fills
        /// fingers. When exactly one finger is enrolled and it is the requested one, removing it
        /// would leave an empty record, so it asks, and on OK removes the whole user. If the single
        /// enrolled finger is a different one, nothing happens. Any other count deletes only that
        /// finger ID.
        /// </summary>
        public void DeleteOneFinger(string strUserName, string strDomainName, eFingerType fingerIndex)
        {
            try
            {
                if (!CEnrollmentModule.GetInstance().IsSensorConnected())
                    return;
                int[] fingers;
                int iCount = CEnrollmentModule.GetInstance().GetEnrolledFingerIDs(strUserName, strDomainName, out fingers);
                // Example: a user with only RIndex enrolled and fingerIndex RIndex gets a prompt,
                // and OK deletes the user. With LThumb and RIndex enrolled, the count is 2, so
                // only RIndex is removed and no prompt is shown.
                if (iCount == 1)
                {
                    if (fingers[0] == (int)fingerIndex)
                    {
                        SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox();
                        if (obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("info-select-sensor"), MessageBoxButton.OKCancel))
                        {
                            DeleteUserData(strUserName, strDomainName);
                            if (m_objLogger != null)
                            {
                                m_objLogger.Trace("Selected finger removed successfully");
                            }
                        }
                    }
                }
                else
                {
                    CEnrollmentModule.GetInstance().DeleteEnrolledFinger(strUserName, strDomainName, (int)fingerIndex);
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Selected finger removed successfully");
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including failures inside DeleteUserData, are logged and not
                // rethrown, so a batch loop continues with the next row.
                if (m_objLogger != null)
                {
                    m_objLogger.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Same rules as DeleteOneFinger but without a prompt, because its caller has already
        /// confirmed the whole batch. When called per selected row, a user whose fingers are all
        /// selected loses fingers one at a time until the last call finds iCount == 1 and removes
        /// the whole user.
        /// </summary>
        public void DeleteSelectFinger(string strUserName, string strDomainName, eFingerType fingerIndex)
        {
            try
            {
                if (!CEnrollmentModule.GetInstance().IsSensorConnected())
                    return;
                int[] fingers;
                int iCount = CEnrollmentModule.GetInstance().GetEnrolledFingerIDs(strUserName, strDomainName, out fingers);

                if (iCount == 1)
                {
                    if (fingers[0] == (int)fingerIndex)
                    {
                        DeleteUserData(strUserName, strDomainName);
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("Selected finger removed successfully");
                        }
                    }
                }
                else
                {
                    CEnrollmentModule.GetInstance().DeleteEnrolledFinger(strUserName, strDomainName, (int)fingerIndex);
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("Selected finger removed successfully");
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Clears every user from the logon store, then every enrolled user from the enrollment
        /// module. Callers must confirm first.
        /// </summary>
        public void DeleteAllUserData()
        {
            CWebsiteLogOnDatastore obCWebsiteLogOnDatastore = CWebsiteLogOnDatastore.GetInstance();
            obCWebsiteLogOnDatastore.CleanUpAllUser();
            CEnrollmentModule.GetInstance().DeleteAllEnrolledUser();
        }

        /// <summary>
        /// Deletes the users selected in the user grid after one confirmation. An Administrator who
        /// selects every listed user gets a full wipe through DeleteAllUserData. Any other
        /// selection, including a non-administrator selecting all rows, is deleted user by user.
        /// The page moves to fingerprint setup only when the session user has no fingers left. It
        /// returns without a message if the sensor is disconnected.
        /// </summary>
        void btnDeleteSelectUsers_Click(object sender, RoutedEventArgs e)
        {
            if (!CEnrollmentModule.GetInstance().IsSensorConnected())
                return;
            IList<object> lstSelectedUsers = dataGrid1.SelectedItems;

            if (lstSelectedUsers != null)
            {
                // Example: with 3 users listed and 3 selected, the group "Administrator" takes
                // this branch. The same selection for any other group falls through to the
                // per-user loop.
                if (lstSelectedUsers.Count == ManageUser.m_lstManageUserData.Count && m_UserGroup == "Administrator")
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("delete all user");
                    }
                    SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox();
                    if (obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("info-select-sensor"), MessageBoxButton.OKCancel))
                    {
                        // Enrollment data has just been wiped, so EnrolledUser is cleared and
                        // navigation is unconditional here; no finger count is checked.
                        DeleteAllUserData();
                        m_objManageUser_eventManageUserUpdate();
                        // Only an accepted confirmation clears the enrolled flag and leaves this
                        // screen.
                        ApplicationController.Current.EnrolledUser = false;
                        ApplicationController.Current.NavigateToSyraRiaManager(FPRPage.SetupFp);
                    }
                    // Returns whether or not the prompt was accepted, so a cancelled wipe never
                    // reaches the per-user branch.
                    return;
                }
                else
                {
                    SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox();
                    if (obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("info-select-sensor"), MessageBoxButton.OKCancel))
                    {
                        // Selected items are cast to ManageUserData, so the user grid must be
                        // bound to items of that type.
                        foreach (ManageUserData objManageUserData in lstSelectedUsers)
                        {
                            DeleteUserData(objManageUserData.UserName, objManageUserData.DomainName);

                        }
                        m_objManageUser_eventManageUserUpdate();
                        // Counts the session user's fingers, not the deleted users'. Deleting only
                        // other accounts keeps this page open.
                        if (GetFingerCount() == 0)
                        {
                            ApplicationController.Current.EnrolledUser = false;
                            ApplicationController.Current.NavigateToSyraRiaManager(FPRPage.SetupFp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the enrolled finger count for the current Windows session user and domain; the
        /// ID array is discarded.
        /// </summary>
        public int GetFingerCount()
        {
            int[] fingers;
            return CEnrollmentModule.GetInstance().GetEnrolledFingerIDs(System.Environment.UserName, System.Environment.UserDomainName, out fingers);
        }

        /// <summary>
        /// Maps a display finger name to eFingerType; unknown text yields none.
        /// </summary>
        eFingerType FingerTypeToIndex(string strFingerName)
        {
            // Starts at none, so any text that no case matches returns none.
            eFingerType fingerType = eFingerType.none;

            // String switches compare ordinally and are case-sensitive; "left thumb" in lower case
            // returns none.
            switch (strFingerName)
            {
                case "Select All Fingers":
                    fingerType = eFingerType.AllFingers;
                    break;
                case "Left Thumb":
                    fingerType = eFingerType.LThumb;
                    break;
                case "Left Index":
                    fingerType = eFingerType.LIndex;
                    break;
                case "Left Middle":
                    fingerType = eFingerType.LMiddle;
                    break;
                case "Left Ring":
                    fingerType = eFingerType.LRing;
                    break;
                case "Left Pinkie":
                    fingerType = eFingerType.LPinkie;
                    break;
                case "Right Thumb":
                    fingerType = eFingerType.RThumb;
                    break;
                case "Right Index":
                    fingerType = eFingerType.RIndex;
                    break;
                case "Right Middle":
                    fingerType = eFingerType.RMiddle;
                    break;
                case "Right Ring":
                    fingerType = eFingerType.RRing;
                    break;
                case "Right Pinkie":
                    fingerType = eFingerType.RPinkie;
                    break;
            }
            return fingerType;
        }


        /// <summary>
        /// Deletes the rows selected in the finger grid. If every listed finger row is selected,
        /// one confirmation leads to a full wipe for an Administrator, or to removal of the session
        /// user's data otherwise, and then navigation to setup. Otherwise the selection is tallied
        /// per user to choose between a single up-front confirmation and per-finger prompts.
        /// </summary>
        void btnOkClick(object sender, RoutedEventArgs e)
        {
            IList<object> lstSelectedFingers = dataGrid2.SelectedItems;

            if (lstSelectedFingers != null)
            {
                // The comparison is against ManageUser.m_lstUserData, the finger-row list, not the
                // per-user list used by the user grid.
                if (lstSelectedFingers.Count == ManageUser.m_lstUserData.Count)
                {

                    SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox();
                    if (obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("info-select-sensor"), MessageBoxButton.OKCancel))
                    {
                        if (m_UserGroup == "Administrator")
                        {
                            // An Administrator who selects every finger row removes all users;
                            // anyone else removes only their own session account.
                            DeleteAllUserData();
                        }
                        else
                        {
                            DeleteUserData(System.Environment.UserName, System.Environment.UserDomainName);
                        }
                        m_objManageUser_eventManageUserUpdate();
                        ApplicationController.Current.EnrolledUser = false;
                        ApplicationController.Current.NavigateToSyraRiaManager(FPRPage.SetupFp);
                    }
                    // Returns even when cancelled, so the partial-delete logic below runs only for
                    // partial selections.
                    return;
                }
                else
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("delete some finger");
                    }
                    // Builds one tally entry per distinct user and domain. Example: rows (alice,
                    // LThumb), (alice, RIndex), (bob, LIndex) give alice = 2 and bob = 1.
                    List<ManageUserData> lstManageUserData = new List<ManageUserData>();
                    ManageUserData objNewDeleteData = new ManageUserData();
                    bool bFound = false;
                    foreach (UserData objUserData in lstSelectedFingers)
                    {
                        bFound = false;
                        if (lstManageUserData == null)
                        {
                            objNewDeleteData.UserName = objUserData.UserName;
                            objNewDeleteData.DomainName = objUserData.DomainName;
                            objNewDeleteData.FingerCount = 1;
                            lstManageUserData.Add(objNewDeleteData);
                        }
                        else
                        {
                            // A linear search by name and domain; the first match gets its count
                            // incremented and the search stops.
                            foreach (ManageUserData objDeleteData in lstManageUserData)
                            {
                                if (objDeleteData.UserName == objUserData.UserName && objDeleteData.DomainName == objUserData.DomainName)
                                {
                                    bFound = true;
                                    objDeleteData.FingerCount++;
                                    break;
                                }
                            }
                            if (!bFound)
                            {
                                // A fresh instance for each new user keeps tally entries from
                                // sharing one object.
                                objNewDeleteData = new ManageUserData();
                                objNewDeleteData.UserName = objUserData.UserName;
                                objNewDeleteData.DomainName = objUserData.DomainName;
                                objNewDeleteData.FingerCount = 1;
                                lstManageUserData.Add(objNewDeleteData);
                            }
                        }

                    }
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("delete user count = " + lstManageUserData.Count);
                    }
                    // Reused below as the flag "some user has every enrolled finger selected".
                    bFound = false;

                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("ManageUser.m_lstManageUserData user count = " + ManageUser.m_lstManageUserData.Count);
                    }

                    // Sets bFound when any selected user's count of picked fingers equals that
                    // same user's finger count in the user list, i.e. all of a user's fingers
                    // are picked. Later rows cannot clear it.
                    foreach (ManageUserData objDeleteData in lstManageUserData)
                    {
                        foreach (ManageUserData objEnrolledData in ManageUser.m_lstManageUserData)
                        {
                            // Example: the list shows alice with FingerCount 2, and both of her
                            // rows are selected, so her tally of 2 matches and bFound is set.
                            if (objDeleteData.UserName == objEnrolledData.UserName && objDeleteData.DomainName == objEnrolledData.DomainName
                                && objDeleteData.FingerCount == objEnrolledData.FingerCount)
                            {
                                bFound = true;
                                break;
                            }
                        }
                    }
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("db_found = " + bFound);
                    }
                    // When bFound is set, one confirmation covers the whole batch and
                    // DeleteSelectFinger runs without further prompts; otherwise DeleteOneFinger
                    // runs per row and asks only when a row is its user's last finger.
                    if (bFound)
                    {
                        SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox();
                        if (obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("info-select-sensor"), MessageBoxButton.OKCancel))
                        {
                            foreach (UserData objUserData in lstSelectedFingers)
                            {
                                // Rows run in selection order. For a fully selected user the
                                // earlier calls drop single fingers, and the final call sees one
                                // finger left and removes the user record.
                                DeleteSelectFinger(objUserData.UserName, objUserData.DomainName, objUserData.FingerIndex);
                            }
                            m_objManageUser_eventManageUserUpdate();
                            // Navigation happens only when the session user's own fingers are
                            // gone; deleting other users' fingers keeps the page.
                            if (GetFingerCount() == 0)
                            {
                                ApplicationController.Current.EnrolledUser = false;
                                ApplicationController.Current.NavigateToSyraRiaManager(FPRPage.SetupFp);
                                return;
                            }
                        }
                    }
                    else
                    {
                        foreach (UserData objUserData in lstSelectedFingers)
                        {
                            // Each row may show its own prompt when it is its user's last finger,
                            // so cancelling one prompt does not stop the remaining rows.
                            DeleteOneFinger(objUserData.UserName, objUserData.DomainName, objUserData.FingerIndex);
                        }
                        m_objManageUser_eventManageUserUpdate();
                        if (GetFingerCount() == 0)
                        {
                            ApplicationController.Current.EnrolledUser = false;
                            ApplicationController.Current.NavigateToSyraRiaManager(FPRPage.SetupFp);
                        }

                    }
                }
            }

        }

        /// <summary>
        /// Imports user profiles from a chosen file. It asks for a file, then a passphrase, then
        /// calls ImportAllUserProfile. Result 2 shows the already-exists error; 1 and 6 set the
        /// session user's touch-to-launch status to 1 and show their information messages; any
        /// other value shows the import error. The grids are refreshed after the file dialog
        /// closes, whether or not a file was chosen.
        /// </summary>
        void btnImportSelectUsers_Click(object sender, RoutedEventArgs e)
        {
            int iResult = 0;
            try
            {
                OpenFileDialog obOpenFileDialog = new OpenFileDialog();
                // Offers .tsd first and All files second, and starts in the user's Personal
                // (Documents) folder.
                obOpenFileDialog.Filter = "TSD files(*.tsd)|*.tsd|All files (*.*)|*.*";
                obOpenFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                obOpenFileDialog.AddExtension = true;
                obOpenFileDialog.DefaultExt = ".tsd";
                // A hidden, topmost Windows Forms owner keeps the file dialog above the WPF shell;
                // the shell holds it in m_ParentWindow while the dialog is open and it is cleared
                // (and disposed) afterwards, also when the import stops or fails.
                Form obForm = new Form();
                obForm.ShowInTaskbar = false;
                obForm.TopMost = true;
                shell.m_ParentWindow = obForm;
                if (obOpenFileDialog.ShowDialog(obForm) == System.Windows.Forms.DialogResult.OK)
                {
                    // ShowDialog blocks until the passphrase dialog closes. The PasswordEvent
                    // handler must be attached before it so the result lands in the fields checked
                    // next.
                    Passphrase passphrase = new Passphrase(false);

                    passphrase.PasswordEvent += new PasswordDelegate(PasswordEventHandler);


                    passphrase.ShowDialog();
                    // A cancelled or rejected passphrase ends the import. The owner window is
                    // released here because this return skips the cleanup at the end of the try
                    // block.
                    if (m_PasswordStatus == false)
                    {
                        shell.m_ParentWindow = null;
                        return;
                    }
                    iResult = CProfileManagement.GetInstance().ImportAllUserProfile(m_strCorrectPassword, obOpenFileDialog.FileName);
                    if (iResult == 2)
                    {
                        SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox();
                        obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("error-payload-already-exists"), MessageBoxButton.OK);
                        obSyraRiaMessageBox.Close();
                    }
                    else if (iResult == 1)
                    {
                        // The same status update runs for results 1 and 6; only the message key
                        // differs.
                        CEnrollmentDatastore.GetInstance().SetTouchToLaunchStatus(System.Environment.UserName, System.Environment.UserDomainName, 1);

                        SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox(Mui.GetString("title-info-text"), MessageBoxType.Information);
                        obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("info-import-user-success"), MessageBoxButton.OK);
                        obSyraRiaMessageBox.Close();
                    }
                    else if (iResult == 6)
                    {
                        CEnrollmentDatastore.GetInstance().SetTouchToLaunchStatus(System.Environment.UserName, System.Environment.UserDomainName, 1);

                        SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox(Mui.GetString("title-info-text"), MessageBoxType.Information);
                        obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("info-import-user-exists"), MessageBoxButton.OK);
                        obSyraRiaMessageBox.Close();
                    }
                    else
                    {
                        SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox();
                        obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("error-import-issue"), MessageBoxButton.OK);
                        obSyraRiaMessageBox.Close();
                    }
                }
                // Runs after the import or when the file dialog is cancelled, then rebinds the
                // grids so imported users appear.
                shell.m_ParentWindow = null;
                m_objManageUser_eventManageUserUpdate();
            }
            catch (Exception ex)
            {
                if (m_objLogger != null) m_objLogger.Error(ex.Message);
                // Releases the owner window on failure too, so the shell is not left pointing at a
                // stale form.
                shell.m_ParentWindow = null;
                SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox();
                obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("error-import-issue"), MessageBoxButton.OK);
                obSyraRiaMessageBox.Close();
            }

        }
        /// <summary>
        /// Exports the users selected in the user grid. Nothing happens with an empty selection.
        /// Otherwise the session user must pass fingerprint verification, then give a passphrase,
        /// then choose a .tsd file. Selecting more than one user and every listed user uses
        /// ExportAllUserProfile; any smaller selection, or a single listed user, looks up each
        /// selected user and uses ExportSelectUserProfile.
        /// </summary>
        void btnExportSelectUsers_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IList<object> lstSelectedUsers = dataGrid1.SelectedItems;

                if (lstSelectedUsers != null)
                {
                    if (lstSelectedUsers.Count > 0)
                    {
                        // The flag is read as soon as VerifyUserForFPR returns, so export
                        // continues only if the VERIFIED callback has already run by then.
                        VerifyCurrentSessionUser();
                        if (m_bverifyuser == false)
                        {
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }
                    Passphrase passphrase = new Passphrase(true);

                    passphrase.PasswordEvent += new PasswordDelegate(PasswordEventHandler);


                    passphrase.ShowDialog();
                    if (m_PasswordStatus == false)
                    {
                        return;
                    }
                    string strFileName = null;

                    // Example: with one listed user selected, Count > 1 fails, so the per-user
                    // branch exports that one user under their own name.
                    if (lstSelectedUsers.Count > 1 && lstSelectedUsers.Count == ManageUser.m_lstManageUserData.Count)
                    {

                        SaveFileDialog savedialog = new SaveFileDialog();

                        savedialog.Filter = "TSD files(*.tsd)|*.tsd";
                        savedialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                        savedialog.AddExtension = true;
                        savedialog.DefaultExt = ".tsd";
                        // The default name is the single listed user's name or "alluser", followed
                        // by "@" and the lower-cased session domain. Example: domain DOMAIN1 gives
                        // alluser@domain1.
                        if (1 == dataGrid1.Items.Count)
                        {
                            strFileName = ((ManageUserData)dataGrid1.Items[0]).UserName;
                        }
                        else
                        {
                            strFileName = "alluser";
                        }
                        savedialog.FileName = strFileName + "@" + System.Environment.UserDomainName.ToLower();
                        Form obForm = new Form();
                        obForm.ShowInTaskbar = false;
                        obForm.TopMost = true;
                        shell.m_ParentWindow = obForm;
                        if (savedialog.ShowDialog(obForm) == System.Windows.Forms.DialogResult.OK)
                        {
                            if (CProfileManagement.GetInstance().ExportAllUserProfile(m_strCorrectPassword, savedialog.FileName))
                            {
                                SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox(Mui.GetString("title-info-text"), MessageBoxType.Information);
                                obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("info-export-user-success"), MessageBoxButton.OK);
                                obSyraRiaMessageBox.Close();
                            }
                            else
                            {
                                SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox();
                                obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("error-export-issue"), MessageBoxButton.OK);
                                obSyraRiaMessageBox.Close();
                            }
                        }
                        // Cleared whether the save dialog was accepted or cancelled.
                        shell.m_ParentWindow = null;
                    }
                    else
                    {
                        SaveFileDialog savedialog = new SaveFileDialog();

                        savedialog.Filter = "TSD files(*.tsd)|*.tsd";
                        savedialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                        savedialog.AddExtension = true;
                        savedialog.DefaultExt = ".tsd";
                        // One selected user supplies the file name; several give "MultiUser".
                        if (1 == lstSelectedUsers.Count)
                        {
                            strFileName = ((ManageUserData)lstSelectedUsers[0]).UserName;
                        }
                        else
                        {
                            strFileName = "MultiUser";
                        }
                        savedialog.FileName = strFileName + "@" + System.Environment.UserDomainName.ToLower();
                        Form obForm = new Form();
                        obForm.ShowInTaskbar = false;
                        obForm.TopMost = true;
                        shell.m_ParentWindow = obForm;
                        // Filled only after the save dialog returns OK, so a cancel does no
                        // datastore lookups.
                        List<EDSUser> lstEDSUser = new List<EDSUser>();
                        if (savedialog.ShowDialog(obForm) == System.Windows.Forms.DialogResult.OK)
                        {
                            EDSUser objEDSUser;
                            foreach (ManageUserData objManageUserData in lstSelectedUsers)
                            {
                                // Reset on each pass so a lookup that leaves the out value
                                // unassigned adds null rather than the previous user.
                                objEDSUser = null;
                                CEnrollmentDatastore.GetInstance().GetUser(objManageUserData.UserName, objManageUserData.DomainName, out objEDSUser);
                                lstEDSUser.Add(objEDSUser);
                                if (m_objLogger != null) m_objLogger.Trace("add user" + objManageUserData.UserName);
                            }
                            if (CProfileManagement.GetInstance().ExportSelectUserProfile(m_strCorrectPassword, savedialog.FileName, lstEDSUser))
                            {
                                SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox(Mui.GetString("title-info-text"), MessageBoxType.Information);
                                obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("info-export-user-success"), MessageBoxButton.OK);
                                obSyraRiaMessageBox.Close();
                                // Only the successful selected-user export rebinds the grids; the
                                // all-user export path does not refresh.
                                m_objManageUser_eventManageUserUpdate();
                            }
                            else
                            {
                                SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox();
                                obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("error-export-issue"), MessageBoxButton.OK);
                                obSyraRiaMessageBox.Close();
                            }
                        }
                        shell.m_ParentWindow = null;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure during verification, the dialogs or the export is logged, the owner
                // window is released, and a single export error message is shown.
                if (m_objLogger != null) m_objLogger.Error(ex.Message);
                shell.m_ParentWindow = null;
                SyraRiaMessageBox obSyraRiaMessageBox = new SyraRiaMessageBox();
                obSyraRiaMessageBox.ShowMyDialog(Mui.GetString("error-export-issue"), MessageBoxButton.OK);
                obSyraRiaMessageBox.Close();
            }
        }
        #endregion

        #region eventhandlers

        /// <summary>
        /// Raised by the Passphrase dialog. It stores the outcome and the passphrase so the caller
        /// can read them after ShowDialog returns.
        /// </summary>
        void PasswordEventHandler(bool status, String password)
        {
            m_PasswordStatus = status;
            m_strCorrectPassword = password;
        }
        /// <summary>
        /// Resets the verified flag, subscribes to the authentication callback, and starts
        /// fingerprint verification for the session user and domain. The caller reads m_bverifyuser
        /// once this returns.
        /// </summary>
        protected void VerifyCurrentSessionUser()
        {
            if (m_objLogger != null)
            {
                m_objLogger.Trace("Entering VerifyCurrentSessionUser");
            }
            m_bverifyuser = false;
            CAuthenticationModule.GetInstance().VerificationUpdateForFPR += new VerificationForFPRDelegate(VerificationUpdateForFPR);
            CAuthenticationModule.GetInstance().VerifyUserForFPR(System.Environment.UserName, System.Environment.UserDomainName);

            if (m_objLogger != null)
            {
                m_objLogger.Trace("Exiting VerifyCurrentSessionUser");
            }
        }

        /// <summary>
        /// Unsubscribes first so one verification request produces at most one handled callback.
        /// Only VERIFIED sets the flag; any other code leaves it false, and export stops.
        /// </summary>
        private void VerificationUpdateForFPR(int intAuthenticationCode)
        {
            CAuthenticationModule.GetInstance().VerificationUpdateForFPR -= new VerificationForFPRDelegate(VerificationUpdateForFPR);
            switch (intAuthenticationCode)
            {
                case (int)CAuthenticationModule.AuthenticationResult.VERIFIED:
                    {
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("User verified");
                        }
                        m_bverifyuser = true;
                        break;
                    }
            }
        }
        #endregion
    }
}
