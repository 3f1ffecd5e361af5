using System;
using Moq;
using Optional;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Tests.Utils {
    public static partial class PublicationMockFactory {
        /// <summary>
        /// An ebook and an audiobook linked to each other as one synchrobook, both opening in the
        /// given mode; each side reports its own trashed flag.
        /// </summary>
        public static (Mock<IEbook> EbookMock, Mock<IAudiobook> AudiobookMock) CreateSynchrobookMocks(PresentationMode mode, bool isEbookTrashed = false, bool isAudioTrashed = false) {
            var ebook = new Mock<IEbook>();
            var audiobook = new Mock<IAudiobook>();

            ebook.SetupGet(x => x.LocalId).Returns(Guid.NewGuid());
            ebook.SetupGet(x => x.IsEbook).Returns(true);
            ebook.SetupGet(x => x.IsAudio).Returns(false);
            ebook.SetupGet(x => x.IsSynchrobook).Returns(true);
            ebook.SetupGet(x => x.IsTrashed).Returns(isEbookTrashed);
            ebook.SetupGet(x => x.PresentationMode).Returns(mode);
            ebook.SetupGet(x => x.LinkedAudiobook).Returns(() => audiobook.Object.Some());

            audiobook.SetupGet(x => x.LocalId).Returns(Guid.NewGuid());
            audiobook.SetupGet(x => x.IsEbook).Returns(false);
            audiobook.SetupGet(x => x.IsAudio).Returns(true);
            audiobook.SetupGet(x => x.IsSynchrobook).Returns(true);
            audiobook.SetupGet(x => x.IsTrashed).Returns(isAudioTrashed);
            audiobook.SetupGet(x => x.PresentationMode).Returns(mode);
            audiobook.SetupGet(x => x.LinkedEbook).Returns(() => ebook.Object.Some());

            return (ebook, audiobook);
        }
    }
}
