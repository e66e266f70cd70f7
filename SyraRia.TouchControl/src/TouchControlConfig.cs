using System;
using System.Collections.Generic;

//FUS
using SyraRia.EDS;
using SyraRia.TBAUtilities;
using SyraRia.OAE;
using SyraRia.OAE.Domain;
using NLog;

namespace SyraRia.TouchControl
{
    /// <summary>
    /// Event delegate for various Touch Controls configuration status changes.
    /// </summary>
    /// <param name="objEventType">configuration event type</param>
    internal delegate void ConfigUpdatedEventDelegate(eConfigUpdatedEventType objEventType);

    /// <summary>
    /// Config Events.
    /// </summary>
    internal enum eConfigUpdatedEventType
    {
        /// <summary>
        /// No event
        /// </summary>
        ConfigUpdated_Event_None,
        /// <summary>
        /// Sensor Detected
        /// </summary>
        ConfigUpdated_Event_SensorDetected,
        /// <summary>
        /// Sensor Removed
        /// </summary>
        ConfigUpdated_Event_SensorRemoved,

        /// <summary>
        /// Fus enabled
        /// </summary>
        ConfigUpdated_Event_FUSEnabled,
        /// <summary>
        /// Fus disabled
        /// </summary>
        ConfigUpdated_Event_FUSDisabled,

        /// <summary>
        /// QL enabled
        /// </summary>
        ConfigUpdated_Event_QLEnabled,
        /// <summary>
        /// QL disabled
        /// </summary>
        ConfigUpdated_Event_QLDisabled,

        /// <summary>
        /// LED enabled 
        /// </summary>
        ConfigUpdated_Event_LEDEnabled,
        /// <summary>
        /// LED disabled
        /// </summary>
        ConfigUpdated_Event_LEDDisabled,

        /// <summary>
        /// Touch Control enabled
        /// </summary>
        ConfigUpdated_Event_TouchControlEnabled,
        /// <summary>
        /// Touch Control disabled
        /// </summary>
        ConfigUpdated_Event_TouchControlDisabled,

        /// <summary>
        /// ANy user enrolled
        /// </summary>
        ConfigUpdated_Event_AnyUserEnrolled,
        /// <summary>
        /// No User enrolled
        /// </summary>
        ConfigUpdated_Event_NoUserEnrolled,

        /// <summary>
        /// Sensor Finger On
        /// </summary>
        ConfigUpdated_Event_SensorFingerOn,
        /// <summary>
        /// Sensor Finger Off
        /// </summary>
        ConfigUpdated_Event_SensorFingerOff,

        /// <summary>
        /// Finger Template is updated
        /// </summary>
        ConfigUpdated_Event_FingerTemplateUpdated,

        /// <summary>
        /// Premium trial ended: Touch Control disabled
        /// </summary>
        ConfigUpdated_Event_PremiumTrialTouchControlDisabled
    };

    /// <summary>
    /// IdentifyUser configuration status report class.
    /// </summary>
    internal class TouchControlConfig
    {
        /// <summary>
        /// logger for this class
        /// </summary>
        private static Logger m_Logger = null;

        /// <summary>
        /// Configuration Event updates.
        /// </summary>
        public event ConfigUpdatedEventDelegate ConfigUpdatedEvent;

        /// <summary>
        /// Login User
        /// </summary>
        CLoginUserUtilities m_objloginuser;

        /// <summary>
        /// Sensor 
        /// </summary>
        IOAE m_isensor;

        /// <summary>
        /// User Enrolled in the local machine
        /// </summary>
        private EDSUserCollection m_objUserCollection;

        /// <summary>
        /// List of all UsersTouchControl
        /// </summary> 
        private List<FingerTemplate> m_lstFingerTemplates;

        /// <summary>
        /// Count of Finger Templates
        /// </summary>
        private int m_iFingerTemplatesCount;

        /// <summary>
        /// Flag which points to whether sensor is connected or not
        /// </summary>
        private bool m_IsSensorConnected;
        /// <summary>
        /// Flag which points to whether sensor is connected or not
        /// </summary>
        public bool IsSensorConnected
        {
            // Set from the sensor at construction; afterwards only the sensor status handler
            // changes it.
            get
            {
                return m_IsSensorConnected;
            }
        }

