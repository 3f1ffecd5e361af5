/*
 * Opens links outside the app by starting a view intent from the application context. Because that
 * context is not an activity, each intent is given the new-task flag.
 */
using System;
using Android.App;
using Android.Content;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Uri = Android.Net.Uri;

namespace Ralmetra.Droid.Native
{
    public class DroidExternalBrowserService : ExternalBrowserService
    {
        public DroidExternalBrowserService(IContainer container)
            : base(container)
        {
        }

        public override void Open(string url)
        {
            var context = Application.Context;
            var intent = new Intent(Intent.ActionView);
            intent.SetFlags(ActivityFlags.NewTask);
            intent.SetData(Uri.Parse(url));
            context.StartActivity(intent);
        }

		public override void Open(System.Uri uri)
		{
			var context = Application.Context;
			// The System.Uri is passed to Android through its string form.
			var androidUri = Uri.Parse(uri.ToString());
			var intent = new Intent(Intent.ActionView, androidUri);
			intent.SetFlags(ActivityFlags.ClearTop);
			intent.SetFlags(ActivityFlags.NewTask);
			context.StartActivity(intent);
		}
	}
}
