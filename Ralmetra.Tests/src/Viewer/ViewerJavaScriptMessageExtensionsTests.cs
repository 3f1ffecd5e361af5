/*
 * Checks the extension that turns the four nullable selection coordinates of a viewer JavaScript
 * message into an optional pair of points. Any missing coordinate gives None; four present values
 * give Some, with the start point built from the start X/Y and the end point from the end X/Y.
 */
using System;
using Ralmetra.Viewer;
using Microsoft.Maui.Graphics;
using Moq;
using NUnit.Framework;
using Optional;

namespace Ralmetra.Tests.Viewer
{
    public class ViewerJavaScriptMessageExtensionsTests
    {
        /// <summary>
        /// Each of the first four cases leaves exactly one coordinate null, so every single missing
        /// value must on its own make the result None; the last case leaves all four null.
        /// </summary>
        [TestCase(null, 2, 3, 4)]
        [TestCase(1, null, 3, 4)]
        [TestCase(1, 2, null, 4)]
        [TestCase(1, 2, 3, null)]
        [TestCase(null, null, null, null)]
        public void GetSelectionCoords_ReturnsNone_WhenSelectionPropertiesAreIncomplete(double? startX, double? startY, double? endX, double? endY)
        {
            //Arrange
            Mock<IViewerJavaScriptMessage> viewerJsMessage = new Mock<IViewerJavaScriptMessage>(MockBehavior.Default);
            // SetupAllProperties runs first, and the four explicit Setups that follow replace it
            // for the selection properties.
            viewerJsMessage.SetupAllProperties();
            viewerJsMessage.Setup(x => x.SelectionStartX).Returns(startX);
            viewerJsMessage.Setup(x => x.SelectionStartY).Returns(startY);
            viewerJsMessage.Setup(x => x.SelectionEndX).Returns(endX);
            viewerJsMessage.Setup(x => x.SelectionEndY).Returns(endY);

            //Act
            Option<(Point start, Point end)> result = viewerJsMessage.Object.GetSelectionCoords();

            //Assert
            
            Assert.AreEqual(Option.None<(Point start, Point end)>(), result);
        }

        [Test]
        public void GetSelectionCoords_ReturnsCoords_WhenSelectionPropertiesAreComplete()
        {
            //Arrange
            (Point start, Point end) expectedResult = (new Point(1, 2), new Point(3, 4));
            Mock<IViewerJavaScriptMessage> viewerJsMessage = new Mock<IViewerJavaScriptMessage>(MockBehavior.Default);
            viewerJsMessage.SetupAllProperties();
            // The int literals widen to double?, so (1, 2) and (3, 4) become the expected start
            // and end points.
            viewerJsMessage.Setup(x => x.SelectionStartX).Returns(1);
            viewerJsMessage.Setup(x => x.SelectionStartY).Returns(2);
            viewerJsMessage.Setup(x => x.SelectionEndX).Returns(3);
            viewerJsMessage.Setup(x => x.SelectionEndY).Returns(4);

            //Act
            Option<(Point start, Point end)> result = viewerJsMessage.Object.GetSelectionCoords();

            //Assert

            Assert.AreEqual(Option.Some(expectedResult), result);
        }
    }
}
