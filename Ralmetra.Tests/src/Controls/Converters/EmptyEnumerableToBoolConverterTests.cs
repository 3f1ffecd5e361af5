/*
 * Pins down how EmptyEnumerableToBoolConverter maps inputs. An empty sequence gives PositiveValue.
 * Null, a non-enumerable value such as an int, or a sequence with at least one item gives
 * NegativeValue. With the defaults of true and false, Convert therefore answers whether the value
 * is an empty sequence.
 */
using Ralmetra.Controls.Converters;
using NUnit.Framework;
using System;
using System.Linq;

namespace Ralmetra.Tests.Controls.Converters
{
    [TestFixture]
    public class EmptyEnumerableToBoolConverterTests
    {
        [Test]
        public void DefaultValues_AreCorrect()
        {
            var sut = new EmptyEnumerableToBoolConverter();

            Assert.Multiple(() =>
            {
                Assert.That(sut.PositiveValue, Is.True);
                Assert.That(sut.NegativeValue, Is.False);
            });
        }

        [Test]
        public void Convert_ForEmptySequence_ReturnPositiveValue()
        {
            var converter = new EmptyEnumerableToBoolConverter();
            var sequence = Enumerable.Empty<object>();

            // Only the value argument matters here; the target type, parameter and culture are
            // passed as defaults.
            var result = converter.Convert(sequence, default!, default, default);

            Assert.That(result, Is.EqualTo(converter.PositiveValue));
        }

        [Test]
        public void Convert_ForNull_ReturnNegativeValue()
        {
            var converter = new EmptyEnumerableToBoolConverter();

            // Null is not treated as an empty sequence; it falls through to NegativeValue like any
            // other non-sequence.
            var result = converter.Convert(default, default!, default, default);

            Assert.That(result, Is.EqualTo(converter.NegativeValue));
        }

        [Test]
        public void Convert_ForNonEnumerable_ReturnNegativeValue()
        {
            var converter = new EmptyEnumerableToBoolConverter();

            // An int is not enumerable, so it cannot count as empty and yields NegativeValue.
            var result = converter.Convert(1, default!, default, default);

            Assert.That(result, Is.EqualTo(converter.NegativeValue));
        }

        [Test]
        public void Convert_ForSequenceWithItems_ReturnNegativeValue()
        {
            var converter = new EmptyEnumerableToBoolConverter();
            // Range(0, 1) yields the single element 0, the smallest non-empty sequence.
            var sequence = Enumerable.Range(0, 1);

            var result = converter.Convert(sequence, default!, default, default);

            Assert.That(result, Is.EqualTo(converter.NegativeValue));
        }
    }
}
