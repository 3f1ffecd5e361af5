// Stand-in for Mono.Android's Android.Content.Intent: action, data, type, flags, component and the
// extras (a Bundle) as set; Context.StartActivity/StartService/SendBroadcast hand it on.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
	public partial class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendto = "android.intent.action.SENDTO";
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionMediaButton = "android.intent.action.MEDIA_BUTTON";
		public const string ActionOpenDocumentTree = "android.intent.action.OPEN_DOCUMENT_TREE";
		public const string ActionMediaMounted = "android.intent.action.MEDIA_MOUNTED";
		public const string ActionMediaUnmounted = "android.intent.action.MEDIA_UNMOUNTED";
		public const string ActionMediaRemoved = "android.intent.action.MEDIA_REMOVED";
		public const string ActionMediaEject = "android.intent.action.MEDIA_EJECT";
		public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraKeyEvent = "android.intent.extra.KEY_EVENT";
		public const string CategoryDefault = "android.intent.category.DEFAULT";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

		readonly List<string> _categories = new List<string>();
		Bundle _extras;

		public Intent() { }
		public Intent(string action) { Action = action; }

		public Intent(Context packageContext, Type type)
		{
			Component = new ComponentName(packageContext, type);
		}

		public Intent(string action, Android.Net.Uri uri)
		{
			Action = action;
			Data = uri;
		}

		public Intent(Intent other)
		{
			Action = other.Action;
			Data = other.Data;
			Type = other.Type;
			Flags = other.Flags;
			Component = other.Component;
			Package = other.Package;
			_categories.AddRange(other._categories);
			_extras = other._extras == null ? null : new Bundle(other._extras);
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public ActivityFlags Flags { get; set; }
		public ComponentName Component { get; set; }
		public string Package { get; set; }
		public ICollection<string> Categories => _categories;

		/// <summary>A copy of the extras, or null when none were put (as Android's).</summary>
		public Bundle Extras => _extras == null ? null : new Bundle(_extras);

		Bundle ExtrasForWrite => _extras ??= new Bundle();

		public static Intent CreateChooser(Intent target, string title)
		{
			var chooser = new Intent(ActionChooser);
			chooser.PutExtra(ExtraIntent, target);
			chooser.PutExtra(ExtraTitle, title);
			return chooser;
		}

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; Type = null; return this; }
		public Intent SetType(string type) { Type = type; Data = null; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent SetPackage(string packageName) { Package = packageName; return this; }
		public Intent SetComponent(ComponentName component) { Component = component; return this; }
		public Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); return this; }
		public Intent AddCategory(string category) { _categories.Add(category); return this; }

		/// <summary>
		/// The component that takes an explicit intent; this device has no other apps, so an
		/// implicit intent resolves to nothing.
		/// </summary>
		public ComponentName ResolveActivity(Android.Content.PM.PackageManager packageManager) => Component;

		public bool HasExtra(string name) => _extras != null && _extras.ContainsKey(name);

		public Intent PutExtra(string name, string value) { ExtrasForWrite.PutString(name, value); return this; }
		public Intent PutExtra(string name, bool value) { ExtrasForWrite.PutBoolean(name, value); return this; }
		public Intent PutExtra(string name, int value) { ExtrasForWrite.PutInt(name, value); return this; }
		public Intent PutExtra(string name, long value) { ExtrasForWrite.PutLong(name, value); return this; }
		public Intent PutExtra(string name, double value) { ExtrasForWrite.PutDouble(name, value); return this; }
		public Intent PutExtra(string name, float value) { ExtrasForWrite.PutFloat(name, value); return this; }
		public Intent PutExtra(string name, long[] value) { ExtrasForWrite.PutLongArray(name, value); return this; }
		public Intent PutExtra(string name, int[] value) { ExtrasForWrite.PutIntArray(name, value); return this; }
		public Intent PutExtra(string name, string[] value) { ExtrasForWrite.PutStringArray(name, value); return this; }
		public Intent PutExtra(string name, IParcelable value) { ExtrasForWrite.PutParcelable(name, value); return this; }
		public Intent PutExtra(string name, Bundle value) { ExtrasForWrite.PutBundle(name, value); return this; }
		public Intent PutExtras(Bundle extras) { ExtrasForWrite.PutAll(extras); return this; }
		public Intent PutExtras(Intent source) { if (source._extras != null) ExtrasForWrite.PutAll(source._extras); return this; }
		public void RemoveExtra(string name) => _extras?.Remove(name);

		public string GetStringExtra(string name) => _extras?.GetString(name);
		public bool GetBooleanExtra(string name, bool defaultValue) => _extras == null ? defaultValue : _extras.GetBoolean(name, defaultValue);
		public int GetIntExtra(string name, int defaultValue) => _extras == null ? defaultValue : _extras.GetInt(name, defaultValue);
		public long GetLongExtra(string name, long defaultValue) => _extras == null ? defaultValue : _extras.GetLong(name, defaultValue);
		public double GetDoubleExtra(string name, double defaultValue) => _extras == null ? defaultValue : _extras.GetDouble(name, defaultValue);
		public long[] GetLongArrayExtra(string name) => _extras?.GetLongArray(name);
		public int[] GetIntArrayExtra(string name) => _extras?.GetIntArray(name);
		public string[] GetStringArrayExtra(string name) => _extras?.GetStringArray(name);
		public IParcelable GetParcelableExtra(string name) => _extras?.GetParcelable(name);
		public Bundle GetBundleExtra(string name) => _extras?.GetBundle(name);

		public override string ToString() => $"Intent {{ act={Action} dat={Data} typ={Type} flg={Flags} cmp={Component} }}";
	}
}
