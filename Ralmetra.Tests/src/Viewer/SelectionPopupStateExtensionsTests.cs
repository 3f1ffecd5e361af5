/*
 * Checks where SelectionPopupStateExtensions.CalculatePopupMargin places a 100×50 popup relative
 * to a text selection. The page is either two columns of 800×480 or a single 480×800 column,
 * always with zero page margin. Every case builds a Moq ISelectionPopupState and supplies the
 * selection's start and end points and the column flag, then compares the returned (x, y) pair
 * with the expected tuple. The cases cover placement above, below and centred on the selection,
 * and, with two columns, a selection spanning both column pages.
 */
using System;
using Ralmetra.Viewer;
using Microsoft.Maui.Graphics;
using Moq;
using NUnit.Framework;

namespace Ralmetra.Tests.Viewer;

public class SelectionPopupStateExtensionsTests
{
	[Test]
	public void CalculatePopupMargin_ThrowsArgumentNullException_WhenGivenStateIsNull()
	{
		// Assert.Throws requires exactly ArgumentNullException; a derived exception type would
		// fail this test.
		Assert.Throws<ArgumentNullException>(() =>
		{
			SelectionPopupStateExtensions.CalculatePopupMargin(null);
		});
	}
	
	#region Two columns

	/// <summary>
	/// Expected y is startY minus popup height, 51 − 50 = 1, so the popup sits just above the
	/// selection; expected x equals startX, which is also the left edge of its column (0 or 400).
	/// </summary>
	[TestCase(0, 51, 399, 479, 0, 1)] // uses less unfilled space
	[TestCase(400, 51, 799, 479, 400, 1)]
	public void CalculatePopupMargin_ReturnsCoordsForPopupAboveSelection_GivenTwoColumns(double startX, double startY,
		double endX, double endY, double resultX, double resultY)
	{
		// SetupAllProperties comes before the explicit SetupGet calls so it does not replace them;
		// any other property just stores what is assigned to it.
		var stateMock = new Mock<ISelectionPopupState>();
		stateMock.SetupAllProperties();
		// With a zero page margin the expected coordinates are plain page arithmetic with no
		// offset.
		stateMock.SetupGet(x => x.PageMargin).Returns(0);
		stateMock.SetupGet(x => x.PageSize).Returns(new Size(800, 480));
		stateMock.SetupGet(x => x.PopupSize).Returns(new Size(100, 50));
		stateMock.SetupGet(x => x.SelectionCoords).Returns((new Point(startX, startY), new Point(endX, endY)));
		stateMock.SetupGet(x => x.HasTwoColumns).Returns(true);

		var result = SelectionPopupStateExtensions.CalculatePopupMargin(stateMock.Object);

		Assert.AreEqual((resultX, resultY), result);
	}

	/// <summary>
	/// The selection ends at y = 400 and the expected y equals endY. Expected x is the column's
	/// right edge minus popup width: 400 − 100 = 300, or 800 − 100 = 700 in the right column.
	/// </summary>
	[TestCase(0, 0, 399, 400, 300, 400)] // uses less unfilled space
	[TestCase(400, 0, 799, 400, 700, 400)]
	public void CalculatePopupMargin_ReturnsCoordsForPopupBelowSelection_GivenTwoColumns(double startX, double startY,
		double endX, double endY, double resultX, double resultY)
	{
		var stateMock = new Mock<ISelectionPopupState>();
		stateMock.SetupAllProperties();
		stateMock.SetupGet(x => x.PageMargin).Returns(0);
		stateMock.SetupGet(x => x.PageSize).Returns(new Size(800, 480));
		stateMock.SetupGet(x => x.PopupSize).Returns(new Size(100, 50));
		stateMock.SetupGet(x => x.SelectionCoords).Returns((new Point(startX, startY), new Point(endX, endY)));
		stateMock.SetupGet(x => x.HasTwoColumns).Returns(true);

		var result = SelectionPopupStateExtensions.CalculatePopupMargin(stateMock.Object);

		Assert.AreEqual((resultX, resultY), result);
	}