        /// <summary>
        /// Flag which points to whether finger is on the sensor or not
        /// </summary>
        private bool m_IsFingerOn;
        /// <summary>
        /// Flag which points to whether finger is on the sensor or not
        /// </summary>
        public bool IsFingerOn
        {
            // The setter lets a caller clear the flag after handling a touch. Once it is false,
            // the next live-capture event counts as a change and raises SensorFingerOn again.
            get
            {
                return m_IsFingerOn;
            }
            set
            {
                m_IsFingerOn = value;
            }
        }

        /// <summary>
        /// Flag which points to whether Touch Control is enabled or not
        /// </summary>
        private bool m_IsTouchControlEnabled;
        /// <summary>
        /// Flag which points to whether Touch Control is enabled or not
        /// </summary>
        public bool IsTouchControlEnabled
        {
            // This flag is never set on its own. It is true whenever FUS or QL is on.
            get { return m_IsTouchControlEnabled; }
        }

        /// <summary>
        /// Flag which points to whether FUS is enabled or not
        /// </summary>
        private bool m_IsFUSEnabled;
        /// <summary>
        /// Flag which points to whether FUS is enabled or not
        /// </summary>
        public bool IsFUSEnabled
        {
            get { return m_IsFUSEnabled; }
        }

        /// <summary>
        /// Flag which points to whether QL is enabled or not
        /// </summary>
        private bool m_IsQLEnabled;
        /// <summary>
        /// Flag which points to whether QL is enabled or not
        /// </summary>
        public bool IsQLEnabled
        {
            get { return m_IsQLEnabled; }
        }

        /// <summary>
        /// Flag which points to whether any user is enrolled or not
        /// </summary>
        private bool m_IsAnyUserEnrolled;
        /// <summary>
        /// Flag which points to whether any user is enrolled or not
        /// </summary>
        public bool IsAnyUserEnrolled
        {
            // True when at least one finger template was read from the store. A failed read counts
            // as zero templates, so it leaves this false.
            get { return m_IsAnyUserEnrolled; }
        }

