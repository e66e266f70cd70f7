using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using NLog;
using SyraRia.EDS;

namespace SyraRia.ProfileManagement
{
    /// <summary>
    /// Export and import of users' enrollment records (EDS) as a .tsd file: a header, the salt and
    /// IV, the records as XML encrypted with AES under a key derived from the passphrase (PBKDF2),
    /// and an HMAC over all of it, so a wrong passphrase or a damaged file is refused.
    /// </summary>
    public class CProfileManagement
    {
        /// <summary>ImportAllUserProfile: every user in the file was added.</summary>
        private const int IMPORT_SUCCESS = 1;
        /// <summary>ImportAllUserProfile: every user in the file is already enrolled; nothing changed.</summary>
        private const int IMPORT_ALL_EXIST = 2;
        /// <summary>ImportAllUserProfile: new users were added, users already enrolled were kept as they are.</summary>
        private const int IMPORT_SUCCESS_SOME_EXIST = 6;
        /// <summary>ImportAllUserProfile: wrong passphrase, unreadable file or no users in it.</summary>
        private const int IMPORT_FAILED = 0;

        private static readonly byte[] m_abMagic = Encoding.ASCII.GetBytes("SYRARIATSD1");
        private const int SALT_SIZE = 16;
        private const int MAC_SIZE = 32;
        private const int ITERATIONS = 20000;
        private static Logger m_Logger = LogManager.GetCurrentClassLogger();
        private static readonly CProfileManagement m_Instance = new CProfileManagement();

        private CProfileManagement()
        {
        }

        public static CProfileManagement GetInstance()
        {
            return m_Instance;
        }

        /// <summary>Exports every enrolled user; false when there is none or the file cannot be written.</summary>
        public bool ExportAllUserProfile(string strPassphrase, string strFileName)
        {
            EDSUserCollection objUsers;
            if (CEnrollmentDatastore.GetInstance().GetAllUsersInfo(out objUsers) != (int)EDSStatus.STATUS_EDS_SUCCESS)
                return false;
            return ExportSelectUserProfile(strPassphrase, strFileName, objUsers.Users);
        }

        /// <summary>Exports the given users (null entries, users not found, are skipped); false when none is left.</summary>
        public bool ExportSelectUserProfile(string strPassphrase, string strFileName, List<EDSUser> lstUsers)
        {
            try
            {
                EDSUserCollection objExport = new EDSUserCollection();
                objExport.Users.AddRange(lstUsers.Where(u => u != null));
                if (objExport.Users.Count == 0 || string.IsNullOrEmpty(strPassphrase))
                    return false;
                byte[] abPlain;
                using (MemoryStream xml = new MemoryStream())
                {
                    new XmlSerializer(typeof(EDSUserCollection)).Serialize(xml, objExport);
                    abPlain = xml.ToArray();
                }
                byte[] abSalt = new byte[SALT_SIZE];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    rng.GetBytes(abSalt);
                using (Aes aes = Aes.Create())
                using (MemoryStream output = new MemoryStream())
                {
                    byte[] abMacKey;
                    aes.Key = DeriveKeys(strPassphrase, abSalt, out abMacKey);
                    output.Write(m_abMagic, 0, m_abMagic.Length);
                    output.Write(abSalt, 0, abSalt.Length);
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {
                        byte[] abCipher = encryptor.TransformFinalBlock(abPlain, 0, abPlain.Length);
                        output.Write(abCipher, 0, abCipher.Length);
                    }
                    using (HMACSHA256 hmac = new HMACSHA256(abMacKey))
                    {
                        byte[] abMac = hmac.ComputeHash(output.ToArray());
                        output.Write(abMac, 0, abMac.Length);
                    }
                    File.WriteAllBytes(strFileName, output.ToArray());
                }
                return true;
            }
            catch (Exception e)
            {
                m_Logger.Error("Export to " + strFileName + " failed: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Adds the file's users to EDS; users already enrolled (same name and domain) are kept as
        /// they are. 1 all added, 6 some added and some kept, 2 all already there, 0 failed.
        /// </summary>
        public int ImportAllUserProfile(string strPassphrase, string strFileName)
        {
            try
            {
                byte[] abFile = File.ReadAllBytes(strFileName);
                int iHeader = m_abMagic.Length + SALT_SIZE + 16;
                if (abFile.Length < iHeader + MAC_SIZE || !abFile.Take(m_abMagic.Length).SequenceEqual(m_abMagic))
                    return IMPORT_FAILED;
                byte[] abMacKey;
                byte[] abKey = DeriveKeys(strPassphrase ?? "", abFile.Skip(m_abMagic.Length).Take(SALT_SIZE).ToArray(), out abMacKey);
                using (HMACSHA256 hmac = new HMACSHA256(abMacKey))
                {
                    byte[] abMac = hmac.ComputeHash(abFile, 0, abFile.Length - MAC_SIZE);
                    if (!abMac.SequenceEqual(abFile.Skip(abFile.Length - MAC_SIZE)))
                    {
                        m_Logger.Trace("Import: wrong passphrase or damaged file");
                        return IMPORT_FAILED;
                    }
                }
                EDSUserCollection objImport;
                using (Aes aes = Aes.Create())
                {
                    aes.Key = abKey;
                    aes.IV = abFile.Skip(m_abMagic.Length + SALT_SIZE).Take(16).ToArray();
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] abPlain = decryptor.TransformFinalBlock(abFile, iHeader, abFile.Length - MAC_SIZE - iHeader);
                        using (MemoryStream xml = new MemoryStream(abPlain))
                            objImport = (EDSUserCollection)new XmlSerializer(typeof(EDSUserCollection)).Deserialize(xml);
                    }
                }
                if (objImport.Users.Count == 0)
                    return IMPORT_FAILED;
                int iAdded = 0, iKept = 0;
                bool bDone = CEnrollmentDatastore.GetInstance().Modify(delegate (EDSUserCollection objUsers)
                {
                    foreach (EDSUser objUser in objImport.Users)
                    {
                        if (objUsers.FindUser(objUser.Name, objUser.Domain) != null)
                        {
                            iKept++;
                            continue;
                        }
                        objUsers.Users.Add(objUser);
                        iAdded++;
                    }
                    return iAdded > 0;
                });
                if (!bDone)
                    return IMPORT_FAILED;
                return iAdded == 0 ? IMPORT_ALL_EXIST : (iKept > 0 ? IMPORT_SUCCESS_SOME_EXIST : IMPORT_SUCCESS);
            }
            catch (Exception e)
            {
                m_Logger.Error("Import from " + strFileName + " failed: " + e.Message);
                return IMPORT_FAILED;
            }
        }

        /// <summary>The AES key, and the HMAC key, from the passphrase (PBKDF2, HMAC-SHA256).</summary>
        private static byte[] DeriveKeys(string strPassphrase, byte[] abSalt, out byte[] abMacKey)
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(strPassphrase, abSalt, ITERATIONS, HashAlgorithmName.SHA256))
            {
                byte[] abKey = pbkdf2.GetBytes(32);
                abMacKey = pbkdf2.GetBytes(32);
                return abKey;
            }
        }
    }
}
