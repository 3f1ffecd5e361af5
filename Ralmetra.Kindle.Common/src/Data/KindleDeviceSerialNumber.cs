/*
 * Wraps a device serial number as a value object. Create runs the private constructor, which
 * rejects null or empty, non-alphanumeric, or non-16-character input with ArgumentException, then
 * stores the text upper-cased. Equality, hashing, ToString and the implicit string conversion all
 * use that stored upper-cased string.
 */
using System;
using System.Text.RegularExpressions;

namespace Ralmetra.Kindle.Common.Data
{
    public class KindleDeviceSerialNumber
    {
        private readonly string _serialNumber;

        private KindleDeviceSerialNumber(string serialNumber)
        {
            // The null and empty check runs first so the regex and length checks below only ever
            // see a string.
            if (string.IsNullOrEmpty(serialNumber))
            {
                throw new ArgumentException("Serial number cannot be null or empty", nameof(serialNumber));
            }

            if (!IsSerialNumberFormatValid(serialNumber))
            {
                throw new ArgumentException("Serial number format is invalid", nameof(serialNumber));
            }

            if (!IsSerialNumberLengthValid(serialNumber))
            {
                throw new ArgumentException("Serial number length is invalid", nameof(serialNumber));
            }

            // Upper-casing after validation makes "abcd1234efgh5678" and "ABCD1234EFGH5678"
            // produce equal instances with the same hash code.
            _serialNumber = serialNumber.ToUpper();
        }

        private static bool IsSerialNumberFormatValid(string serialNumber)
        {
            return new Regex(@"^[a-zA-Z0-9]+$").IsMatch(serialNumber);
        }

        private static bool IsSerialNumberLengthValid(string serialNumber)
        {
            return serialNumber.Length == 16 ;
        }

        public static KindleDeviceSerialNumber Create(string serialNumber)
        {
            return new KindleDeviceSerialNumber(serialNumber);
        }

        public static implicit operator string(KindleDeviceSerialNumber kindleDeviceSerialNumber)
        {
            return kindleDeviceSerialNumber._serialNumber;
        }

        public override string ToString()
        {
            return _serialNumber;
        }

        public override int GetHashCode()
        {
            return _serialNumber.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact runtime type must match, so an instance of a derived type never equals a
            // base instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((KindleDeviceSerialNumber)obj);
        }

        private bool Equals(KindleDeviceSerialNumber other)
        {
            // Both sides are already upper-cased, so this ordinal string comparison is effectively
            // case-insensitive.
            return other._serialNumber == _serialNumber;
        }
    }
}
