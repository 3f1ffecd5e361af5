using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.Content;
using Android.Views;
using Android.Widget;
using Ralmetra.Mobile.Common.Dialogs;
using View = Android.Views.View;

namespace Ralmetra.Dialogs
{
    /// <summary>
    /// The rows of the position-choose dialog (label, chapter title, position); a tapped row gives its index.
    /// </summary>
    public class PositionAdapter : BaseAdapter
    {
        private readonly Context _context;
        private readonly List<PositionChooseDialogItem> _items;
        private readonly Subject<PositionChooseDialogResult> _resultStream = new Subject<PositionChooseDialogResult>();

        public PositionAdapter(Context context, List<PositionChooseDialogItem> items)
        {
            _context = context;
            _items = items;
        }

        public IObservable<PositionChooseDialogResult> ResultStream => _resultStream.AsObservable();

        public override int Count => _items.Count;

        public override Java.Lang.Object GetItem(int position) => null;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = LayoutInflater.From(_context).Inflate(Resource.Layout.PositionItem, parent, false);
            var item = _items[position];
            view.FindViewById<TextView>(Resource.Id.Title).Text = item.Label;
            view.FindViewById<TextView>(Resource.Id.ChapterTitle).Text = item.ChapterTitle;
            view.FindViewById<TextView>(Resource.Id.Position).Text = item.Position;
            view.Click += (sender, e) => _resultStream.OnNext(new PositionChooseDialogResult(position));
            return view;
        }
    }
}
