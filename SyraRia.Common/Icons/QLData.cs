using System;
using System.Xml.Serialization;
using SyraRia.OAE.Domain;

namespace SyraRia.Icons
{
    /// <summary>Where a Quick Launch entry came from, and so how the touch control launches it.</summary>
    public enum eQLIconDataBaseType
    {
        _undefined = 0,
        LocalItem = 1,
        WebSite = 2,
        Desktop = 3,
        Enrolled = 4
    }

    /// <summary>How an icon is shown and opened.</summary>
    public enum eQLIconType
    {
        _undefined = 0,
        BrowerType = 1,
        LocalType = 2,
        DesktopType = 3
    }

    /// <summary>
    /// A Quick Launch icon not assigned to a finger: the item to launch (a path, a website address
    /// or a desktop action such as "Lock"), its tip and the picture it is shown with.
    /// </summary>
    public class QLIcon
    {
        public string QLIconLaunchPath { get; set; }
        public string QLIconTip { get; set; }
        public eQLIconType QLIconType { get; set; }
        public string QLIconUri { get; set; }
    }

    /// <summary>A Quick Launch icon assigned to one finger of a user.</summary>
    public class QLData : QLIcon
    {
        public eQLIconDataBaseType QLDataBaseType { get; set; }

        /// <summary>Stored as its number: eFingerType has several names per value.</summary>
        [XmlIgnore]
        public eFingerType QLFinger { get; set; }

        [XmlElement("Finger")]
        public int FingerId
        {
            get { return (int)QLFinger; }
            set { QLFinger = (eFingerType)value; }
        }

        /// <summary>The same finger, kind and item (paths compared ignoring case).</summary>
        internal bool IsSameItem(QLData other)
        {
            return other != null && QLFinger == other.QLFinger && QLDataBaseType == other.QLDataBaseType
                && string.Equals(QLIconLaunchPath, other.QLIconLaunchPath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
