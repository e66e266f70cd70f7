/*
 * Reads, writes and removes the GINADLL value under the Winlogon registry key through
 * CRegistryServices, comparing against or storing the fixed name SyraRia.GINA.dll. Each method
 * catches every exception and logs its message only when a logger was obtained, so callers never
 * see a failure. In that case IsGINAKeyExist reports false.
 */
using System;
using NLog;
using SyraRia.TBAUtilities;

namespace SyraRia.FPR
{
    class GINA
    {
        /// <summary>
        /// Shared by all three methods; it is created in the constructor even when the logger
        /// lookup failed.
        /// </summary>
        CRegistryServices m_objCRegistryServices;
        /// <summary>
        /// Object used for logging
        /// </summary>
        private NLog.Logger m_objLogger = null;

        public GINA()
        {
            try
            {
                // get the logger
                m_objLogger = LogManager.GetLogger("SyraRia.FPR.log");
            }
            catch (Exception)
            {
                // A null logger is allowed; each method checks for it before logging.
                m_objLogger = null;
            }

            m_objCRegistryServices = new CRegistryServices();
        }


        #region method IsGINAKeyExist
        /// <summary>
        /// Check if GINA dll key is exist in registry.
        /// If yes, return true, otherwise return false.
        /// </summary>
        /// <returns>bool</returns>
        public bool IsGINAKeyExist()
        {
            bool bRetVal = false;
            try
            {
                // The comparison is an exact, case-sensitive string match, so the same DLL name in
                // other letter case reads as false.
                if (m_objCRegistryServices.GetValue((int)CRegistryServices.REGHIVES.HKLM, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "GINADLL") == "SyraRia.GINA.dll")
                {
                    bRetVal = true;
                }
            }
            catch (Exception ex)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(ex.Message);
                }
            }

            return bRetVal;
        }
        #endregion

        #region method CreateGinaDLLKey
        /// <summary>
        /// Create a GINA DLL key in registry
        /// </summary>
        public void CreateGinaDLLKey()
        {
            try
            {
                // Writes the DLL name first, then sets LogonType and AllowMultipleTSSessions to 0;
                // if an earlier write throws, the later values are not set.
                m_objCRegistryServices.WriteRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "GINADLL", "SyraRia.GINA.dll");
                //Logontype  1:enable  0:disable
                m_objCRegistryServices.SetValue((int)CRegistryServices.REGHIVES.HKLM, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "LogonType", 0);
                // AllowMultipleTSSessions 1:enable  0:disable
                m_objCRegistryServices.SetValue((int)CRegistryServices.REGHIVES.HKLM, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "AllowMultipleTSSessions", 0);
            }
            catch (Exception ex)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(ex.Message);
                }
            }
        }
        #endregion

        #region method DeleteGinaDLLKey
        /// <summary>
        /// Delete the GINA DLL key  in registry
        /// </summary>
        public void DeleteGinaDLLKey()
        {
            try
            {
                // Only GINADLL is passed here; LogonType and AllowMultipleTSSessions, set by
                // CreateGinaDLLKey, are not touched.
                m_objCRegistryServices.DeleteRegistryKey((int)CRegistryServices.REGHIVES.HKLM, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon\", "GINADLL");
            }
            catch (Exception ex)
            {
                if (m_objLogger != null)
                {
                    m_objLogger.Error(ex.Message);
                }
            }
        }
        #endregion
    }
}
