/*
 * Holds a bitmap, tool-tip text and a URI string behind plain read-write properties with no
 * validation or change notification.
 */
using System.Windows.Media.Imaging;

namespace SyraRia.FPR
{
    internal class QLImageForDG
    {
        BitmapSource m_Image;
        string m_ToolTip;
        string m_strUri;

        public BitmapSource ImageForDG
        {
            set
            {
                m_Image = value;
            }
            get
            {
                return m_Image;
            }
        }

        public string ToolTipForDG
        {
            set
            {
                m_ToolTip = value;
            }
            get
            {
                return m_ToolTip;
            }
        }


        public string strUri
        {
            set
            {
                m_strUri = value;
            }
            get
            { 
              return m_strUri;
            }
        }

        /// <summary>
        /// Starts with non-null defaults, an empty BitmapImage and empty strings, so readers get
        /// null only if a caller assigns it.
        /// </summary>
        public QLImageForDG()
        {
            m_Image = new BitmapImage();
            m_ToolTip = "";
            m_strUri = "";
        }
    }
}
