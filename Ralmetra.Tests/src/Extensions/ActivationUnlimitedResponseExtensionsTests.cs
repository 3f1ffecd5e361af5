/*
 * Tests two true/false extension methods on an unlimited-activation response. Each method rejects
 * a null response with ArgumentNullException and otherwise reads one counter.
 * HasUnlimitedRecyclesLeft depends on UnlimitedRecyclesLeft and IsKindleAvailable depends on
 * MaxAllowedKindle. Each counter is checked with 0, which gives false, and 1, which gives true.
 */
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Extensions;
using NUnit.Framework;

namespace Ralmetra.Tests.Extensions
{
    [TestFixture]
    public class ActivationUnlimitedResponseExtensionsTests
    {
        /// <summary>
        /// The static-call form passes null directly, and null! only silences the nullable warning,
        /// so the extension's own guard is what must throw.
        /// </summary>
        [Test]
        public void HasUnlimitedRecyclesLeft_WhenGivenResponseIsNull_ThrowsArgumentNullException() =>
            Assert.Throws<ArgumentNullException>(() =>
                ActivationUnlimitedResponseExtensions.HasUnlimitedRecyclesLeft(null!));
        
        [Test]
        public void HasUnlimitedRecyclesLeft_WhenUnlimitedRecyclesLeftIsZero_ReturnsFalse()
        {
            // Only the counter under test is set, and every other property keeps its default, so
            // nothing else can affect the result.
            var response = new ActivationUnlimitedResponse { UnlimitedRecyclesLeft = 0 };

            Assert.IsFalse(response.HasUnlimitedRecyclesLeft());
        }
        
        [Test]
        public void HasUnlimitedRecyclesLeft_WhenUnlimitedRecyclesLeftIsNonZero_ReturnsTrue()
        {
            // One is the smallest non-zero count, which puts this case just across the boundary
            // from the zero case above.
            var response = new ActivationUnlimitedResponse { UnlimitedRecyclesLeft = 1 };

            Assert.IsTrue(response.HasUnlimitedRecyclesLeft());
        }

        [Test]
        public void IsKindleAvailable_WhenGivenResponseIsNull_ThrowsArgumentNullException() =>
            Assert.Throws<ArgumentNullException>(() =>
                ActivationUnlimitedResponseExtensions.IsKindleAvailable(null!));
        
        [Test]
        public void IsKindleAvailable_MaxAllowedKindleIsZero_ReturnsFalse()
        {
            var response = new ActivationUnlimitedResponse { MaxAllowedKindle = 0 };
            Assert.IsFalse(response.IsKindleAvailable());
        }
        
        [Test]
        public void IsKindleAvailable_WhenMaxAllowedKindleIsNonZero_ReturnsTrue()
        {
            // The same 0 and 1 boundary is used here for MaxAllowedKindle.
            var response = new ActivationUnlimitedResponse { MaxAllowedKindle = 1 };
            Assert.IsTrue(response.IsKindleAvailable());
        }
    }
}
