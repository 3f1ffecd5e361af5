// Stand-in for Android's activity manager as it carries results between activities: an activity
// started for a result hands its result (SetResult, else Canceled) to its caller's OnActivityResult
// when it finishes; the system's folder picker (ACTION_OPEN_DOCUMENT_TREE), an activity of another
// app, stays open over its caller until the user answers it (AnswerPicker).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS.Storage;
using Android.Provider;

namespace AndroidHost
{
	public sealed partial class AndroidRuntime
	{
		/// <summary>Each activity started for a result: its caller and the request code.</summary>
		private readonly Dictionary<Activity, (Activity Caller, int RequestCode)> _resultsTo = new Dictionary<Activity, (Activity, int)>();

		/// <summary>The caller and request code of the folder picker open now.</summary>
		private (Activity Caller, int RequestCode)? _picker;

		/// <summary>Raised when the app opens the system's folder picker (the intent it opened it with).</summary>
		public event Action<Intent> PickerOpened;

		public bool IsPickerOpen => _picker.HasValue;

		private void StartActivityForResult(Activity caller, Intent intent, int requestCode)
		{
			if (intent.Component == null && intent.Action == Intent.ActionOpenDocumentTree)
			{
				// The picker comes to the front: its caller waits paused and stopped under it.
				_picker = (caller, requestCode);
				if (caller == Activity)
				{
					if (IsResumed)
						Pause();
					Stop();
				}
				PickerOpened?.Invoke(intent);
				return;
			}

			var front = Activity;
			StartActivity(intent);
			if (Activity != front)
				_resultsTo[Activity] = (caller, requestCode);
		}

		/// <summary>What hands the finishing activity's result to its caller (nothing when it was not started for one).</summary>
		private Action ResultOf(Activity activity)
		{
			if (!_resultsTo.Remove(activity, out var to))
				return () => { };
			return () =>
			{
				if (IsRunning(to.Caller))
					to.Caller.HostActivityResult(to.RequestCode, activity.ResultCode, activity.ResultData);
			};
		}

		/// <summary>The activity is in front or waits on the back stack (not destroyed).</summary>
		private bool IsRunning(Activity activity) => activity == Activity || _backStack.Contains(activity);

		/// <summary>
		/// The user's answer in the folder picker: a folder of a storage volume (the volume's own folder,
		/// or one inside it) comes back as its tree URI of the external storage provider, with read, write
		/// and persistable grants; null backs out of the picker (Canceled). False when no picker is open
		/// or the folder is on no storage volume (the picker stays open).
		/// </summary>
		public bool AnswerPicker(string folder)
		{
			if (_picker is not { } picker)
				return false;
			Intent data = null;
			if (folder != null)
			{
				var path = Path.GetFullPath(folder).TrimEnd('/');
				var volume = StorageManager.AllVolumes
					.Where(v => path == v.Directory.Path.TrimEnd('/') || path.StartsWith(v.Directory.Path.TrimEnd('/') + "/", StringComparison.Ordinal))
					.OrderByDescending(v => v.Directory.Path.Length)
					.FirstOrDefault();
				if (volume == null)
					return false;
				var documentId = DocumentsContract.DocumentIdOf(volume, path.Substring(volume.Directory.Path.TrimEnd('/').Length));
				data = new Intent().SetData(DocumentsContract.BuildTreeDocumentUri(DocumentsContract.ExternalStorageAuthority, documentId))
					.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission | ActivityFlags.GrantPersistableUriPermission);
			}

			_picker = null;
			var caller = picker.Caller;
			if (!IsRunning(caller))
				return true;
			if (caller == Activity)
				Start();
			caller.HostActivityResult(picker.RequestCode, data == null ? Result.Canceled : Result.Ok, data);
			if (caller == Activity && !caller.IsFinishing)
				Resume();
			return true;
		}
	}
}
