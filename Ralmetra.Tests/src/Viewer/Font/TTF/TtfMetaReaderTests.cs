/*
 * Checks how TtfMetaReader.ReadFiles turns font file paths into metadata. It uses one path that
 * does not exist and two bundled font files, one TrueType and one OpenType. The missing path must
 * give an empty sequence without throwing. Each readable file must give exactly one entry with its
 * name, family and subfamily filled in. The paths are relative, so the Resources folder has to sit
 * under the test run's working directory.
 */
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Viewer.Font.TTF;
using NUnit.Framework;

namespace Ralmetra.Tests.Viewer.Font.TTF;

[TestFixture]
public class TtfMetaReaderTests
{
	[Test]
	public void ReadFiles_Should_Return_No_Results_When_File_Is_Not_Found()
	{
		var reader = new TtfMetaReader();

		IEnumerable<TtfMeta> ttfMetas = reader.ReadFiles(new[] { "/file/not/found.ttf" });

		// Any() enumerates the result, so the test fails if reading the missing path throws at any
		// point, not only when ReadFiles is called.
		Assert.AreEqual(false, ttfMetas.Any());
	}

	[Test]
	public void ReadFiles_Should_Return_Metadata_For_Valid_Ttf_Font()
	{
		var reader = new TtfMetaReader();

		var metadata = reader.ReadFiles(new[]
		{
			"Resources/Roboto.ttf"
		}).ToList();

		Assert.AreEqual(expected: 1, metadata.Count);

		var robotoMeta = metadata.First();

		Assert.AreEqual(expected: true, robotoMeta.HasAllSupportedTables);
		Assert.AreEqual(expected: "Roboto Regular", robotoMeta.FontName);
		Assert.AreEqual(expected: "Roboto", robotoMeta.FontFamily);
		Assert.AreEqual(expected: "Regular", robotoMeta.FontSubfamily);
		// FullPath must hold the path exactly as it was passed in, still relative, not resolved to
		// an absolute path.
		Assert.AreEqual(expected: "Resources/Roboto.ttf", robotoMeta.FullPath);
	}

	[Test]
	public void ReadFiles_Should_Return_Metadata_For_Valid_Otf_Font()
	{
		var reader = new TtfMetaReader();

		var metadata = reader.ReadFiles(new[]
		{
			"Resources/Inconsolata.otf"
		}).ToList();

		Assert.AreEqual(expected: 1, metadata.Count);

		TtfMeta robotoMeta = metadata.First();

		Assert.AreEqual(expected: true, robotoMeta.HasAllSupportedTables);
		// Here the expected full name equals the family, with no subfamily added, while Roboto's
		// is "Roboto Regular". FontName must therefore come as stored in the file, not be built
		// from family and subfamily.
		Assert.AreEqual(expected: "Inconsolata", robotoMeta.FontName);
		Assert.AreEqual(expected: "Inconsolata", robotoMeta.FontFamily);
		Assert.AreEqual(expected: "Medium", robotoMeta.FontSubfamily);
		Assert.AreEqual(expected: "Resources/Inconsolata.otf", robotoMeta.FullPath);
	}
}
