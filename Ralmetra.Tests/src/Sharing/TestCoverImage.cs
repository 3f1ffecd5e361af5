/*
 * Empty ICoverImage implementation that the tests pass around as a cover with no content.
 */
using Ralmetra.Sharing;

namespace Ralmetra.Tests.Sharing;
public class TestCoverImage : ICoverImage
{
}
