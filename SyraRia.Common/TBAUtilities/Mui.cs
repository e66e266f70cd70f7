using System;
using System.Globalization;
using System.Reflection;
using System.Windows;

namespace SyraRia.TBAUtilities
{
    /// <summary>
    /// The product's localized strings. The string table is not part of the product's tree, so a
    /// string id reads as its own text ("663") and a key as the key itself: distinct ids stay
    /// distinct texts.
    /// </summary>
    public static class Mui
    {
        /// <summary>Named string ids (ids of the string table, kept apart from the numeric ids the callers use).</summary>
        public enum Str
        {
            K_CABEL_1 = 801,
            FP_CONTINUE_1 = 802,
            Delete_FP = 803
        }

        /// <summary>Windows UI language ids (LANGID) of the languages the store knows.</summary>
        public enum LangId
        {
            LANG_ZH_TW = 0x0404,
            LANG_CH_HK = 0x0C04,
            LANG_FR_FR = 0x040C,
            LANG_DE_DE = 0x0407,
            LANG_EN = 0x0409,
            LANG_FI_FI = 0x040B,
            LANG_FR_CA = 0x0C0C,
            LANG_IT_IT = 0x0410,
            LANG_JA_JP = 0x0411,
            LANG_KO_KR = 0x0412,
            LANG_NL_NL = 0x0413,
            LANG_NO_NO = 0x0414,
            LANG_RU_RU = 0x0419,
            LANG_SV_SE = 0x041D,
            LANG_ZH_CN = 0x0804,
            LANG_PT_BR = 0x0416,
            LANG_PT_PT = 0x0816,
            LANG_SP_ES = 0x0C0A
        }

        /// <summary>
        /// Primary language ids (the LANGID's low byte), the fallback for a sub-language not
        /// listed in LangId. A language's main variant carries the primary id; its other variant
        /// keeps its full LANGID, which a low byte never equals, so the main variant takes the
        /// whole language.
        /// </summary>
        public enum Dev
        {
            LANG_ZH_TW = 0x04,
            LANG_CH_HK = 0x0C04,
            LANG_FR_FR = 0x0C,
            LANG_DE_DE = 0x07,
            LANG_EN = 0x09,
            LANG_SP_ES = 0x0A,
            LANG_FI_FI = 0x0B,
            LANG_FR_CA = 0x0C0C,
            LANG_IT_IT = 0x10,
            LANG_JA_JP = 0x11,
            LANG_KO_KR = 0x12,
            LANG_NL_NL = 0x13,
            LANG_NO_NO = 0x14,
            LANG_RU_RU = 0x19,
            LANG_SV_SE = 0x1D,
            LANG_PT_PT = 0x16
        }

        public static string GetString(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }

        public static string GetString(string key)
        {
            return key;
        }

        /// <summary>Puts the id's string on an element's Text, else Header, else Content.</summary>
        public static void SetString(object element, int id)
        {
            SetText(element, GetString(id));
        }

        public static void SetString(object element, string key)
        {
            SetText(element, GetString(key));
        }

        private static void SetText(object element, string text)
        {
            foreach (string name in new string[] { "Text", "Header", "Content" })
            {
                PropertyInfo property = element.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (property != null && property.CanWrite && property.PropertyType.IsAssignableFrom(typeof(string)))
                {
                    property.SetValue(element, text, null);
                    return;
                }
            }
        }
    }

    /// <summary>String ids that ProjectGlobal.LoadStrings puts on the elements named after them (with m_).</summary>
    public enum UString
    {
        RevealPasswordSwipeNowToReveal = 804
    }

    public static class ProjectGlobal
    {
        /// <summary>
        /// Walks the logical tree under root; every element whose name without "m_" is a UString
        /// member gets that string.
        /// </summary>
        public static void LoadStrings(DependencyObject root)
        {
            FrameworkElement element = root as FrameworkElement;
            string name = element != null ? element.Name : null;
            if (!string.IsNullOrEmpty(name))
            {
                if (name.StartsWith("m_"))
                    name = name.Substring(2);
                if (Enum.IsDefined(typeof(UString), name))
                    Mui.SetString(root, (int)(UString)Enum.Parse(typeof(UString), name));
            }
            foreach (object child in LogicalTreeHelper.GetChildren(root))
            {
                DependencyObject node = child as DependencyObject;
                if (node != null)
                    LoadStrings(node);
            }
        }
    }
}
