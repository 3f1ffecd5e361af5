using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ralmetra.Core.Epub.Reader
{
    /// <summary>
    /// A color that has pretty name instead of ARGB components or HEX values.
    /// </summary>
    public class EpubColor : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns a list with predefined colors.
        /// <para>Colors' <see cref="Name">Names</see> keep consistency between platforms (Android and Windows Phone). 
        /// It is guaranteed that Name property of every color will be non-null and non-empty, and returned colors will be exactly the same as defined by palettes in UI xamls.</para>
        /// </summary>
        public static List<EpubColor> Predefined { get; private set; }

        private Color color;
        /// <summary>
        /// The color components.
        /// <para>This property is also <see cref="INotifyPropertyChanged">notyfying</see>.</para>
        /// </summary>
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                // The Name check forces the first assignment to run even when it equals the
                // current colour, so a new instance always gets Name and CssName filled in.
                if (value.Equals(color) && !string.IsNullOrEmpty(Name))
                    return;
                // Color must be set before UpdateColorName runs, because it reads Color. A null
                // value throws at the Equals call.
                color = value;
                FireChange("Color");
                UpdateColorName();
            }
        }

        private string name;
        /// <summary>
        /// Gets human-readable color name (or HEX value preceeded with '#' if color does not have a pretty name defined).
        /// </summary>
        public string Name
        {
            get { return name; }
            private set
            {
                if (name == value) return;
                name = value;
                FireChange("Name");
            }
        }

        /// <summary>Gets short version of color that may appear in inlined css.</summary>
        public string CssName { get; private set; }

        private void UpdateColorName()
        {
            // The hex string is in AARRGGBB order, lower case, with two digits per component;
            // opaque red becomes "ffff0000".
            var fullHex = string.Format("{0}{1}{2}{3}", Color.A.ToString("x2"), Color.R.ToString("x2"), Color.G.ToString("x2"), Color.B.ToString("x2")).ToLower();
            // Any colour with zero alpha is named transparent, whatever its RGB components are.
            if (fullHex.StartsWith("00"))
            {
                CssName = Name = "transparent";
                return;
            }

            // The value is cleared first so that only black and white keep a word as their CSS
            // name.
            CssName = null;
            switch (fullHex)
            {
                case "ff000000": CssName = Name = "black"; break;
                case "ffffffff": CssName = Name = "white"; break;

				// Names other than black, white and transparent appear only in the UI. Their
				// CssName falls back to the hex form below.
				case "ff5e9732": Name = "ralmetra"; break;
				
				case "ffff0000": Name = "red"; break;
                case "ff00ff00": Name = "green"; break;
                case "ff0000ff": Name = "blue"; break;

                case "fff8f8f8": Name = "white smoke"; break;
                case "ffdddddd": Name = "gainsboro"; break;
                case "ffc0c0c0": Name = "silver"; break;
                case "ff808080": Name = "grey"; break;
                case "ff333333": Name = "dark grey"; break;

                case "ff800000": Name = "maroon"; break;
                case "ffffff00": Name = "yellow"; break;
                case "ff33cc33": Name = "lime green"; break;
                case "ff99ff99": Name = "pale green"; break;
                case "ff00ffff": Name = "cyan"; break;

                case "ff0000cc": Name = "medium blue"; break;

                case "ffff00ff": Name = "magenta"; break;
                // Colours that have no entry are all named "custom", so Name does not identify
                // them on its own.
                default: Name = "custom"; break;
            }

            // The alpha byte is dropped: "ffff0000" gives "#ff0000".
            if (string.IsNullOrEmpty(CssName))
                CssName = "#" + fullHex.Substring(2);
        }

        private void FireChange(string name)
        {
            // Copying the handler first avoids a race if the last subscriber leaves between the
            // check and the call.
            var h = PropertyChanged;
            if (h != null) h(this, new PropertyChangedEventArgs(name));
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            var c = obj as EpubColor;
            if (c == null)
                return false;

            // Equality follows CssName, so two different colours with the same RGB but different
            // non-zero alpha compare equal. CssName is null until Color is set.
            return CssName.Equals(c.CssName);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return CssName.GetHashCode();
        }

        /// <summary>Raised when property in this instance has been changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
        /// Static constructor.
        /// </summary>
        static EpubColor()
        {
            // The list order is the order the palette is shown in, and entries are matched by Name
            // across platforms.
            Predefined = new List<EpubColor>();
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xff, G = 0xff, B = 0xff, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xc0, G = 0xc0, B = 0xc0 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x96, G = 0x96, B = 0x96, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x80, G = 0x80, B = 0x80 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x33, G = 0x33, B = 0x33 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x00, G = 0x00, B = 0x00, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x80, G = 0x00, B = 0x00 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xff, G = 0x00, B = 0x00 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xff, G = 0x66, B = 0x00 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xff, G = 0x99, B = 0x66 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xff, G = 0xcc, B = 0x99 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x66, G = 0x33, B = 0x00 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xcc, G = 0x99, B = 0x00, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xff, G = 0xff, B = 0x00, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xff, G = 0xff, B = 0x66 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xff, G = 0xff, B = 0x99 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xff, G = 0xff, B = 0xcc } });

            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x00, G = 0x33, B = 0x00 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x5e, G = 0x97, B = 0x32 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x00, G = 0xff, B = 0x00, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x33, G = 0xcc, B = 0x33, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x66, G = 0xff, B = 0x66, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x99, G = 0xff, B = 0x99, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xcc, G = 0xff, B = 0xcc, } });

            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x00, G = 0x33, B = 0x66 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x00, G = 0x66, B = 0x99 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x33, G = 0xcc, B = 0xcc, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x00, G = 0xff, B = 0xff, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x66, G = 0xff, B = 0xff, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xcc, G = 0xff, B = 0xff, } });

            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x00, G = 0x00, B = 0xcc } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x00, G = 0x00, B = 0xff, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x00, G = 0x66, B = 0xff } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x33, G = 0x99, B = 0xff } });

            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0x66, G = 0x00, B = 0x66 } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xcc, G = 0x00, B = 0xcc, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xff, G = 0x00, B = 0xff, } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xff, G = 0x66, B = 0xff } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xff, G = 0x99, B = 0xff } });
            Predefined.Add(new EpubColor { Color = new Color { A = 0xff, R = 0xff, G = 0xcc, B = 0xff } });
        }
    }
}
