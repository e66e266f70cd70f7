/*
 * Runs one fingerprint identification for a given user and domain and reports whether the matched
 * finger belongs to that user, to another existing account, or to no one. IsUserIdentified
 * subscribes IdentificationForTouchControlHandler to the authentication module's touch-control
 * event, makes a key and IV for this call, and starts identification with them. The handler
 * decrypts the returned user name, domain and password with that same key and IV, then writes its
 * verdict into m_UserIdentified and m_intFingerID. IsUserIdentified copies those two fields into
 * the returned struct as soon as the identify call returns. When another existing account is
 * matched, its credentials are also written to the enrollment datastore as the auto-logon user,
 * and the result becomes the FUS-user value if that write succeeds.
 */
using System;
using System.Text;

//FUS
using SyraRia.TBAUtilities;
using SyraRia.AUTH;
using SyraRia.OAE.Stub;
using SyraRia.EDS;
using NLog;

namespace SyraRia.TouchControl
{
    /// <summary>
    /// Event result for transaction identified.
    /// </summary>
    public enum eTouchControlTransactionIdentifiedResult
    {
        /// <summary>
        /// Transaction Identification Failed.
        /// </summary>
        TOUCHCONTROLTRANSACTION_IDENTIFIED_FAIL,
        /// <summary>
        /// Transaction Identified as Current User.
        /// </summary>
        TOUCHCONTROLTRANSACTION_IDENTIFIED_CURRENTUSER,
        /// <summary>
        /// Transaction identified as Not Current User. FUS Not enabled. 
        /// </summary>
        TOUCHCONTROLTRANSACTION_IDENTIFIED_NOTCURRENTUSER,
        /// <summary>
        /// Transaction identified as Not Current User. FUS Enabled and FUS user updated.
        /// </summary>
        TOUCHCONTROLTRANSACTION_IDENTIFIED_FUSUSER
    };

    /// <summary>
    /// IdentifyUser transaction class
    /// </summary>
    internal class TouchControlTransaction
    {
        /// <summary>
        /// logger for this class
        /// </summary>
        private static Logger m_Logger = null;

        /// <summary>
        /// User is identified.
        /// </summary>
        private eTouchControlTransactionIdentifiedResult m_UserIdentified;
        /// <summary>
        /// FIngerID
        /// </summary>
        private int m_intFingerID = -1;

        /// <summary>
        /// User Name.
        /// </summary>
        private string m_strusername = "";

        /// <summary>
        /// Domain name.
        /// </summary>
        private string m_strdomainname = "";

        /// <summary>
        /// Touch ControlKey
        /// </summary>
        private string m_strTouchControlKey = "Unused";
        /// <summary>
        /// Touch ControlIV. 
        /// </summary>
        private string m_strTouchControlIV = "Unused";

        /// <summary>
        /// Constructor
        /// </summary>
        public TouchControlTransaction()
        {
            // m_Logger is static, so each new instance fetches the logger again into the field
            // shared by all instances; if that fails it is set to null and every later log call in
            // this class is skipped.
            try
            {
                m_Logger = LogManager.GetLogger("SyraRia.TouchControl.Log");
            }
            catch (Exception)
            {
                m_Logger = null;
            }
        }