	/// <summary>
	/// A selection filling one column page leaves no room above or below, so the expected point
	/// centres the popup in that column: (400 − 100) / 2 = 150 and (479 − 50) / 2 = 214.5; the
	/// right column adds 400 to x.
	/// </summary>
	[TestCase(0, 0, 399, 479, 150, 214.5)] // popup should be in the center
	[TestCase(400, 0, 799, 479, 550, 214.5)]
	public void CalculatePopupMargin_ReturnsCoordsForPopup_GivenTwoColumnsAndSelectionOnSinglePage(double startX,
		double startY, double endX, double endY, double resultX, double resultY)
	{
		var stateMock = new Mock<ISelectionPopupState>();
		stateMock.SetupAllProperties();
		stateMock.SetupGet(x => x.PageMargin).Returns(0);
		stateMock.SetupGet(x => x.PageSize).Returns(new Size(800, 480));
		stateMock.SetupGet(x => x.PopupSize).Returns(new Size(100, 50));
		stateMock.SetupGet(x => x.SelectionCoords).Returns((new Point(startX, startY), new Point(endX, endY)));
		stateMock.SetupGet(x => x.HasTwoColumns).Returns(true);

		var result = SelectionPopupStateExtensions.CalculatePopupMargin(stateMock.Object);

		Assert.AreEqual((resultX, resultY), result);
	}

	/// <summary>
	/// Both selections run from the left page into the right page and expect x = 150, the
	/// left-column centre; in the full-height case y = (480 − 50) / 2 = 215.
	/// </summary>
	[TestCase(0, 0, 799, 479, 150, 215)]
	[TestCase(0, 49, 799, 430, 150, 239.5)]
	public void CalculatePopupMargin_ReturnsCoordsForPopupOnLeft_GivenTwoColumnsAndSelectionOnBothColumnPages(
		double startX, double startY, double endX, double endY, double resultX, double resultY)
	{
		var stateMock = new Mock<ISelectionPopupState>();
		stateMock.SetupAllProperties();
		stateMock.SetupGet(x => x.PageMargin).Returns(0);
		stateMock.SetupGet(x => x.PageSize).Returns(new Size(800, 480));
		stateMock.SetupGet(x => x.PopupSize).Returns(new Size(100, 50));
		stateMock.SetupGet(x => x.SelectionCoords).Returns((new Point(startX, startY), new Point(endX, endY)));
		stateMock.SetupGet(x => x.HasTwoColumns).Returns(true);

		var result = SelectionPopupStateExtensions.CalculatePopupMargin(stateMock.Object);

		Assert.AreEqual((resultX, resultY), result);
	}

	/// <summary>
	/// These selections also span both pages but expect x = 550, the right-column centre 400 + 150;
	/// in the first case y = (499 − 50) / 2 = 224.5.
	/// </summary>
	[TestCase(0, 49, 799, 499, 550, 224.5)]
	[TestCase(0, 49, 799, 750, 550, 350)] // popup should be on top of the selection
	public void CalculatePopupMargin_ReturnsCoordsForPopupOnRight_GivenTwoColumnsAndSelectionOnBothColumnPages(
		double startX, double startY, double endX, double endY, double resultX, double resultY)
	{
		var stateMock = new Mock<ISelectionPopupState>();
		stateMock.SetupAllProperties();
		stateMock.SetupGet(x => x.PageMargin).Returns(0);
		stateMock.SetupGet(x => x.PageSize).Returns(new Size(800, 480));
		stateMock.SetupGet(x => x.PopupSize).Returns(new Size(100, 50));
		stateMock.SetupGet(x => x.SelectionCoords).Returns((new Point(startX, startY), new Point(endX, endY)));
		stateMock.SetupGet(x => x.HasTwoColumns).Returns(true);

		var result = SelectionPopupStateExtensions.CalculatePopupMargin(stateMock.Object);

		Assert.AreEqual((resultX, resultY), result);
	}