        /// <summary>
        /// Flag which points to whether LED is enabled or not
        /// </summary>
        private bool m_IsLEDEnabled;
        /// <summary>
        /// Flag which points to whether LED is enabled or not
        /// </summary>
        public bool IsLEDEnabled
        {
            get { return m_IsLEDEnabled; }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public TouchControlConfig()
        {
            m_strusername = "";
            m_strdomainname = "";
            try
            {
                m_objloginuser = new CLoginUserUtilities();
                // The session user and domain are read first because every flag below is looked up
                // for that account. The EDS handler reuses them, and they are never read again
                // after construction.
                m_objloginuser.GetSessionUser(ref m_strusername, ref m_strdomainname);
                m_isensor = COAE.GetInstance();
                // The sensor is initialized here, before it is asked whether a sensor is
                // connected.
                m_isensor.Initialize();
                CEnrollmentDatastore.GetInstance().GetFusFlag(m_strusername, m_strdomainname, ref m_IsFUSEnabled);
                CEnrollmentDatastore.GetInstance().GetQLFlag(m_strusername, m_strdomainname, ref m_IsQLEnabled);
                CEnrollmentDatastore.GetInstance().GetLEDEnabled(m_strusername, m_strdomainname, ref m_IsLEDEnabled);

                // For example, FUS on and QL off gives Touch Control enabled, and both off gives
                // disabled.
                if (m_IsFUSEnabled || m_IsQLEnabled)
                {
                    m_IsTouchControlEnabled = true;
                }
                else
                {
                    m_IsTouchControlEnabled = false;
                }

                // The user collection is used only when the call returns STATUS_EDS_SUCCESS. Any other result falls
                // back to an empty list, so no user counts as enrolled.
                if (CEnrollmentDatastore.GetInstance().GetAllUsersInfo(out m_objUserCollection) == (int)EDSStatus.STATUS_EDS_SUCCESS)
                {
                    m_objUserCollection.GetAllUsersFingerTemplates(out m_lstFingerTemplates);
                }
                else
                {
                    m_lstFingerTemplates = new List<FingerTemplate>();
                }
                // The count is cached so the EDS handler can detect a change. It compares counts
                // only, so replacing a template while keeping the same count raises no event.
                m_iFingerTemplatesCount = m_lstFingerTemplates.Count;

                if (m_iFingerTemplatesCount == 0)
                {
                    m_IsAnyUserEnrolled = false;
                }
                else
                {
                    m_IsAnyUserEnrolled = true;
                }

                m_IsSensorConnected = m_isensor.IsSensorConnected();

                // No touch is assumed at start. Only a live-capture event sets this.
                m_IsFingerOn = false;

                // Both handlers are subscribed after every cached value is set, so they never
                // compare against unset state. Without these subscriptions the flags would keep
                // their construction values.
                m_isensor.SensorStatusUpdates += new SensorStatusHandler(TouchControlConfig_SensorStatusHandler);
                CEnrollmentDatastore.GetInstance().EDSUpdatedHandler += new EDSUpdatedEventDelegate(TouchControlConfig_EDSUpdatedHandler);

                // The logger is assigned last. If any earlier step throws, the catch leaves it
                // null and this class logs nothing. The field is static, so each new instance
                // resets it for all instances.
                m_Logger = LogManager.GetLogger("SyraRia.TouchControl.Log");
            }
            catch (Exception)
            {
                m_Logger = null;
            }
        }

        /// <summary>
        /// User name of the session user.
        /// </summary>
        private string m_strusername;

        /// <summary>
        /// Domain name of the session user.
        /// </summary>
        private string m_strdomainname;

        /// <summary>
        /// Destructor.
        /// </summary>
        ~TouchControlConfig()
        {
            try
            {
                // Finalizers run on the finalizer thread, where an unhandled exception ends the
                // process, so failures here are swallowed. Removing a newly created delegate works
                // because delegates compare equal by target and method.
                CEnrollmentDatastore.GetInstance().EDSUpdatedHandler -= new EDSUpdatedEventDelegate(TouchControlConfig_EDSUpdatedHandler);
                m_isensor.SensorStatusUpdates -= new SensorStatusHandler(TouchControlConfig_SensorStatusHandler);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handler for ED/S update.
        /// </summary>
        protected void TouchControlConfig_EDSUpdatedHandler()
        {
            // Runs on every datastore update. It rereads each flag into a local, compares it with
            // the cached field and raises one event per changed field. An update that changes
            // nothing raises nothing.
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering TouchControlConfig_EDSUpdatedHandler()");
                bool bFUSEnabled = false;
                bool bQLEnabled = false;
                bool bLEDEnabled = false;
                bool bTouchControlEnabled = false;
                bool bIsAnyUserEnrolled = false;
                int iCount = 0;


                CEnrollmentDatastore.GetInstance().GetFusFlag(m_strusername, m_strdomainname, ref bFUSEnabled);
                CEnrollmentDatastore.GetInstance().GetQLFlag(m_strusername, m_strdomainname, ref bQLEnabled);
                CEnrollmentDatastore.GetInstance().GetLEDEnabled(m_strusername, m_strdomainname, ref bLEDEnabled);

                if (bFUSEnabled || bQLEnabled)
                {
                    bTouchControlEnabled = true;
                }
                else
                {
                    bTouchControlEnabled = false;
                }

                // The collection and template list fields are replaced on every update, even when
                // no event follows.
                if (CEnrollmentDatastore.GetInstance().GetAllUsersInfo(out m_objUserCollection) == (int)EDSStatus.STATUS_EDS_SUCCESS)
                {
                    m_objUserCollection.GetAllUsersFingerTemplates(out m_lstFingerTemplates);
                }
                else
                {
                    m_lstFingerTemplates = new List<FingerTemplate>();
                }

                iCount = m_lstFingerTemplates.Count;

                if (iCount == 0)
                {
                    bIsAnyUserEnrolled = false;
                }
                else
                {
                    bIsAnyUserEnrolled = true;
                }

                // One difference is enough to enter this block. Each field is then checked and
                // reported separately below.
                if ((bFUSEnabled != m_IsFUSEnabled) || (bQLEnabled != m_IsQLEnabled) || (bLEDEnabled != m_IsLEDEnabled) || (bTouchControlEnabled != m_IsTouchControlEnabled) || (bIsAnyUserEnrolled != m_IsAnyUserEnrolled) || (iCount != m_iFingerTemplatesCount))
                {
                    if (m_Logger != null)
                    {
                        m_Logger.Trace("Status before EDSUpdated--FUSEnabled: " + m_IsFUSEnabled);
                        m_Logger.Trace("Status before EDSUpdated--QLEnabled: " + m_IsQLEnabled);
                        m_Logger.Trace("Status before EDSUpdated--LEDEnabled: " + m_IsLEDEnabled);
                        m_Logger.Trace("Status before EDSUpdated--TouchControlEnabled: " + m_IsTouchControlEnabled);
                        m_Logger.Trace("Status before EDSUpdated--AnyUserEnrolled: " + m_IsAnyUserEnrolled);
                        m_Logger.Trace("Status before EDSUpdated--FingerTemplatesCount: " + m_iFingerTemplatesCount.ToString());
                    }

                    // Each field is updated before its event is raised, so a subscriber reading
                    // that property sees the new value. Events fire in a fixed order: FUS, QL,
                    // LED, Touch Control, enrollment, templates. While an earlier event runs, the
                    // later fields still hold their old values.
                    if (bFUSEnabled != m_IsFUSEnabled)
                    {
                        m_IsFUSEnabled = bFUSEnabled;
                        if (ConfigUpdatedEvent != null)
                        {
                            if (m_IsFUSEnabled)
                            {
                                ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_FUSEnabled);
                            }
                            else
                            {
                                ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_FUSDisabled);
                            }
                        }
                    }

                    if (bQLEnabled != m_IsQLEnabled)
                    {
                        m_IsQLEnabled = bQLEnabled;
                        if (ConfigUpdatedEvent != null)
                        {
                            if (m_IsQLEnabled)
                            {
                                ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_QLEnabled);
                            }
                            else
                            {
                                ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_QLDisabled);
                            }
                        }
                    }

                    if (bLEDEnabled != m_IsLEDEnabled)
                    {
                        m_IsLEDEnabled = bLEDEnabled;
                        if (ConfigUpdatedEvent != null)
                        {
                            if (m_IsLEDEnabled)
                            {
                                ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_LEDEnabled);
                            }
                            else
                            {
                                ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_LEDDisabled);
                            }
                        }
                    }

