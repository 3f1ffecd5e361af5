using System;
using Moq;
using Optional;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Tests.Utils {
    public static partial class PublicationMockFactory {
        /// <summary>
        /// An ebook whose progress, end date and reading times keep what their Update methods are
        /// given, as the stored ebook does.
        /// </summary>
        public static Mock<IEbook> CreateEbookMock() {
            var progress = 0;
            var endDate = Option.None<DateTimeOffset>();
            var timeSpent = 0;
            var totalTimeSpent = 0L;
            var ebook = new Mock<IEbook>();
            ebook.SetupGet(x => x.LocalId).Returns(Guid.NewGuid());
            ebook.SetupGet(x => x.IsEbook).Returns(true);
            ebook.SetupGet(x => x.Progress).Returns(() => progress);
            ebook.Setup(x => x.UpdateProgress(It.IsAny<int>())).Callback<int>(value => progress = value);
            ebook.SetupGet(x => x.EndDate).Returns(() => endDate);
            ebook.Setup(x => x.UpdateEndDate(It.IsAny<Option<DateTimeOffset>>())).Callback<Option<DateTimeOffset>>(value => endDate = value);
            ebook.SetupGet(x => x.TimeSpentSeconds).Returns(() => timeSpent);
            ebook.Setup(x => x.UpdateTimeSpentSeconds(It.IsAny<int>())).Callback<int>(value => timeSpent = value);
            ebook.SetupGet(x => x.TotalTimeSpentSeconds).Returns(() => totalTimeSpent);
            ebook.Setup(x => x.UpdateTotalTimeSpentSeconds(It.IsAny<long>())).Callback<long>(value => totalTimeSpent = value);
            return ebook;
        }
    }
}
