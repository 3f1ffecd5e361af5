/*
 * Holds the reader's state as settable properties on top of ImportBookState. These cover the
 * opened EPUB and its title, the current and previous processed chapters, view size, zoom and TOC
 * bitmaps, and the command parser. They also cover the action log, the go-back stack of encoded
 * positions, search state, table of contents and position flags. Nothing here computes; it only
 * stores what it is given.
 */
using Android.Graphics;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Reader.Native.Platforms.Monodroid;
using System.Collections.Generic;

namespace Ralmetra.Activities.WP7Epub
{
    public class WP7ReaderState : ImportBookState
    {
        public Bitmap ZoomedImage { get; set; }
        public Bitmap TocImage { get; set; }
        public Ralmetra.Reader.Db.Documents.VersionInfo OpenedEpub { get; set; }
        public string EpubTitle { get; set; }
        public Ralmetra.WindowsPhone.Main.Epub.EpubControler Controler { get; set; }
        public ProcessedChapter CurrentChapter { get; set; }
        public ProcessedChapter PreviousChapter { get; set; }
        public int ViewHeight { get; set; }
        public int ViewWidth { get; set; }
        public AndroidBrowserCommandParser Parser { get; set; }
        public List<string> ActionLog { get; set; }
        public List<long> GoBackStack { get; set; }
        public WP7SearchState SearchState { get; set; }
        public List<Ralmetra.ViewModel.TableOfContentsItem> Toc { get; set; }
        public bool PositionModified { get; set; }
        public long? LastPosEncoded { get; set; }
        public bool WasRemotePositionRetrived { get; set; }

        public long EpubId { get; set; }

        public WP7ReaderState()
            : base()
        { }

        /// <summary>
        /// Xamarin.Android uses the (IntPtr, JniHandleOwnership) constructor when wrapping an
        /// existing Java peer.
        /// </summary>
        public WP7ReaderState(System.IntPtr ptr, global::Android.Runtime.JniHandleOwnership own)
            : base(ptr, own)
        { }
    }
}