        /// <summary>
        /// To check whether user is identified or not.
        /// </summary>
        /// <param name="strUserName">Username.</param>
        /// <param name="strDomainName">Domain name.</param>
        /// <returns>Structure containing information about whether user is identified or not and fingerID</returns>
        public sTouchControlTransactionEvent IsUserIdentified(string strUserName, string strDomainName)
        {
            if (m_Logger != null)
                m_Logger.Trace("Entering IsUserIdentified()");
            // The result starts as a failure with finger ID -1, but the finally block below always
            // overwrites both fields from the instance state.
            sTouchControlTransactionEvent TouchControlTransactionEventReturn = new sTouchControlTransactionEvent();
            TouchControlTransactionEventReturn.TransactionResult = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FAIL;
            TouchControlTransactionEventReturn.FingerID = -1;
            try
            {
                // Resetting the shared fields keeps a verdict or finger ID from an earlier call
                // from leaking into this one when no report arrives.
                m_UserIdentified = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FAIL;
                m_intFingerID = -1;
                m_strusername = strUserName;
                m_strdomainname = strDomainName;

                //Register identification event             
                CAuthenticationModule.GetInstance().IdentificationUpdateForTouchControl += new IdentificationForTouchControlDelegate(IdentificationForTouchControlHandler);

                //Identify user.          
                if (m_Logger != null)
                    m_Logger.Trace("Start IdentifyUserForTouchControl");

                RandomStr strRndString = new RandomStr();

                // A new key and IV are made on each call from RandomStr, with length arguments 16
                // and 8; the handler decrypts the returned credentials with these same two fields,
                // so they must not change until it has run.
                m_strTouchControlKey = strRndString.GetRndStrOnlyFor(16, true, true);
                m_strTouchControlIV = strRndString.GetRndStrOnlyFor(8, true, true);

                // The result is read in the finally block right after this call returns, so only a
                // report raised before it returns is seen; otherwise the answer is FAIL with
                // finger ID -1.
                CAuthenticationModule.GetInstance().IdentifyUserForTouchControl(m_strTouchControlKey, m_strTouchControlIV);

            }
            catch (Exception exp)
            {
                if (m_Logger != null) m_Logger.Error("Exception Occured in IsUserIdentified(): " + exp.Message);
            }
            finally
            {
                // Unsubscribed here too, in case no report came; removing it again is harmless.
                CAuthenticationModule.GetInstance().IdentificationUpdateForTouchControl -= new IdentificationForTouchControlDelegate(IdentificationForTouchControlHandler);
                // Whatever the handler stored is returned, including a FAIL left in place if the
                // handler threw partway through.
                TouchControlTransactionEventReturn.TransactionResult = m_UserIdentified;
                TouchControlTransactionEventReturn.FingerID = m_intFingerID;

                if (m_Logger != null)
                    m_Logger.Trace("Exiting IsUserIdentified() With TransactionResult = {0}; FingerID = {1}", m_UserIdentified.ToString(), m_intFingerID.ToString());
            }
            return TouchControlTransactionEventReturn;

        }

