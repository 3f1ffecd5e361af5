/*
 * Static assertion helpers that check a condition, an equality or a null state and throw a plain
 * System.Exception when the check fails, with a message built from the arguments.
 */
using System;

namespace Ralmetra.Core.Utils.Diag.Assert
{
    public class AAssert
    {

        public static void Fail(string msg)
        {
            throw new Exception("Assertion failed! " + msg);
        }

        /// <summary>
        /// Compares the first count elements pair by pair through the object overload and stops at
        /// the first mismatch. Elements are boxed, so value types compare by their own Equals. A
        /// count larger than either array throws IndexOutOfRangeException.
        /// </summary>
        public static void AreEqual<T>(T[] a, T[] b, int count)
        {
            for (int i = 0; i < count; i++)
            {
                AreEqual(a[i], b[i]);
            }
        }

        public static void AreEqual(object a, object b, string message)
        {
            // Null check first, so that a null on either side is handled before
            // Equals is called.
            if (a == null || b == null)
            {
                // At least one side is null here, so this reference test passes only when both are
                // null.
                if (a != b)
                    throw new Exception(message);
            }
            else
            {
                if (!a.Equals(b))
                    throw new Exception(message);
            }
        }

        /// <summary>
        /// The failure text shows null sides as the word null, so AreEqual(3, null) throws
        /// "expected 3 == null".
        /// </summary>
        public static void AreEqual(object a, object b)
        {
            if (a == null || b == null)
            {
                if (a != b)
                    throw new Exception(string.Format("expected {0} == {1}", a ?? "null", b ?? "null"));
            }
            else
            {
                if (!a.Equals(b))
                    throw new Exception(string.Format("expected {0} == {1}", a, b));
            }
        }

        public static void That(bool condition)
        {
            if (!condition)
                throw new Exception("Assertion Failed");
        }

        public static void That(bool condition, string message)
        {
            if (!condition)
                throw new Exception("Assertion failed: " + message);
        }

        public static void NotNull(object target, string message)
        {
            if (target == null)
            {
                // A null message becomes an empty string, so the text then ends right after "is
                // null. ".
                throw new Exception(string.Format("Assertion failed: target is null. {0}", message ?? ""));
            }
        }

        public static void NotNull(object target)
        {
            NotNull(target, null);
        }

        public static void IsNull(object target)
        {
            if (target != null)
                throw new Exception("Assertion failed: target supposed to be null");
        }
    }
}
