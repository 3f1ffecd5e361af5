/*
 * Holds one colour as red, green, blue and alpha channels, and accepts only values from 0 to 255
 * in each channel. Equality, hashing and the text form are all built from these four values. A new
 * instance starts with every channel at 0.
 */
namespace Ralmetra.Core.Epub.Reader
{
    public class Color
    {
        private int r;
        public int R
        {
            get
            {
                return r;
            }

            set
            {
                // The check is inclusive at both ends, so 0 and 255 are accepted and 256 or -1
                // throws; the same rule is repeated for G, B and A.
                if (value < 0 || value > 255)
                {
                    throw new System.ArgumentOutOfRangeException();
                }

                r = value;
            }
        }

        private int g;
        public int G
        {
            get
            {
                return g;
            }

            set
            {
                if (value < 0 || value > 255)
                {
                    throw new System.ArgumentOutOfRangeException();
                }

                g = value;
            }
        }

        private int b;
        public int B
        {
            get
            {
                return b;
            }

            set
            {
                if (value < 0 || value > 255)
                {
                    throw new System.ArgumentOutOfRangeException();
                }

                b = value;
            }
        }

        private int a;
        public int A
        {
            get
            {
                return a;
            }

            set
            {
                if (value < 0 || value > 255)
                {
                    throw new System.ArgumentOutOfRangeException();
                }

                a = value;
            }
        }
        /// <summary>
        /// Two colours are equal only when all four channels match, and null or any non-Color
        /// object compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var c = obj as Color;
            if (c == null)
            {
                return false;
            }

            return R == c.R && G == c.G && B == c.B && A == c.A;
        }

        public override int GetHashCode()
        {
            // Each channel fits in 8 bits, so the shifts place the channels side by side without
            // overlap: R=1, G=2, B=3, A=4 gives 1 + 512 + 196608 + 67108864 = 67305985.
            return R + (G << 8) + (B << 16) + (A << 24);
        }

        public override string ToString()
        {
            // The X format gives unpadded uppercase hex, so R=10 prints as "A" and R=255 as "FF".
            return $"r={R:X},g={G:X},b={B:X},a={A:X}";
        }
    }
}
