using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ralmetra.Core.Epub.Reader
{
    /// <summary>
    /// Indywidualny kolor.
    /// </summary>
	public class Color
	{
	    /// <summary>
	    /// Every component is kept in 0..255 by the setters.
	    /// </summary>
	    private int r, g, b, a;
        /// <summary>
        /// Składowa czerwona.
        /// </summary>
        public int R { get { return r; } set { if (value < 0 || value > 255) throw new ArgumentOutOfRangeException(); r = value; } }
        /// <summary>
        /// Składowa zielona.
        /// </summary>
        public int G { get { return g; } set { if (value < 0 || value > 255) throw new ArgumentOutOfRangeException(); g = value; } }
        /// <summary>
        /// Składowa niebieska.
        /// </summary>
        public int B { get { return b; } set { if (value < 0 || value > 255) throw new ArgumentOutOfRangeException(); b = value; } }
        /// <summary>
        /// Składowa alfa.
        /// </summary>
        public int A { get { return a; } set { if (value < 0 || value > 255) throw new ArgumentOutOfRangeException(); a = value; } }
	    
        /// <inheritdoc />
        public override bool Equals(object obj)
	    {
	        var c = obj as Color;
	        if (c == null)
	            return false;

	        // Two colours are equal only when all four components match, which keeps this in line
	        // with GetHashCode.
	        return R == c.R && G == c.G && B == c.B && A == c.A;
	    }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Each component fits in 8 bits, so packing A into the top byte gives distinct codes;
            // an alpha of 128 or more makes the result negative.
            return R + (G << 8) + (B << 16) + (A << 24);
        }

        /// <inheritdoc />
	    public override string ToString()
	    {
	        // Hex without padding, so a zero component prints as "0", not "00".
	        return string.Format("r={0:X},g={1:X},b={2:X},a={3:X}", R, G, B, A);
	    }
	}

    /// <summary>Represents current position stats for {@see Reader}.</summary>
    public class CurrentPositionData
    {
        /// <summary>Offset of first visible byte in file.</summary>
        public int PositionInFile { get; internal set; }

        /// <summary>Offset of last visible byte in file.</summary>
        public int LastVisiblePositionInFile { get; internal set; }

        /// <summary>
        /// This is write-only, so the value stored here is never read back through this class.
        /// </summary>
        private int ar;
        /// <summary>number of words before current page.</summary>
        internal int WordsRead { set { ar = value; } }

        /// <summary>Page in current chapter.</summary>
        public int PageInChapter { get; internal set; }

        /// <summary>Words till chapter end.</summary>
        public int WordsTillChunkEnd { get; internal set; }

        /// <summary>0-based index of first visible word in chapter.</summary>
        public int FirstVisibleWordIndex { get; internal set; }

        /// <summary>0-based index of last visible word in chapter.</summary>
        public int LastVisibleWordIndex { get; internal set; }
    }

}
