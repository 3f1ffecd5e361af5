using System.Collections.ObjectModel;
using System.ComponentModel;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Ralmetra.Controls;
using Ralmetra.Droid.Renderers;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Collection;
using Xamarin.Forms.Platform.Android;
using Command = Microsoft.Maui.Controls.Command;
using DroidResource = Ralmetra.Droid.Resource;

namespace Ralmetra.Tests.Parts.App;

/// <summary>
/// The shelf's collections drawn on the Android head: the renderer the head exports for the
/// collections list makes a row for each collection, then the trash row (the empty row first when
/// there is no collection).
/// </summary>
public partial class AndroidHostTests
{
    [Test, Order(40)]
    public void CollectionsList_ShowsEachCollectionThenTheTrash_AndItsRowsOpenThem()
    {
        var opened = new List<object>();
        var trashOpened = 0;
        var openTrash = new Command(() => trashOpened++);
        var viewModel = Mock.Of<IBookshelfViewModel>(vm =>
            vm.CollectionSelectedCommand == new Command(opened.Add) &&
            vm.NavigateToTrashCommand == openTrash &&
            vm.NoCollectionsText == "No collections");
        var holidays = Collection("Holidays", 2);
        var list = new BookshelfCollectionListView
        {
            BindingContext = viewModel,
            ItemsSource = new ObservableCollection<ICollectionModel> { holidays, Collection("Work", 1) },
        };

        var rows = Rows(list);

        CollectionAssert.AreEqual(new[] { "Holidays", "Work" }, rows.Take(2).Select(row => Text(row, DroidResource.Id.label_name)));
        Assert.AreEqual("Trash", Text(rows[2], DroidResource.Id.textView_trash));
        rows[0].PerformClick();
        rows[2].FindViewById<DroidTappableView>(DroidResource.Id.navigateToTrashButton).PerformClick();
        CollectionAssert.AreEqual(new[] { holidays }, opened);
        Assert.AreEqual(1, trashOpened);

        var empty = Rows(new BookshelfCollectionListView { BindingContext = viewModel, ItemsSource = new ObservableCollection<ICollectionModel>() });
        Assert.AreEqual(2, empty.Count);
        Assert.AreEqual("No collections", Text(empty[0], DroidResource.Id.NoCollectionsTextView));
    }

    private static ICollectionModel Collection(string name, int publications) => Mock.Of<ICollectionModel>(c =>
        c.Shelf == Mock.Of<IShelf>(s => s.Name == name) &&
        c.PublicationsCount == publications &&
        c.Covers == Enumerable.Empty<string>());

    /// <summary>The list's rows as the head draws them: the exported renderer, laid out on the main thread.</summary>
    private List<View> Rows(BookshelfCollectionListView list)
    {
        List<View> rows = null;
        _host.Looper.Dispatch(() =>
        {
            var renderer = Platform.CreateRendererWithContext(list, _host.Runtime.Activity);
            Assert.IsInstanceOf<Ralmetra.Droid.Renderers.BookshelfCollectionList.BookshelfCollectionListViewRenderer>(renderer);
            renderer.View.Layout(0, 0, 1080, 1920);
            var recyclerView = Descendants(renderer.View).OfType<RecyclerView>().Single();
            recyclerView.Layout(0, 0, 1080, 1920);
            rows = Enumerable.Range(0, recyclerView.ChildCount).Select(recyclerView.GetChildAt).ToList();
        });
        _host.Looper.RunPending(TimeSpan.FromMilliseconds(200));
        return rows;
    }

    private static IEnumerable<View> Descendants(View view) =>
        new[] { view }.Concat(view is ViewGroup group
            ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Descendants(group.GetChildAt(i)))
            : Enumerable.Empty<View>());

    private static string Text(View row, int id) => row.FindViewById<TextView>(id).Text;
}
