// Stand-in for WPF's System.Windows.Media.Color and Colors (PresentationCore), for Mono, which has no WPF.
namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    /// <summary>
    /// Only ten of WPF's named colors are defined here, while WPF's Colors class offers many more;
    /// their ARGB values match WPF's.
    /// </summary>
    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Lime { get { return Color.FromArgb(255, 0, 255, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
    }
}
