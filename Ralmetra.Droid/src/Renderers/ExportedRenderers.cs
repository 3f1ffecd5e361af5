using Ralmetra.Controls;
using Ralmetra.Droid.Renderers;
using Ralmetra.Droid.Renderers.BookshelfCollectionGrid;
using Ralmetra.Droid.Renderers.BookshelfCollectionList;
using Ralmetra.Droid.Renderers.BookshelfPublicationGrid;
using Ralmetra.Droid.Renderers.BookshelfPublicationList;
using Ralmetra.Droid.Renderers.ChooseCollectionGrid;
using Ralmetra.Droid.Renderers.ChooseCollectionList;
using Ralmetra.Droid.Renderers.KindleBookshelfPublicationGrid;
using Ralmetra.Droid.Renderers.KindleBookshelfPublicationList;
using Xamarin.Forms;

// The renderers of the app's own controls: Forms.Init registers them, and each control the app
// shows is drawn by its renderer, but for those the MAUI program gives a handler (MauiProgram),
// which a MAUI app draws with.
[assembly: ExportRenderer(typeof(Ralmetra.Controls.TabBar), typeof(TabBarRenderer))]
[assembly: ExportRenderer(typeof(Panel), typeof(PanelRenderer))]
[assembly: ExportRenderer(typeof(CoverImage), typeof(CoverImageRenderer))]
[assembly: ExportRenderer(typeof(FastImage), typeof(FastImageRenderer))]
[assembly: ExportRenderer(typeof(CustomSlider), typeof(CustomSliderRenderer))]
[assembly: ExportRenderer(typeof(BookPositionSlider), typeof(BookPositionSliderRenderer))]
[assembly: ExportRenderer(typeof(Ralmetra.Controls.SeekBar), typeof(SeekBarRenderer))]
[assembly: ExportRenderer(typeof(FontPreviewLabel), typeof(FontPreviewLabelRenderer))]
[assembly: ExportRenderer(typeof(StaticTappableView), typeof(StaticTappableViewRenderer))]
[assembly: ExportRenderer(typeof(ExtendedListView), typeof(ExtendedListViewRenderer))]
[assembly: ExportRenderer(typeof(ColoredListView), typeof(ColoredListViewRenderer))]
[assembly: ExportRenderer(typeof(TouchableViewCell), typeof(TouchableViewCellRenderer))]
[assembly: ExportRenderer(typeof(SegmentButton), typeof(SegmentButtonRenderer))]
[assembly: ExportRenderer(typeof(SimpleButton), typeof(SimpleButtonRenderer))]
[assembly: ExportRenderer(typeof(DialogButton), typeof(DialogButtonRenderer))]
[assembly: ExportRenderer(typeof(ScreenshotWebView), typeof(ScreenshotWebViewRenderer))]
[assembly: ExportRenderer(typeof(DonutProgress), typeof(DonutProgressRenderer))]
[assembly: ExportRenderer(typeof(RalmetraPopupPage), typeof(RalmetraPopupPageRenderer))]
[assembly: ExportRenderer(typeof(BookshelfCollectionListView), typeof(BookshelfCollectionListViewRenderer))]
[assembly: ExportRenderer(typeof(BookshelfCollectionGridView), typeof(BookshelfCollectionGridViewRenderer))]
[assembly: ExportRenderer(typeof(BookshelfPublicationListView), typeof(BookshelfPublicationListViewRenderer))]
[assembly: ExportRenderer(typeof(BookshelfPublicationGridView), typeof(BookshelfPublicationGridViewRenderer))]
[assembly: ExportRenderer(typeof(ChooseCollectionListView), typeof(ChooseCollectionListViewRenderer))]
[assembly: ExportRenderer(typeof(ChooseCollectionGridView), typeof(ChooseCollectionGridViewRenderer))]
[assembly: ExportRenderer(typeof(CollectionDetailsPublicationListView), typeof(CollectionDetailsPublicationListViewRenderer))]
[assembly: ExportRenderer(typeof(CollectionDetailsPublicationGridView), typeof(CollectionDetailsPublicationGridViewRenderer))]
[assembly: ExportRenderer(typeof(KindleBookshelfPublicationListView), typeof(KindleBookshelfPublicationListViewRenderer))]
[assembly: ExportRenderer(typeof(KindleBookshelfPublicationGridView), typeof(KindleBookshelfPublicationGridViewRenderer))]
