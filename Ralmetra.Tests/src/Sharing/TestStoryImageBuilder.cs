/*
 * StoryImageBuilder subclass that overrides story creation and local cover lookup to return the
 * canned options of a TestStoryImageBuilderSetup, leaving the other base members as they are.
 */
using Ralmetra.Mobile.IoC;
using Ralmetra.Sharing;
using Optional;

namespace Ralmetra.Tests.Sharing;

public class TestStoryImageBuilder : StoryImageBuilder
{
	private readonly TestStoryImageBuilderSetup _builderSetup;

	public TestStoryImageBuilder(IContainer container, TestStoryImageBuilderSetup builderSetup)
		: base(container)
	{
		_builderSetup = builderSetup;
	}

	/// <summary>
	/// Ignores all of its arguments and returns CreatedStory, so the resulting story path is
	/// whatever the setup chose.
	/// </summary>
	protected override Option<string> CreateStory(ShareRequest model, ICoverImage coverImage, string storyFilePath)
	{
		return _builderSetup.CreatedStory;
	}

	/// <summary>
	/// The URI is ignored: a true acceptLowQualityCover returns the setup's DownloadedCover, and
	/// false, the default, returns CachedCover.
	/// </summary>
	protected override Option<ICoverImage> GetLocalCoverImage(string coverImageUri, bool acceptLowQualityCover = false)
	{
		if (acceptLowQualityCover)
		{
			return _builderSetup.DownloadedCover;
		}

		return _builderSetup.CachedCover;
	}
}