        /// <summary>
        /// Handler for identification events. Triggers authentication for each user.
        /// </summary>
        /// <param name="intAuthenticationCode">Authentication code indicates the failure reason of authentication. It could indicate specific 
        /// factors which caused authentication to fail (ex. low sensor quality, bad enrollment, user mismatch, etc..)</param>
        /// <param name="intFingerID">Finger_ID that authenticates the user.</param>
        /// <param name="byUserName">Username</param>
        /// <param name="byDomain">Domain</param>
        /// <param name="byPassword">Password</param>
        private void IdentificationForTouchControlHandler(int intAuthenticationCode, int intFingerID, byte[] byUserName, byte[] byDomain, byte[] byPassword)
        {
            // The handler removes itself before doing any work, so at most one identification
            // report is handled per IsUserIdentified call.
            if (m_Logger != null)
                m_Logger.Trace("Entering IdentificationForTouchControlHandler()");
            //Unregister identification event             
            CAuthenticationModule.GetInstance().IdentificationUpdateForTouchControl -= new IdentificationForTouchControlDelegate(IdentificationForTouchControlHandler);
            try
            {
                EDSUserCollection m_EDSUserCollection = null;
                bool bSupportCompareOnChip = false;
                bool bSupportPowerOnFpFlash = false;
                int iSensorID = 0;
                bool bIsFlashStorage = false;
                bool bIsSecuritySensor = false;
                byte[] byT_UserName = null;
                byte[] byT_Domain = null;
                byte[] byT_Password = null;

                string strT_UserName = "";
                string strT_Domain = "";
                string strT_Password = "";
                if (m_Logger != null)
                {
                    m_Logger.Trace("intAuthenticationCode = " + intAuthenticationCode.ToString());
                }
                // Only code 1 carries credentials; codes -1 and -2 set FAIL explicitly, and any
                // other code leaves m_UserIdentified as IsUserIdentified reset it, which is FAIL.
                if (intAuthenticationCode == 1)
                {
                    //Decrypt the encrypted string

                    try
                    {
                        if (m_Logger != null)
                            m_Logger.Trace("Decrypt Transactions Data Start-->");
                        CAesEncrypt objT_AesEncrypt = new CAesEncrypt();
                        // The three buffers come back encrypted with the key and IV this instance
                        // made for the current call, and each is decrypted into its own array.
                        objT_AesEncrypt.DecryptByteFromByte(byUserName, m_strTouchControlKey, m_strTouchControlIV, ref byT_UserName);
                        objT_AesEncrypt.DecryptByteFromByte(byDomain, m_strTouchControlKey, m_strTouchControlIV, ref byT_Domain);
                        objT_AesEncrypt.DecryptByteFromByte(byPassword, m_strTouchControlKey, m_strTouchControlIV, ref byT_Password);
                    }
                    catch(Exception exp)
                    {
                        // A decryption failure is only logged here and the code goes on; an array
                        // still null then makes Encoding.GetString throw, and the outer catch
                        // keeps whatever result was already stored.
                        if (m_Logger != null)
                            m_Logger.Trace("Exception Occured in Decrypt Transactions Data: " + exp.Message);
                    }
                    finally
                    {
                        if (m_Logger != null)
                            m_Logger.Trace("Decrypt Transactions Data Over<--");
                    }
                    // The decrypted bytes are read as UTF-16 text, so the other side must have
                    // encoded the user name, domain and password that way.
                    strT_UserName = System.Text.Encoding.Unicode.GetString(byT_UserName);
                    strT_Domain = System.Text.Encoding.Unicode.GetString(byT_Domain);
                    strT_Password = System.Text.Encoding.Unicode.GetString(byT_Password);
                    
                    // Both user name and domain are compared after ToLower, so a match is
                    // case-insensitive; for example "Admin" in "WORK" matches "admin" in "work".
                    if ((strT_UserName.ToLower() == m_strusername.ToLower()) && (strT_Domain.ToLower() == m_strdomainname.ToLower()))
                    {
                        m_UserIdentified = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_CURRENTUSER;
                        if (m_Logger != null)
                            m_Logger.Trace("Current User");
                    }
                    else
                    {
                        // A match for another name is checked against the accounts known to
                        // CLoginUserUtilities; a fingerprint still enrolled for an account that no
                        // longer exists is treated as a failure.
                        CLoginUserUtilities objloginuser = new CLoginUserUtilities();
                        if (!objloginuser.CheckUserExist(strT_UserName, strT_Domain))
                        {
                            m_UserIdentified = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FAIL;
                            if (m_Logger != null)
                                m_Logger.Trace("User deleted");
                        }
                        else
                        {
                            m_UserIdentified = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_NOTCURRENTUSER;  
                            if (m_Logger != null)
                                m_Logger.Trace("Not Current User");
                       }
                    }

                    // The finger ID is stored for every code-1 report, whether the verdict is
                    // current user, other user or failure, but never for codes -1 or -2.
                    m_intFingerID = intFingerID;

                 
                    // Credentials are stored only for another existing account; a current-user
                    // match or a failure stores nothing.
                    if (m_UserIdentified == eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_NOTCURRENTUSER)
                    {
                        //Saves details into flash for FUS, based on mod of operation
                        if (m_Logger != null)
                            m_Logger.Trace("Start save FUS info");                        

                        // If the sensor properties cannot be read, nothing is stored and the
                        // result stays NOTCURRENTUSER.
                        if (COAEStub.GetInstance().GetSensorAllProperty(out bIsSecuritySensor, out bIsFlashStorage, out iSensorID, out bSupportCompareOnChip, out bSupportPowerOnFpFlash))
                        {
                            if (bIsSecuritySensor)
                            {
                                //Sesnsor is Secure Sensor and in Enhanced Mode
                                if (m_Logger != null)
                                {
                                    m_Logger.Trace("Security Sensor in Enhanced mode");
                                }

                                // For a security sensor the user collection route is tried first,
                                // and SaveFUSInfo is used only when the collection cannot be
                                // loaded.
                                if (CEnrollmentDatastore.GetInstance().GetAllUsersInfo(out m_EDSUserCollection) == (int)EDSStatus.STATUS_EDS_SUCCESS)
                                {
                                    if (m_Logger != null)
                                    {
                                        m_Logger.Trace("enter SetAutoLogonUsers(), strUserName is " + strT_UserName + ", strDomain is " + strT_Domain);
                                    }

                                    // The old auto-logon user is cleared before the new one is
                                    // set, so if SetAutoLogonUsers returns false the collection is
                                    // not saved and the result stays NOTCURRENTUSER.
                                    CEnrollmentDatastore.GetInstance().ClearAutoLogonUser();
                                    if (CEnrollmentDatastore.GetInstance().SetAutoLogonUsers(ref m_EDSUserCollection, strT_UserName, strT_Domain, strT_Password))
                                    {
                                        // Only after the collection has been saved does the
                                        // verdict become FUSUSER.
                                        CEnrollmentDatastore.GetInstance().Save(m_EDSUserCollection);
                                        m_UserIdentified = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FUSUSER;
                                    }
                                }
                                else
                                {
                                    if (CEnrollmentDatastore.GetInstance().SaveFUSInfo(strT_UserName, strT_Domain, strT_Password) == true)
                                    {
                                        m_UserIdentified = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FUSUSER;
                                    }
                                }
                            }
                            else if (!bIsSecuritySensor)
                            {
                                //Non Secure sensor or Secure Sensor in Basic Mode
                                if (m_Logger != null)
                                {
                                    m_Logger.Trace("Not Security Sensor");
                                }
                                // Flash is used only when iSensorID is one of these two values, the
                                // sensor has flash storage and bSupportPowerOnFpFlash is false. Any other
                                // combination takes the disk branch below.
                                if (((iSensorID == 0x2550) || (iSensorID == 0x1600)) && (bIsFlashStorage == true) && (bSupportPowerOnFpFlash == false))
                                {
                                    //Non Secure Sensor Or Secure Sensor in Basic Mode: Use flash to store Credentials
                                    if (m_Logger != null)
                                    {
                                        m_Logger.Trace("Not Security Sensor: Use Flash to store");
                                    }
                                    
                                    // This flash branch follows the same steps as the
                                    // security-sensor branch: the user collection when it loads,
                                    // SaveFUSInfo when it does not.
                                    if (CEnrollmentDatastore.GetInstance().GetAllUsersInfo(out m_EDSUserCollection) == (int)EDSStatus.STATUS_EDS_SUCCESS)
                                    {
                                        if(m_Logger != null)
                                        {
                                            m_Logger.Trace("enter SetAutoLogonUsers(), strUserName is " + strT_UserName + ", strDomain is " + strT_Domain);
                                        }

                                        CEnrollmentDatastore.GetInstance().ClearAutoLogonUser();
                                        if (CEnrollmentDatastore.GetInstance().SetAutoLogonUsers(ref m_EDSUserCollection, strT_UserName, strT_Domain, strT_Password))
                                        {
                                            CEnrollmentDatastore.GetInstance().Save(m_EDSUserCollection);
                                            m_UserIdentified = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FUSUSER;
                                        }
                                    }
                                    else
                                    {
                                        if (CEnrollmentDatastore.GetInstance().SaveFUSInfo(strT_UserName,strT_Domain,strT_Password) == true)
                                        {
                                            m_UserIdentified = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FUSUSER;
                                        }
                                    }
                                }
                                else
                                {
                                    if (m_Logger != null)
                                    {
                                        m_Logger.Trace("Not Security Sensor: Use HDD to store");
                                    }
                                    // The disk branch has no SaveFUSInfo fallback; if the user
                                    // collection cannot be loaded, nothing is stored and the
                                    // result stays NOTCURRENTUSER.
                                    if (CEnrollmentDatastore.GetInstance().GetAllUsersInfo(out m_EDSUserCollection) == (int)EDSStatus.STATUS_EDS_SUCCESS)
                                    {
                                        if (m_Logger != null)
                                        {
                                            m_Logger.Trace("enter SetAutoLogonUsers(), strUserName is " + strT_UserName + ", strDomain is " + strT_Domain);
                                        }

                                        CEnrollmentDatastore.GetInstance().ClearAutoLogonUser();
                                        // As in the other branches, a false return leaves the
                                        // auto-logon user cleared and the collection unsaved.
                                        if (CEnrollmentDatastore.GetInstance().SetAutoLogonUsers(ref m_EDSUserCollection, strT_UserName, strT_Domain, strT_Password))
                                        {
                                            CEnrollmentDatastore.GetInstance().Save(m_EDSUserCollection);
                                            m_UserIdentified = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FUSUSER;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (m_Logger != null)
                    {
                        m_Logger.Trace("Inside IdentificationForTouchControlHandler, intAuthenticationCode == 1 ");
                    }
                }
                else if (intAuthenticationCode == -1)
                {
                    // Code -1 sets FAIL and leaves the finger ID at the -1 set by
                    // IsUserIdentified.
                    m_UserIdentified = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FAIL;
                    if (m_Logger != null)
                    {
                        m_Logger.Trace("Inside IdentificationForTouchControlHandler, intAuthenticationCode == -1 ");
                    }
                }
                else if (intAuthenticationCode == -2)
                {
                    // Code -2 is handled the same way as -1; both show up only as different trace
                    // lines.
                    m_UserIdentified = eTouchControlTransactionIdentifiedResult.TOUCHCONTROLTRANSACTION_IDENTIFIED_FAIL;
                    if (m_Logger != null)
                    {
                        m_Logger.Trace("Inside IdentificationForTouchControlHandler, intAuthenticationCode == -2 ");
                    }
                }
            }
            catch (Exception exp)
            {
                // An exception anywhere in the handler is logged and not passed on, so
                // IsUserIdentified returns whatever verdict was stored before the throw.
                if (m_Logger != null) m_Logger.Error("Exception Occured in IdentificationForTouchControlHandler(): " + exp.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting IdentificationForTouchControlHandler()");
            }
        }
    }
}
