/*
 * Shows the files and folders held by the FPL locking component in a WPF list, and lets the user
 * add files or a folder, unlock selected rows, open a row's ".fpl" file or reveal it in Explorer.
 * The constructor creates one FileProgramLock and hooks Loaded and Unloaded. Loaded subscribes to
 * the lock component's update event and starts its watcher, Unloaded unsubscribes, and
 * b_FileLockLoad keeps the two paired. Every change, whether raised by the watcher or made by a
 * button handler, goes through m_objFileProgramLock_eventFPLdataUpdate, which queues DoUpdateUI on
 * the dispatcher. DoUpdateUI re-queries the list and switches the hint text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Data;

using System.Diagnostics;
using System.IO;

using NLog;
using SyraRia.FPL;

using SyraRia.TBAUtilities;

namespace SyraRia.FPR
{
    /// <summary>
    /// Interaction logic for FileLockingPanel.xaml
    /// </summary>
    public partial class FileLockingPanel : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Has the same signature as DoUpdateUI, so DoUpdateUI can be wrapped as the Delegate that
        /// Dispatcher.BeginInvoke takes.
        /// </summary>
        delegate void UpdateUI();
        /// <summary>
        /// The add-file and add-folder handlers set and clear shell.m_ParentWindow. Nothing in this
        /// class assigns this field, so it must be non-null before those buttons are used.
        /// </summary>
        public ApplicationShell shell;
 
        /// <summary>
        /// The source of the listed data and of the update event that triggers refreshes; the same
        /// instance is used for the panel's whole lifetime.
        /// </summary>
        private FileProgramLock m_objFileProgramLock;
    
        /// <summary>
        /// Stays null if the logger lookup in the constructor throws, which is why every use is
        /// null-checked.
        /// </summary>
        private Logger	m_objLogger;

        /// <summary>
        /// True from a handled Loaded until the next Unloaded. WPF can raise Loaded more than once,
        /// and this flag keeps the handler from subscribing a second time.
        /// </summary>
        public bool  b_FileLockLoad = false;
 
        /// <summary>
        /// Passed as the owner to the lock and unlock calls. It stays null unless a caller sets
        /// ParentWindow.
        /// </summary>
        private System.Windows.Window m_ParentWindow;
        /// <summary>
        /// Set but never read.
        /// </summary>
        private bool bFirstVisible;

        /// <summary>
        /// Runs on the UI thread through the dispatcher. It refreshes the data provider and then
        /// adjusts the tip and columns according to whether rows came back.
        /// </summary>
        private void DoUpdateUI()
        {
            lock (this)
            {
                // FindResource throws if the XAML resource is missing, and that exception would
                // surface on the dispatcher.
                ObjectDataProvider fileLocks = (ObjectDataProvider)(this.FindResource("lstLockedFilesAndPrograms"));
                fileLocks.Refresh();

                if (datagrid1.HasItems)
                {
                    FLPTip.Visibility = Visibility.Hidden;
                    // Selects the first row, so Unlock and Open Explorer act on a row without the
                    // user clicking one.
                    datagrid1.SelectedIndex = 0;
                    GridView gView = datagrid1.View as GridView;
                    foreach (GridViewColumn gvc in gView.Columns)
                    {
                        // Setting a width and then clearing the local value forces GridView to
                        // measure each auto-sized column against its current content again.
                        // Clearing alone leaves the old measured width in place.
                        gvc.Width = 1;
                        gvc.ClearValue(GridViewColumn.WidthProperty);
                    }
                }
                else
                {
                    FLPTip.Visibility = Visibility.Visible;
                }
            }
        }

        public System.Windows.Window ParentWindow
        {
            get
            {
                return this.m_ParentWindow;
            }
            set
            {
                this.m_ParentWindow = value;
            }
        }

        public FileLockingPanel()
        {

            InitializeComponent();
            this.bFirstVisible = true;
            this.b_FileLockLoad = false;
            
            // Failures while loading localized text are swallowed, so the control still builds
            // with the XAML default text.
            try
            {
                ProjectGlobal.LoadStrings( LayoutRoot );

				Mui.SetString( btnAddFile, 261 );
				Mui.SetString( btnAddFolder, 262 );
				Mui.SetString( BtnUnLock, 463 );
				Mui.SetString( btnOpenExplorer, 700 );

				btnAddFile.ToolTip           = Mui.GetString( 366 );
				btnAddFolder.ToolTip         = Mui.GetString( 362 );

				BtnUnLock.ToolTip			 = Mui.GetString( 466 );
                btnOpenExplorer.ToolTip      = Mui.GetString( 701 );
		
                GridView gView = datagrid1.View as GridView;

				// Assumes the GridView has at least two columns; otherwise this throws and the
				// remaining strings are skipped.
				gView.Columns[0].Header = Mui.GetString( 199 );
				gView.Columns[1].Header = Mui.GetString( 200 );

                // Applies the same width reset as DoUpdateUI, so the columns fit the newly
                // assigned headers.
                foreach (GridViewColumn gvc in gView.Columns)
                {
                    gvc.Width = 1;
                    gvc.ClearValue(GridViewColumn.WidthProperty);
                }

				Mui.SetString( m_FileLockingPanelLockingFiles, 268 );

				Mui.SetString( m_FileLockingPanelStep1, 119 );
				Mui.SetString( m_FileLockingPanelStep2, 123 );
				Mui.SetString( m_FileLockingPanelStep3, 126 );
            }
            catch (Exception e)
            {
            }

            m_objFileProgramLock = new SyraRia.FPL.FileProgramLock();

            try
            {
                this.m_objLogger = LogManager.GetLogger("SyraRia.FPR.log");
                // The anonymous handlers discard the event arguments so that the public load and
                // unload methods take none.
                this.Loaded += delegate { FileLockingPanelLoaded(); };
                this.Unloaded += delegate { FileLockingPanelUnloaded(); };
            }
            catch (Exception exp1)
            {
                this.m_objLogger = null;
            }
        }

        public void FileLockingPanelLoaded()
        {
            if (this.b_FileLockLoad == false)
            {
                try
                {
                    //we watch changes in the file system so we can keep the list uptodate
                    m_objFileProgramLock.eventFPLdataUpdate += new SyraRia.FPL.RefreshDataDelegate(m_objFileProgramLock_eventFPLdataUpdate);
                    // Runs on every Loaded that follows an Unloaded, not only the first one.
                    m_objFileProgramLock.ApplyWatcher();

                    ObjectDataProvider fileLocks = (ObjectDataProvider)(this.FindResource("lstLockedFilesAndPrograms"));
                    fileLocks.Refresh();

                    if (datagrid1.HasItems)
                    {
                        FLPTip.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        FLPTip.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception exp1)
                {
                    // The flag below is still set after a failure, so a failed load is not retried
                    // until Unloaded clears the flag.
                    if (m_objLogger != null) m_objLogger.Error("Error :" + exp1.Message);
                }

                this.b_FileLockLoad = true;
            }
      }

        public void FileLockingPanelUnloaded()
        {
            if (this.b_FileLockLoad == true)
            {
                try
                {
                    //stop listening for list updates
                    m_objFileProgramLock.eventFPLdataUpdate -= new SyraRia.FPL.RefreshDataDelegate(m_objFileProgramLock_eventFPLdataUpdate);
                }
                catch (Exception exp1)
                {
                }

                // Cleared so that the next Loaded subscribes and refreshes again.
                this.b_FileLockLoad = false;
            }
        }

        /// <summary>
        /// May run on the watcher's thread. BeginInvoke moves DoUpdateUI onto the UI thread and
        /// returns without waiting. When a button handler calls this directly, the refresh runs
        /// after that handler finishes.
        /// </summary>
        void m_objFileProgramLock_eventFPLdataUpdate()
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UpdateUI(DoUpdateUI));
            }
            catch (Exception ex)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Opens the selected row's FilePath with ".fpl" appended. Nothing happens when no row is
        /// selected.
        /// </summary>
        public void OnMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            FileProgramLockData fileData = (FileProgramLockData)datagrid1.SelectedItem;

            if (fileData != null)
            {
                string strSelectedFile = fileData.FilePath;

                try
                {
                    ProcessStartInfo info = new ProcessStartInfo();
                    // Shell execution lets the operating system open the ".fpl" path with whatever
                    // handler is registered for that extension.
                    info.UseShellExecute = true;
                    info.FileName = strSelectedFile + ".fpl";
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("strSelectedFile = " + strSelectedFile); 
                    }
                    
                    Process.Start(info);

                }

                catch (Exception excep)
                {
                    if (m_objLogger != null)
                    {
                        m_objLogger.Error(excep.Message);
                    }
                }

                if (m_objLogger != null)
                {
                    m_objLogger.Trace("Exiting OnMouseDoubleClick");
                    
                }
            }
        }

        private void btnAddFiles_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog objOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            objOpenFileDialog.Multiselect = true;

            // A throwaway topmost WinForms form owns the dialog so it stays above the WPF window.
            // shell.m_ParentWindow points at it only while the dialog is open, and disposes it
            // when cleared.
            System.Windows.Forms.Form parent = new System.Windows.Forms.Form();
            parent.ShowInTaskbar = false;
            parent.TopMost = true;
            shell.m_ParentWindow = parent;
            
            if (objOpenFileDialog.ShowDialog(parent) == System.Windows.Forms.DialogResult.OK)
            {
                string[] filesSelectedList = objOpenFileDialog.FileNames;
                if (filesSelectedList != null)
                {
                    // All selected paths go in a single call. This is followed by an immediate
                    // refresh, so the new rows appear without waiting for the watcher.
                    this.m_objFileProgramLock.LockFiles(filesSelectedList, this.ParentWindow);
                }

                m_objFileProgramLock_eventFPLdataUpdate();
            }

            // Reset even on Cancel; the folder dialog also resets it when locking throws.
            shell.m_ParentWindow = null;
        }

        private void btnAddFolder_Click(object sender, RoutedEventArgs e)
        {
            if (m_objLogger != null) m_objLogger.Trace("entering");

            System.Windows.Forms.FolderBrowserDialog objFolderBrowserToLock = new System.Windows.Forms.FolderBrowserDialog();

            if (m_objLogger != null) m_objLogger.Trace("After Initializing FolderBrowserDialog object " + objFolderBrowserToLock);

            // A new dialog instance is never null here, so the block always runs.
            if (objFolderBrowserToLock != null)
            {
                // Set the help text description for the FolderBrowserDialog.
                objFolderBrowserToLock.Description = Mui.GetString(566);

                // Set the root folder where the browsing starts from
                objFolderBrowserToLock.RootFolder = Environment.SpecialFolder.MyComputer;

                // Set the initial selected folder
                objFolderBrowserToLock.SelectedPath = "";

                try
                {
                    System.Windows.Forms.Form parent = new System.Windows.Forms.Form();
                    parent.ShowInTaskbar = false;
                    parent.TopMost = true;
                    shell.m_ParentWindow = parent;
                       
                    // On Cancel, nothing is locked and the list is not refreshed, but
                    // m_ParentWindow is still reset below.
                    if (objFolderBrowserToLock.ShowDialog(parent) == System.Windows.Forms.DialogResult.OK)
                    {
                        if (m_objLogger != null) m_objLogger.Trace("After show dialog and user pressed OK");

                        string strFolderSelected = objFolderBrowserToLock.SelectedPath;

                        if (strFolderSelected != null)
                        {
                            if (m_objLogger != null) m_objLogger.Trace("before lock folder");

                            m_objFileProgramLock.LockFolder(strFolderSelected, this.ParentWindow);

                            if (m_objLogger != null) m_objLogger.Trace("after lock folder");
                        }

                        m_objFileProgramLock_eventFPLdataUpdate();

                        if (m_objLogger != null) m_objLogger.Trace("after refreashed dtaobject provider");
                    }

                    shell.m_ParentWindow = null;

                }

                catch (Exception exp1)
                {
                    if (this.m_objLogger != null)
                    {
                        this.m_objLogger.Error("Error :" + exp1.Message);
                    }
                    // Resetting in the catch as well means the shell never keeps the temporary
                    // form after an error in the dialog or in LockFolder.
                    shell.m_ParentWindow = null;
                }
            }

            if (m_objLogger != null) m_objLogger.Trace("exiting");
        }

        /// <summary>
        /// Splits the selected rows by whether FilePath + ".fpl" exists. For example, with rows
        /// C:\a.doc (C:\a.doc.fpl present) and C:\b.doc (C:\b.doc.fpl absent): Unlock gets
        /// ["C:\a.doc"], the dialog shows ["C:\b.doc"], and RemoveLockedFilesAndPrograms gets
        /// ["C:\b.doc.fpl"].
        /// </summary>
        private void btnUnlock_Click(object sender, RoutedEventArgs e)
        {
            List<string> lststrItemsToBeUnlocked = null;
            IList itemsSelected  = null;
            List<string> lststrInvalidItems = null, lststrItemsNotExist = null;

            try
            {
                lststrItemsToBeUnlocked = new List<string>();
                lststrInvalidItems = new List<string>();
                lststrItemsNotExist = new List<string>();

                itemsSelected = datagrid1.SelectedItems;

                foreach (Object objItem in itemsSelected)
                {
                    // If any selected item is not a FileProgramLockData, the cast throws and the
                    // catch skips the whole operation, so nothing is unlocked.
                    FileProgramLockData itemSelected = (FileProgramLockData)objItem;
                    if (m_objLogger != null)
                    {
                        m_objLogger.Trace("File path: " + itemSelected.FilePath);
                    }

                    if (!File.Exists(itemSelected.FilePath + ".fpl"))
                    {
                        if (m_objLogger != null)
                        {
                            m_objLogger.Trace("File.Exists() return false ");
                        }

                        lststrItemsNotExist.Add(itemSelected.FilePath + ".fpl");

                        lststrInvalidItems.Add(itemSelected.FilePath);
                    }
                    else
                    {
                        // Rows that exist are passed as bare paths, without the ".fpl" suffix.
                        lststrItemsToBeUnlocked.Add(itemSelected.FilePath);
                    }


                }

                if (m_objLogger != null)
                {
                    m_objLogger.Trace("lststrItemsToBeUnlocked.Count = " + lststrItemsToBeUnlocked.Count);
                }

                // Unlock is skipped when every selected row is missing or nothing is selected.
                if (lststrItemsToBeUnlocked.Count != 0)
                {
                    m_objFileProgramLock.Unlock(lststrItemsToBeUnlocked, this.ParentWindow);
                }


                if (m_objLogger != null)
                {
                    m_objLogger.Trace("lststrItemsNotExist.Count = " + lststrItemsNotExist.Count);
                }
                
                if (lststrItemsNotExist.Count != 0)
                {
                    InvalidItemsDisplayDialog invalidItemsDisplayDialog = new InvalidItemsDisplayDialog(lststrInvalidItems);
                    // The modal dialog blocks until the user closes it, so stale rows are removed
                    // only after the user has seen them.
                    invalidItemsDisplayDialog.ShowDialog();
                    m_objFileProgramLock.RemoveLockedFilesAndPrograms(lststrItemsNotExist);
                }

                // Refreshes even when nothing was selected.
                m_objFileProgramLock_eventFPLdataUpdate();
            }

            catch (Exception exp1)
            {
                if (this.m_objLogger != null)
                {
                    this.m_objLogger.Error(exp1.Message);
                }
            }
   
        }

        private void OnMouseDoubleClick_ListBox(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
   
        private void btnOpenExplorer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast needs the runtime selection collection to implement IList<object>. If
                // it does not, the cast throws and the catch logs it.
                // Only the first selected item is used.
                IList<object> itemsSelected = (IList<object>)datagrid1.SelectedItems;
                if (itemsSelected.Count > 0)
                {
                    FileProgramLockData itemSelected = (FileProgramLockData)itemsSelected[0];
                    string path = itemSelected.FilePath + ".fpl";

                    if (System.IO.File.Exists(path))
                    {
                        // The /select switch makes Explorer open the containing folder with the
                        // file highlighted. The quotes keep paths that contain spaces together.
                        var argument = string.Format("/select,\"{0}\"", path);
                        System.Diagnostics.Process.Start(new ProcessStartInfo("explorer")
                        {
                            WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal,
                            Arguments = argument
                        });
                    }
                    else
                    {
                        List<string> lststrSingleFileOrFolder = new List<string>();
                        lststrSingleFileOrFolder.Add(path);
                        // Walks up the ancestors until one exists, opens Explorer there, and lists
                        // that folder in the dialog. Example: C:\x\y\z.doc.fpl and C:\x\y are
                        // missing but C:\x exists, so Explorer opens C:\x. If no ancestor exists,
                        // the loop ends at the root, where GetParent returns null, and nothing is
                        // opened.
                        DirectoryInfo objParentDir = System.IO.Directory.GetParent(path);
                        while (objParentDir != null)
                        {
                            path = objParentDir.FullName;
                            if (System.IO.Directory.Exists(path))
                            {
                                System.Diagnostics.Process.Start(new ProcessStartInfo("explorer")
                                {
                                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal,
                                    Arguments = "\"" + path + "\""
                                });
                                List<string> lststrInvalidFolderPaths = new List<string>();
                                lststrInvalidFolderPaths.Add(path);
                                InvalidItemsDisplayDialog invalidItemsDisplayDialog = new InvalidItemsDisplayDialog(lststrInvalidFolderPaths);
                                invalidItemsDisplayDialog.ShowDialog();
                                break;
                            }
                            objParentDir = System.IO.Directory.GetParent(path);
                        }
                        // The stale ".fpl" entry is removed whether or not an existing ancestor
                        // was found, and the list is refreshed afterwards.
                        m_objFileProgramLock.RemoveLockedFilesAndPrograms(lststrSingleFileOrFolder);
                        m_objFileProgramLock_eventFPLdataUpdate();
                    }
                }
            }
            catch (Exception excep)
            {
                if (m_objLogger != null) m_objLogger.Error("Error :" + excep.Message);
            }
        }
    }
}
