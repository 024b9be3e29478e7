/*
 * A serializable pair of fill and text colors held as strings, with equality on both, plus static
 * color helpers. GetRandomColor draws from a palette of strongly colored members of the WPF Colors
 * class, built on first use and cached. ConvertColor turns '#RRGGBB', '#AARRGGBB', a bracketed
 * list of four labeled channel values, or a bracketed color name into a Color.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Reflection;
namespace Welralix.Cyleza.Model.Styles
{
    [Serializable]
    [XmlRoot("style")]
    public class Style 
    {
        private string fillColor;
        private string textColor;

        [DisplayName("Fill color")]
        public string FillColor
        {
            get { return fillColor; }
            set { fillColor = value; }
        }

        [DisplayName("Text color")]
        public string TextColor
        {
            get { return textColor; }
            set { textColor = value; }
        }

        public Style()
        {
            // The default style paints both fill and text opaque black.
            FillColor = "#FF000000";
            TextColor = "#FF000000";
        }
        public Style(string fc, string tc)
        {
            FillColor = fc;
            TextColor = tc;
        }
        public Style Clone()
        {
            return new Style(FillColor, TextColor);
        }

        public override string ToString()
        {
            return "FillColor: " + FillColor + "; TextColor: " + TextColor;
        }

        public override bool Equals(object obj)
        {            
            var style = obj as Style;
            if (style == null)
                return false;
            // Colors are compared as exact strings, so '#FF000000' and '#ff000000' count as
            // different styles.
            if (TextColor != style.TextColor)
                return false;
            if (FillColor != style.FillColor)
                return false;
            return true;
        }

        private static Random random = new Random();
        private static Color[] palette;
        public static Color GetRandomColor()
        {
            // The palette is built once on the first call and reused; later calls only draw from
            // the cached array.
            if (palette == null)
            {
                var colors = new List<Color>();
                var type = typeof(Colors);
                PropertyInfo[] propInfo = type.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                foreach (var prop in propInfo)
                    if (prop.PropertyType == typeof(Color))
                    {
                        var color = (Color)prop.GetValue(null,new object[]{});
                        // The three pairwise channel gaps add up to twice the spread between the
                        // largest and smallest channel, so this keeps colors whose spread exceeds
                        // 150. Pure red (255,0,0) scores 510 and stays, while any gray scores 0
                        // and is dropped.
                        if (Math.Abs(color.B - color.G) + Math.Abs(color.B - color.R) + Math.Abs(color.G - color.R) > 300)
                            colors.Add(color);
                    }
                palette = new Color[colors.Count];
                colors.CopyTo(palette);
            }
            return palette[random.Next(palette.Length)];
        }

        public static Color ConvertColor(string str)
        {
            byte alpha = 255;
            byte red = 0;
            byte green = 0;
            byte blue = 0;

            // Strings starting with '#' must be exactly 7 or 9 characters long; any other length
            // yields opaque black.
            if (str.IndexOf('#') == 0)
            {
                if (str.Length == 7)
                {
                    Byte.TryParse(str.Substring(1, 2), NumberStyles.HexNumber, null, out red);
                    Byte.TryParse(str.Substring(3, 2), NumberStyles.HexNumber, null, out green);
                    Byte.TryParse(str.Substring(5, 2), NumberStyles.HexNumber, null, out blue);
                }
                else if (str.Length == 9)
                {
                    // Here alpha comes first, as in '#80FF0000'. A hex pair that fails to parse
                    // leaves that channel at 0, so a bad alpha pair gives a fully transparent
                    // color.
                    Byte.TryParse(str.Substring(1, 2), NumberStyles.HexNumber, null, out alpha);
                    Byte.TryParse(str.Substring(3, 2), NumberStyles.HexNumber, null, out red);
                    Byte.TryParse(str.Substring(5, 2), NumberStyles.HexNumber, null, out green);
                    Byte.TryParse(str.Substring(7, 2), NumberStyles.HexNumber, null, out blue);
                }
            }
            else 
            if (str.IndexOf('[') != -1 && str.IndexOf(']') != -1)
            {
                // Only the text between the first '[' and the first ']' is used.
                str = str.Substring(str.IndexOf('[') + 1, str.IndexOf(']') - str.IndexOf('[') - 1);
                var arr = str.Split(new char[] { ',', ' ', '=' }, StringSplitOptions.RemoveEmptyEntries);
                // Eight tokens are read as label/value pairs in A, R, G, B order. For example,
                // 'A=255, R=10, G=20, B=30' splits into A,255,R,10,G,20,B,30, and the odd
                // positions give the bytes. The labels themselves are not checked.
                if (arr.Length == 8)
                {
                    Byte.TryParse(arr[1], out alpha);
                    Byte.TryParse(arr[3], out red);
                    Byte.TryParse(arr[5], out green);
                    Byte.TryParse(arr[7], out blue);
                }
                else if (arr.Length == 1)                
                {
                    // A single token is matched case-sensitively against the Colors property
                    // names. No match falls through to opaque black.
                    var type = typeof(Colors);
                    PropertyInfo[] propInfo = type.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                    foreach (var prop in propInfo)
                        if (prop.PropertyType == typeof(Color) && prop.Name == str)                            
                            return (Color)prop.GetValue(null, new object[] { });
                }
            }
            return Color.FromArgb(alpha, red, green, blue);
        }        
        
    }
}
