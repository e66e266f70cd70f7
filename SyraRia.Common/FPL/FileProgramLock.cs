using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NLog;
using SyraRia.AUTH;
using SyraRia.EDS;
using SyraRia.TBAUtilities;

namespace SyraRia.FPL
{
    /// <summary>Raised when the locked items change.</summary>
    public delegate void RefreshDataDelegate();

    /// <summary>A locked item: FilePath is the original path, its locked file is FilePath + ".fpl".</summary>
    public class FileProgramLockData
    {
        public string FilePath { get; set; }
        public string ItemName { get; set; }
        public string UserName { get; set; }
        public string DomainName { get; set; }

        internal bool IsOwnedBy(string strUserName, string strDomainName)
        {
            return CLoginUserUtilities.IsSameUser(UserName, DomainName, strUserName, strDomainName);
        }
    }

    /// <summary>FPL.xml: every locked item.</summary>
    public class FPLStore
    {
        public List<FileProgramLockData> Items { get; set; } = new List<FileProgramLockData>();
    }

    /// <summary>
    /// File locking for the current user. Locking turns each file into "path.fpl": a header naming
    /// the owner, then the content with its SHA-256 protected by the operating system for the
    /// current user (ProtectedData); the original is deleted. Unlocking needs a verified touch
    /// of the owner and restores the original byte for byte. FPL.xml lists the locked items.
    /// </summary>
    public class FileProgramLock
    {
        private const string LockedExtension = ".fpl";
        private const string StoreName = "FPL.xml";
        private static readonly byte[] m_abMagic = Encoding.ASCII.GetBytes("SYRARIAFPL1");
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();
        private readonly List<FileSystemWatcher> m_lstWatchers = new List<FileSystemWatcher>();

        public event RefreshDataDelegate eventFPLdataUpdate;

        /// <summary>The current user's locked items (the list the file-locking panel shows).</summary>
        public List<FileProgramLockData> GetLockedFilesAndPrograms()
        {
            try
            {
                return DataFolder.Load<FPLStore>(StoreName).Items.FindAll(item => item.IsOwnedBy(Environment.UserName, Environment.UserDomainName));
            }
            catch (Exception e)
            {
                m_Logger.Error("GetLockedFilesAndPrograms: " + e.Message);
                return new List<FileProgramLockData>();
            }
        }

        /// <summary>Locks the files for the current user, who must be enrolled. objOwner: the owner window, not used here.</summary>
        public void LockFiles(string[] astrFiles, object objOwner)
        {
            EDSUser objUser;
            CEnrollmentDatastore.GetInstance().GetUser(Environment.UserName, Environment.UserDomainName, out objUser);
            if (objUser == null || !objUser.IsEnrolled)
            {
                m_Logger.Error("LockFiles: the current user has no enrolled finger");
                return;
            }
            ChangeStore(store =>
            {
                bool bChanged = false;
                foreach (string strFile in astrFiles)
                {
                    try
                    {
                        string strPath = Path.GetFullPath(strFile);
                        if (strPath.EndsWith(LockedExtension, StringComparison.OrdinalIgnoreCase) || !File.Exists(strPath) || File.Exists(strPath + LockedExtension))
                            continue;
                        File.WriteAllBytes(strPath + LockedExtension, Encrypt(File.ReadAllBytes(strPath)));
                        File.Delete(strPath);
                        store.Items.RemoveAll(item => string.Equals(item.FilePath, strPath, StringComparison.OrdinalIgnoreCase));
                        store.Items.Add(new FileProgramLockData { FilePath = strPath, ItemName = Path.GetFileName(strPath), UserName = Environment.UserName, DomainName = Environment.UserDomainName });
                        bChanged = true;
                    }
                    catch (Exception e)
                    {
                        m_Logger.Error("Cannot lock " + strFile + ": " + e.Message);
                    }
                }
                return bChanged;
            });
        }

        /// <summary>Locks every file in the folder and its sub-folders.</summary>
        public void LockFolder(string strFolder, object objOwner)
        {
            try
            {
                LockFiles(Directory.GetFiles(strFolder, "*", SearchOption.AllDirectories), objOwner);
            }
            catch (Exception e)
            {
                m_Logger.Error("Cannot lock the folder " + strFolder + ": " + e.Message);
            }
        }

        /// <summary>
        /// After a verified touch of the current user, restores the items (original paths) that are
        /// theirs. Another finger, or an aborted touch, leaves everything locked.
        /// </summary>
        public void Unlock(List<string> lstFiles, object objOwner)
        {
            int iCode = CAuthenticationModule.GetInstance().VerifyUserForLock(Environment.UserName, Environment.UserDomainName);
            if (iCode != (int)CAuthenticationModule.AuthenticationResult.VERIFIED)
            {
                m_Logger.Trace("Unlock: not verified (" + iCode + ")");
                return;
            }
            ChangeStore(store =>
            {
                bool bChanged = false;
                foreach (string strFile in lstFiles)
                {
                    try
                    {
                        string strPath = Path.GetFullPath(strFile);
                        if (File.Exists(strPath))
                        {
                            m_Logger.Error("Unlock: " + strPath + " exists, the locked file is kept");
                            continue;
                        }
                        byte[] abContent = Decrypt(File.ReadAllBytes(strPath + LockedExtension));
                        File.WriteAllBytes(strPath, abContent);
                        File.Delete(strPath + LockedExtension);
                        store.Items.RemoveAll(item => string.Equals(item.FilePath, strPath, StringComparison.OrdinalIgnoreCase));
                        bChanged = true;
                    }
                    catch (Exception e)
                    {
                        m_Logger.Error("Cannot unlock " + strFile + ": " + e.Message);
                    }
                }
                return bChanged;
            });
        }

