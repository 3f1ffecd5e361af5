// Stand-in for Mono.Android's Android.Views.LayoutInflater: there are no compiled layout files here,
// so inflating a layout id gives a view group that stands for the layout (or the root type the host
// registered for that id, also when it is inflated into a parent); the layout's views are made as
// the code looks them up by id and type.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
	public partial class LayoutInflater : Java.Lang.Object
	{
		static readonly Dictionary<int, Func<Context, View>> LayoutRoots = new Dictionary<int, Func<Context, View>>();

		protected LayoutInflater(Context context) { Context = context; }

		public Context Context { get; }

		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public static LayoutInflater FromContext(Context context) => From(context);

		/// <summary>Makes the root view of a layout whose root is not a plain view group
		/// (e.g. a RecyclerView); the host registers these.</summary>
		internal static void RegisterLayoutRoot(int resource, Func<Context, View> createRoot)
		{
			lock (LayoutRoots)
				LayoutRoots[resource] = createRoot;
		}

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		/// <summary>As Android's: with attachToRoot the layout's views go into root and root is
		/// returned; otherwise the layout's own root view is returned.</summary>
		public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			Func<Context, View> createRoot;
			lock (LayoutRoots)
				LayoutRoots.TryGetValue(resource, out createRoot);
			if (attachToRoot && root != null)
			{
				// A layout whose root view is known is that view added to root, holding the layout's views.
				var holder = root;
				if (createRoot?.Invoke(Context) is ViewGroup layoutRoot)
				{
					root.AddView(layoutRoot);
					holder = layoutRoot;
				}
				holder.HoldsInflatedLayout = true;
				holder.InflatedLayouts.Add(resource);
				return root;
			}

			var view = createRoot != null ? createRoot(Context) : new LayoutRootView(Context);
			if (view is ViewGroup group)
			{
				group.HoldsInflatedLayout = true;
				group.InflatedLayouts.Add(resource);
			}
			if (root != null)
				view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			return view;
		}

		/// <summary>The root of an inflated layout.</summary>
		sealed class LayoutRootView : ViewGroup
		{
			public LayoutRootView(Context context) : base(context) { }
		}
	}
}
