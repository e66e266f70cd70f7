using System;
using System.Windows.Media.Imaging;
using System.ComponentModel;

namespace SyraRia.FPR
{
    /// <summary>
    /// Represent the table that store the registered web site list
    /// </summary>
    public class RegisteredWebsite : INotifyPropertyChanged
    {
        
        /// <summary>
        /// Parameterless constructor leaves every field at its default (null strings, false, zero,
        /// no image), so a caller can fill the values in through the properties.
        /// </summary>
        public RegisteredWebsite()
        {
            
        }
        
        /// <summary>
        /// Constructor of RegisteredWebsite including all parameters
        /// </summary>
        /// <param name="strWebSiteName">Name of website</param>
        /// <param name="b_IsDefault">Is default quick login</param>
        /// <param name="strUserName">Username of website</param>
        /// <param name="strPassword">Password of website</param>
        /// <param name="strAddress">Address of website including http://..../</param>
        /// <param name="strFormID">Form ID of website login</param>
        /// <param name="intLoginWithFP">Is login with fp</param>
        /// <param name="image">Image of website</param>
        /// <param name="strFullAddress">From the first http to the server</param>
        public RegisteredWebsite(string strWebSiteName,
                                 bool b_IsDefault,
                                 string strUserName,
                                 string strPassword,
                                 string strAddress,
                                 string strFormID,
                                 int intLoginWithFP,
                                 BitmapImage image,
                                 string strFullAddress)
        {
            // Fields are set directly rather than through the properties, so building an entry
            // never raises PropertyChanged; no listener can be attached yet anyway.
            m_strWebSiteName = strWebSiteName;
            b_IsDefaultInQL = b_IsDefault;
            m_strUserName = strUserName;
            m_strPassword = strPassword;
            m_strAddress = strAddress;
            m_LogInWithFP = intLoginWithFP;
            m_strFormID = strFormID;
            m_Image = image;
            m_strFullAddress = strFullAddress;
        }

        #region Data Members
        /// <summary>
        /// No value is checked here or in the setters, so null or empty strings are stored as
        /// given.
        /// </summary>
        private String m_strWebSiteName;
        private Boolean b_IsDefaultInQL;
        private String m_strUserName;
        private String m_strPassword;
        private String m_strAddress;
        private String m_strFormID;
        private Int32 m_LogInWithFP;
        private String m_strFullAddress;
        private BitmapImage m_Image;         
        private String m_strCommonId;
        #endregion

        #region Global Public Parameters
        /// <summary>
        /// Name for web site
        /// </summary>
        public String WebSiteName
        {
            get
            {
                return m_strWebSiteName;
            }
            set
            {
                // String equality compares text, not references, so assigning equal text raises no
                // event; this keeps a two-way bound screen from looping on its own update.
                if (m_strWebSiteName == value) return;
                m_strWebSiteName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("WebSiteName"));
            }
        }

        /// <summary>
        /// Is default site show in quick login
        /// </summary>
        public Boolean DefaultInQL
        {
            get
            {
                return b_IsDefaultInQL;
            }
            set
            {
                if (b_IsDefaultInQL == value) return;
                b_IsDefaultInQL = value;
                OnPropertyChanged(new PropertyChangedEventArgs("DefaultInQL"));
            }
        }

        /// <summary>
        /// User name of the web site
        /// </summary>
        public String UserName
        {
            get
            {
                return m_strUserName;
            }
            set
            {
                // Null compares equal to null, so clearing an already empty name raises no event.
                if (m_strUserName == value) return;
                m_strUserName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("UserName"));
            }
        }

        /// <summary>
        /// Password of web site
        /// </summary>
        public String Password
        {
            get
            {
                return m_strPassword;
            }
            set
            {
                // The password is kept as plain text in memory, exactly as passed in, and is
                // notified like any other value.
                if (m_strPassword == value) return;
                m_strPassword = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Password"));
            }
        }

        /// <summary>
        /// Address of site including "http://*/"
        /// </summary>
        public String Address
        {
            get
            {
                return m_strAddress;
            }
            set
            {
                if (m_strAddress == value) return;
                m_strAddress = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Address"));
            }
        }

        /// <summary>
        /// Form ID of website
        /// </summary>
        public String FormID
        {
            get
            {
                return m_strFormID;
            }
            set
            {
                if (m_strFormID == value) return;
                m_strFormID = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FormID"));
            }
        }

        /// <summary>
        /// Is user login with fp
        /// </summary>
        public Int32 LogInStatus
        {
            get
            {
                return m_LogInWithFP;
            }
            set
            {
                // Only a change of the number is reported; the meaning of each value is decided by
                // the callers.
                if (m_LogInWithFP == value) return;
                m_LogInWithFP = value;
                OnPropertyChanged(new PropertyChangedEventArgs("LogInStatus"));
            }
        }

        /// <summary>
        /// From the first http to the server
        /// </summary>
        public String FullAddress
        {
            get
            {
                return m_strFullAddress;
            }
            set
            {
                if (m_strFullAddress == value) return;
                m_strFullAddress = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FullAddress"));
            }
        }

        public BitmapImage ImageForWL
        {
            get
            {
                return m_Image;
            }
            set
            {
                // Unlike the other setters there is no equality check, so every assignment, even
                // of the same image, raises a change notification and makes the screen re-read the
                // picture.
                m_Image = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ImageForWL"));
            }
        }

        /// <summary>
        /// Common ID of the website's profile
        /// </summary>
        public String CommonId
        {
            get
            {
                return m_strCommonId;
            }
            set
            {
                if (m_strCommonId == value) return;
                m_strCommonId = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CommonId"));
            }
        }
        #endregion

        public override string ToString()
        {
            return base.ToString();
        }

       #region Event to refresh the property
        
        /// <summary>
        /// The event is raised only when at least one handler is attached; with no handler the call
        /// does nothing.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                // The sender is this entry, so a handler shared across a list can tell which
                // website changed.
                PropertyChanged(this, e);
            }
        }

        /// <summary>
        /// Screens bound to these properties subscribe here; the setters report changes by the
        /// names passed in, so a renamed property needs its matching string changed too.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
    

}
