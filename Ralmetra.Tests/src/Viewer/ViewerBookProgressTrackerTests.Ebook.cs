using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Tests.Utils;
using Moq;

namespace Ralmetra.Tests.Viewer;

public partial class ViewerBookProgressTrackerTests
{
    private static Mock<IEbook> CreateEbookMock() => PublicationMockFactory.CreateEbookMock();
}
