/*
 * Binds a list of CategoryItem entries to list rows, showing each item's GenreName in the row's
 * Text1 TextView. A new row is inflated from the given layout and gets a ViewHolder stored in its
 * tag. A recycled row reads that holder back, so the view lookup and any device-specific text
 * colour run only once per inflated row.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Widget;
using Ralmetra.Fragments;

namespace Ralmetra
{
	class CategoriesAdapter : ArrayAdapter<CategoryItem>
	{
		/// <summary>
		/// Key under which the ViewHolder is stored with SetTag and read back with GetTag, so both
		/// calls must use this same key.
		/// </summary>
		const int HolderTagKey = 2130903076;

		int _layoutResourceId;
		Context _context;
		List<CategoryItem> _data = null;

		public CategoriesAdapter (Context context, int layoutResourceId, List<CategoryItem> data)
			: base(context, layoutResourceId, data)
		{
			_layoutResourceId = layoutResourceId;
			_context = context;
			_data = data;
		}

		public override int Count
		{
			get
			{
				return _data.Count;
			}
		}

		public override global::Android.Views.View GetView (int position, global::Android.Views.View convertView, global::Android.Views.ViewGroup parent)
		{
			global::Android.Views.View row = convertView;
			ViewHolder holder = null;
			
			if (row ==null)
			{
				// The cast needs the context to be an Activity; any other context gives null here,
				// and then the Inflate call throws.
				global::Android.Views.LayoutInflater inflater =  (_context as global::Android.App.Activity).LayoutInflater;
				row = inflater.Inflate (_layoutResourceId, parent, false);
				holder = new ViewHolder ();
				holder.Name = row.FindViewById<TextView> (global::Android.Resource.Id.Text1);
				
				// The colour is set only when the row is inflated, and it stays on the row when
				// the row is recycled for another position.
				if (Ralmetra.Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.IsOnyx
					&& Ralmetra.Reader.Native.Platforms.Monodroid.DeviceHardwareUtils.HasModel)
				{
					string model = global::Android.OS.Build.Model.ToUpper ();
					if (model.Contains ("ARTATECH_C67ML"))	
					{
						holder.Name.SetTextColor (new global::Android.Graphics.Color(_context.Resources.GetColor(Resource.Color.onyx_text_color)));
					}
					else if (model.Contains ("T68LYNX"))
					{
						holder.Name.SetTextColor (new global::Android.Graphics.Color(_context.Resources.GetColor(Resource.Color.onyx_text_color_2)));
					}
				}

				row.SetTag(HolderTagKey, holder);
			}
			else
			{
				holder = row.GetTag(HolderTagKey) as ViewHolder;
			}
			
			CategoryItem item = _data [position];
			holder.Name.Text = item.Data.GenreName;

			return row;
		}

		class ViewHolder : Java.Lang.Object
		{
			public TextView Name { get; set; }
		}
	}
}
