/*
 * Holds a fraction from 0 to 1 inclusive as a value type that checks the range on construction and
 * converts implicitly to and from decimal. Equality, hashing, ordering and subtraction all work on
 * the stored decimal.
 */
using System;
using System.Globalization;

namespace Ralmetra.Core.Utils.Client
{
    /// <summary>
    /// A default instance has Value 0, which is inside the range, so it is valid without running
    /// the constructor.
    /// </summary>
    public struct Percent : IEquatable<Percent>, IComparable<Percent>
    {
        private static readonly decimal MinValue = 0;

        private static readonly decimal MaxValue = 1;

        public Percent(decimal value)
        {
            if (value < MinValue || value > MaxValue)
            {
                throw new ArgumentOutOfRangeException($"{value} should be between {MinValue} and {MaxValue}");
            }

            Value = value;
        }

        public decimal Value { get; }

        public bool Equals(Percent other)
        {
            // Decimal equality ignores trailing zeros, so 0.5 and 0.50 are equal and hash alike,
            // though ToString prints them differently.
            return Value.Equals(other.Value);
        }

        public override bool Equals(object obj)
        {
            return obj is Percent p && Equals(p);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator == (Percent x, Percent y) => x.Equals(y);
        
        public static bool operator != (Percent x, Percent y) => !(x == y);

        public static bool operator < (Percent x, Percent y) => x.Value < y.Value;

        public static bool operator > (Percent x, Percent y) => x.Value > y.Value;

        public static bool operator <= (Percent x, Percent y) => x.Value <= y.Value;

        public static bool operator >= (Percent x, Percent y) => x.Value >= y.Value;


        /// <summary>
        /// Clamps instead of throwing: 0.3 - 0.5 gives -0.2, which is returned as 0 through the
        /// implicit decimal conversion.
        /// </summary>
        public static Percent operator - (Percent x, Percent y)
        {
            var d = x.Value - y.Value;
            if (d < 0)
            {
                return 0;
            }

            return d > 1 ? 1 : d;
        }

        public static implicit operator decimal(Percent d)
        {
            return d.Value;
        }

        /// <summary>
        /// Goes through the range check, so converting 2m throws.
        /// </summary>
        public static implicit operator Percent(decimal d)
        {
            return new Percent(d);
        }

        public int CompareTo(Percent other)
        {
            return Value.CompareTo(other.Value);
        }

        public override string ToString()
        {
            // The value stays a fraction, so 0.25 prints as "0.25" in every locale, not as 25.
            return this.Value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
