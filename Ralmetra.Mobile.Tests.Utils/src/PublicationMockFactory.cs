/*
 * Returns the objects of the ebook and audiobook mocks that CreateSynchrobookMocks builds for the
 * given mode and trash flags, for tests that need the pair but no further setups.
 */
using System;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications.Models;
using Moq;

namespace Ralmetra.Mobile.Tests.Utils {
    public static partial class PublicationMockFactory {
        public static (IEbook, IAudiobook) CreateSynchrobook(PresentationMode mode, bool isEbookTrashed = false, bool isAudioTrashed = false) {
            (Mock<IEbook> ebookMock,Mock<IAudiobook> audiobookMock) = CreateSynchrobookMocks(mode, isEbookTrashed, isAudioTrashed);
            return (ebookMock.Object, audiobookMock.Object);
        }
    }
}