        /// <summary>Forgets the items (given by their ".fpl" paths) without touching any file.</summary>
        public void RemoveLockedFilesAndPrograms(List<string> lstLockedFiles)
        {
            ChangeStore(store => store.Items.RemoveAll(item => lstLockedFiles.Any(strLocked =>
                string.Equals(item.FilePath + LockedExtension, strLocked, StringComparison.OrdinalIgnoreCase))) > 0);
        }

        /// <summary>
        /// Watches the folders of the current user's locked items and raises eventFPLdataUpdate when a
        /// locked file there is created, changed, renamed or deleted. Calling it again re-applies the
        /// watchers to the current list.
        /// </summary>
        public void ApplyWatcher()
        {
            lock (m_lstWatchers)
            {
                foreach (FileSystemWatcher watcher in m_lstWatchers)
                    watcher.Dispose();
                m_lstWatchers.Clear();
                IEnumerable<string> folders = GetLockedFilesAndPrograms().Select(item => Path.GetDirectoryName(item.FilePath))
                    .Distinct(StringComparer.OrdinalIgnoreCase).Where(Directory.Exists);
                foreach (string strFolder in folders)
                {
                    try
                    {
                        FileSystemWatcher watcher = new FileSystemWatcher(strFolder, "*" + LockedExtension);
                        watcher.Created += OnLockedFileChanged;
                        watcher.Changed += OnLockedFileChanged;
                        watcher.Deleted += OnLockedFileChanged;
                        watcher.Renamed += OnLockedFileChanged;
                        watcher.EnableRaisingEvents = true;
                        m_lstWatchers.Add(watcher);
                    }
                    catch (Exception e)
                    {
                        m_Logger.Error("Cannot watch " + strFolder + ": " + e.Message);
                    }
                }
            }
        }

        private void OnLockedFileChanged(object sender, FileSystemEventArgs e)
        {
            RefreshDataDelegate handler = eventFPLdataUpdate;
            if (handler != null)
                handler();
        }

        /// <summary>Saves FPL.xml when the change says so, then re-applies the watchers if they are on.</summary>
        private void ChangeStore(Func<FPLStore, bool> change)
        {
            bool bChanged = false;
            try
            {
                bChanged = DataFolder.Change(StoreName, change);
            }
            catch (Exception e)
            {
                m_Logger.Error("FPL.xml update failed: " + e.Message);
            }
            bool bWatching;
            lock (m_lstWatchers)
                bWatching = m_lstWatchers.Count > 0;
            if (bChanged && bWatching)
                ApplyWatcher();
        }

        /// <summary>Header (magic, owner), then the content's SHA-256 and the content, protected for the current Windows user.</summary>
        private static byte[] Encrypt(byte[] abContent)
        {
            using (MemoryStream output = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(output);
                writer.Write(m_abMagic);
                writer.Write(Environment.UserName);
                writer.Write(Environment.UserDomainName);
                byte[] abPlain;
                using (SHA256 sha = SHA256.Create())
                    abPlain = sha.ComputeHash(abContent).Concat(abContent).ToArray();
                writer.Write(ProtectedData.Protect(abPlain, null, DataProtectionScope.CurrentUser));
                writer.Flush();
                return output.ToArray();
            }
        }

        /// <summary>The original content; throws when the file is not the current user's or does not decrypt to it.</summary>
        private static byte[] Decrypt(byte[] abLocked)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(abLocked));
            if (!reader.ReadBytes(m_abMagic.Length).SequenceEqual(m_abMagic))
                throw new InvalidDataException("not a locked file");
            string strUserName = reader.ReadString();
            string strDomainName = reader.ReadString();
            if (!CLoginUserUtilities.IsSameUser(strUserName, strDomainName, Environment.UserName, Environment.UserDomainName))
                throw new UnauthorizedAccessException("locked by " + strDomainName + "\\" + strUserName);
            byte[] abPlain = ProtectedData.Unprotect(reader.ReadBytes(abLocked.Length), null, DataProtectionScope.CurrentUser);
            byte[] abContent = abPlain.Skip(32).ToArray();
            using (SHA256 sha = SHA256.Create())
                if (abPlain.Length < 32 || !sha.ComputeHash(abContent).SequenceEqual(abPlain.Take(32)))
                    throw new InvalidDataException("the content does not match its hash");
            return abContent;
        }
    }
}
