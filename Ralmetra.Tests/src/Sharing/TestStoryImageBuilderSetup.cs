/*
 * Immutable set of canned results for TestStoryImageBuilder, created only through the named
 * factories because the constructor is private. Each factory fixes which of the cached cover, the
 * downloaded cover and the created story path are present. StoryFromCache and NoStoryNoCovers both
 * set all three to None, so those scenarios differ only in how each test arranges its mocks.
 */
using Ralmetra.Sharing;
using Optional;

namespace Ralmetra.Tests.Sharing;

public class TestStoryImageBuilderSetup
{
	public static TestStoryImageBuilderSetup StoryFromCache()
	{
		return new TestStoryImageBuilderSetup(Option.None<ICoverImage>(), Option.None<ICoverImage>(), Option.None<string>());
	}

	public static TestStoryImageBuilderSetup NoStoryNoCovers()
	{
		return new TestStoryImageBuilderSetup(Option.None<ICoverImage>(), Option.None<ICoverImage>(), Option.None<string>());
	}

	public static TestStoryImageBuilderSetup NoStoryCachedCover(ICoverImage cachedCover)
	{
		return new TestStoryImageBuilderSetup(cachedCover.Some(), Option.None<ICoverImage>(), Option.None<string>());
	}

	public static TestStoryImageBuilderSetup StoryFromCachedCover(ICoverImage cachedCover, string storyPath)
	{
		return new TestStoryImageBuilderSetup(cachedCover.Some(), Option.None<ICoverImage>(), storyPath.Some());
	}

	/// <summary>
	/// The only factory that sets a downloaded cover and no cached one, so TestStoryImageBuilder
	/// returns a cover only when acceptLowQualityCover is true.
	/// </summary>
	public static TestStoryImageBuilderSetup StoryFromDownloadedCover(ICoverImage downloadedCover, string storyPath)
	{
		return new TestStoryImageBuilderSetup(Option.None<ICoverImage>(), downloadedCover.Some(), storyPath.Some());
	}

	private TestStoryImageBuilderSetup(Option<ICoverImage> cachedCover, Option<ICoverImage> downloadedCover, Option<string> createdStory)
	{
		CachedCover = cachedCover;
		DownloadedCover = downloadedCover;
		CreatedStory = createdStory;
	}

	public Option<ICoverImage> CachedCover { get; }

	public Option<ICoverImage> DownloadedCover { get; }

	/// <summary>
	/// Returned unchanged by TestStoryImageBuilder.CreateStory.
	/// </summary>
	public Option<string> CreatedStory { get; }
}