                    // This can fire in the same update as a FUS or QL event. For example, FUS
                    // going off while QL stays off raises FUSDisabled and then
                    // TouchControlDisabled.
                    if (bTouchControlEnabled != m_IsTouchControlEnabled)
                    {
                        m_IsTouchControlEnabled = bTouchControlEnabled;
                        if (ConfigUpdatedEvent != null)
                        {
                            if (m_IsTouchControlEnabled)
                            {
                                ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_TouchControlEnabled);
                            }
                            else
                            {
                                ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_TouchControlDisabled);
                            }
                        }
                    }

                    if (bIsAnyUserEnrolled != m_IsAnyUserEnrolled)
                    {
                        m_IsAnyUserEnrolled = bIsAnyUserEnrolled;
                        if (ConfigUpdatedEvent != null)
                        {
                            if (m_IsAnyUserEnrolled)
                            {
                                ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_AnyUserEnrolled);
                            }
                            else
                            {
                                ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_NoUserEnrolled);
                            }
                        }
                    }

                    if (iCount != m_iFingerTemplatesCount)
                    {
                        if (ConfigUpdatedEvent != null)
                        {
                            // A move to or from zero is already reported as AnyUserEnrolled or
                            // NoUserEnrolled, so FingerTemplateUpdated fires only between two
                            // non-zero counts. Example: 0 to 3 raises only AnyUserEnrolled, 3 to 5
                            // raises FingerTemplateUpdated, and 5 to 0 raises only NoUserEnrolled.
                            if (!((m_iFingerTemplatesCount == 0) && (iCount != 0)) && !((m_iFingerTemplatesCount != 0) && (iCount == 0)))
                            {
                                ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_FingerTemplateUpdated);
                            }
                        }
                        // The count is stored after the test above, which needs the old count. It
                        // is stored even when nothing is subscribed.
                        m_iFingerTemplatesCount = iCount;
                    }

                    if (m_Logger != null)
                    {
                        m_Logger.Trace("Status after EDSUpdated--FUSEnabled: " + m_IsFUSEnabled);
                        m_Logger.Trace("Status after EDSUpdated--QLEnabled: " + m_IsQLEnabled);
                        m_Logger.Trace("Status after EDSUpdated--LEDEnabled: " + m_IsLEDEnabled);
                        m_Logger.Trace("Status after EDSUpdated--TouchControlEnabled: " + m_IsTouchControlEnabled);
                        m_Logger.Trace("Status after EDSUpdated--AnyUserEnrolled: " + m_IsAnyUserEnrolled);
                        m_Logger.Trace("Status after EDSUpdated--FingerTemplatesCount: " + m_iFingerTemplatesCount.ToString());
                    }
                }
            }
            catch (Exception exp)
            {
                // An exception thrown by a subscriber also ends up here and stops the events still
                // due in this update. Fields already updated keep their new values.
                if (m_Logger != null) m_Logger.Error("Exception Occured in TouchControlConfig_EDSUpdatedHandler(): " + exp.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting TouchControlConfig_EDSUpdatedHandler()");
            }
        }

        /// <summary>
        /// Handler for Sensor status udpates.
        /// </summary>
        /// <param name="objSensorEvent">Sensor Event</param>
        private void TouchControlConfig_SensorStatusHandler(OAEEvent objSensorEvent)
        {
            try
            {
                if (m_Logger != null)
                    m_Logger.Trace("Entering TouchControlConfig_SensorStatusHandler()");
                // Only a detect or remove event changes the sensor state.
                bool bSensorConnected = m_IsSensorConnected;
                bool bFingerOn = false;

                switch (objSensorEvent.EventType)
                {
                    case eOAEEventType.OAEEventType_SensorDetected:
                        //Sensor is plugged in
                        bSensorConnected = true;
                        break;

                    case eOAEEventType.OAEEventType_SensorRemoved:
                        //Sensor is Plugged out
                        bSensorConnected = false;
                        break;

                    // A live capture is the only event that marks a finger as on. Every other
                    // event computes the finger as off.
                    case eOAEEventType.OAEEventType_LiveCaptureStarted:
                        bFingerOn = true;
                        break;

                    default:
                        break;
                }

                if ((bSensorConnected != m_IsSensorConnected) || (bFingerOn != m_IsFingerOn))
                {
                    if (m_Logger != null)
                    {
                        m_Logger.Trace("Status before SensorStatusUpdated--IsSensorConnected: " + m_IsSensorConnected);
                        m_Logger.Trace("Status before SensorStatusUpdated--IsFingerOn: " + m_IsFingerOn);
                    }

                    // Sensor state is updated and reported before finger state.
                    if (bSensorConnected != m_IsSensorConnected)
                    {
                        m_IsSensorConnected = bSensorConnected;
                        if (ConfigUpdatedEvent != null)
                        {
                            if (m_IsSensorConnected)
                            {
                                ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_SensorDetected);
                            }
                            else
                            {
                                ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_SensorRemoved);
                            }
                        }
                    }

                    if (bFingerOn != m_IsFingerOn)
                    {
                        m_IsFingerOn = bFingerOn;
                        // Only the change to on raises an event. Finger off is recorded without an
                        // event, and SensorFingerOff is never raised here.
                        if (ConfigUpdatedEvent != null && m_IsFingerOn)
                        {
                            ConfigUpdatedEvent(eConfigUpdatedEventType.ConfigUpdated_Event_SensorFingerOn);
                        }
                    }

                    if (m_Logger != null)
                    {
                        m_Logger.Trace("Status after SensorStatusUpdated--IsSensorConnected: " + m_IsSensorConnected);
                        m_Logger.Trace("Status after SensorStatusUpdated--IsFingerOn: " + m_IsFingerOn);
                    }
                }
            }
            catch (Exception exp)
            {
                if (m_Logger != null) m_Logger.Error("Exception Occured in TouchControlConfig_SensorStatusHandler(): " + exp.Message);
            }
            finally
            {
                if (m_Logger != null)
                    m_Logger.Trace("Exiting TouchControlConfig_SensorStatusHandler()");
            }

        }
    }
}