	#endregion
	
	
	# region Single column

	/// <summary>
	/// In a single 480-wide column the expected y is startY minus popup height (239 − 50 = 189) and
	/// the expected x equals startX.
	/// </summary>
	[TestCase(0, 51, 479, 799, 0, 1)] // uses less unfilled space
	[TestCase(0, 239, 479, 400, 0, 189)]
	public void CalculatePopupMargin_ReturnsCoordsForPopupAboveSelection_GivenSingleColumn(double startX, double startY,
		double endX, double endY, double resultX, double resultY)
	{
		var stateMock = new Mock<ISelectionPopupState>();
		stateMock.SetupAllProperties();
		stateMock.SetupGet(x => x.PageMargin).Returns(0);
		stateMock.SetupGet(x => x.PageSize).Returns(new Size(480, 800));
		stateMock.SetupGet(x => x.PopupSize).Returns(new Size(100, 50));
		stateMock.SetupGet(x => x.SelectionCoords).Returns((new Point(startX, startY), new Point(endX, endY)));
		stateMock.SetupGet(x => x.HasTwoColumns).Returns(false);

		var result = SelectionPopupStateExtensions.CalculatePopupMargin(stateMock.Object);

		Assert.AreEqual((resultX, resultY), result);
	}

	/// <summary>
	/// Expected y equals endY; expected x matches endX capped at page width minus popup width, so
	/// 479 becomes 480 − 100 = 380 while 50 stays 50.
	/// </summary>
	[TestCase(0, 0, 479, 50, 380, 50)] // uses less unfilled space
	[TestCase(0, 0, 50, 429, 50, 429)]
	public void CalculatePopupMargin_ReturnsCoordsForPopupBelowSelection_GivenSingleColumn(double startX, double startY,
		double endX, double endY, double resultX, double resultY)
	{
		var stateMock = new Mock<ISelectionPopupState>();
		stateMock.SetupAllProperties();
		stateMock.SetupGet(x => x.PageMargin).Returns(0);
		stateMock.SetupGet(x => x.PageSize).Returns(new Size(480, 800));
		stateMock.SetupGet(x => x.PopupSize).Returns(new Size(100, 50));
		stateMock.SetupGet(x => x.SelectionCoords).Returns((new Point(startX, startY), new Point(endX, endY)));
		stateMock.SetupGet(x => x.HasTwoColumns).Returns(false);

		var result = SelectionPopupStateExtensions.CalculatePopupMargin(stateMock.Object);

		Assert.AreEqual((resultX, resultY), result);
	}

	/// <summary>
	/// Selections covering nearly the whole page height centre the popup on the page: (480 − 100) /
	/// 2 = 190 and (799 − 50) / 2 = 374.5. This holds even for the zero-width selection at x = 240
	/// in the second case.
	/// </summary>
	[TestCase(0, 0, 479, 799, 190, 374.5)]
	[TestCase(240, 49, 240, 750, 190, 374.5)]
	public void CalculatePopupMargin_ReturnsCoordsForCenteredPopup_GivenSingleColumn(double startX, double startY,
		double endX, double endY, double resultX, double resultY)
	{
		var stateMock = new Mock<ISelectionPopupState>();
		stateMock.SetupAllProperties();
		stateMock.SetupGet(x => x.PageMargin).Returns(0);
		stateMock.SetupGet(x => x.PageSize).Returns(new Size(480, 800));
		stateMock.SetupGet(x => x.PopupSize).Returns(new Size(100, 50));
		stateMock.SetupGet(x => x.SelectionCoords).Returns((new Point(startX, startY), new Point(endX, endY)));
		stateMock.SetupGet(x => x.HasTwoColumns).Returns(false);

		var result = SelectionPopupStateExtensions.CalculatePopupMargin(stateMock.Object);

		Assert.AreEqual((resultX, resultY), result);
	}

	#endregion
	
}
