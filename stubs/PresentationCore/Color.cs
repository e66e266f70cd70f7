// Stand-in for WPF's System.Windows.Media.Color (PresentationCore), which Mono lacks: the ARGB
// colour value with FromArgb and the "#AARRGGBB" text that WPF's Color.ToString() gives.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Media
{
    /// <summary>An sRGB colour with alpha, as WPF's Color.</summary>
    public struct Color
    {
        private byte m_a;
        private byte m_r;
        private byte m_g;
        private byte m_b;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            Color c = new Color();
            c.m_a = a;
            c.m_r = r;
            c.m_g = g;
            c.m_b = b;
            return c;
        }

        /// <summary>"#AARRGGBB" in upper-case hex, as WPF writes it.</summary>
        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", m_a, m_r, m_g, m_b);
        }
    }
}
