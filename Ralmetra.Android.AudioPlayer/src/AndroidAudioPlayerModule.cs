/*
 * Wires the Android audio stack into the container: one shared audio library object as the
 * IAudioLibrary, plus the two playback services, each constructed with the application-wide
 * Android context.
 */
using Android.App;
using Ralmetra.Android.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Android.AudioPlayer
{
	public static class AndroidAudioPlayerModule
	{
		/// <summary>
		/// Configure the specified container.
		/// </summary>
		/// <param name = "container">Container.</param>
		public static void ConfigureContainer(IContainer container)
		{
			container.RegisterConstant<IAudioLibrary>(BassAudioLibrary.Instance);

			// The Context parameter is filled with Application.Context, which belongs to the
			// process rather than any activity. Only this service is registered as a singleton.
			container.RegisterAsSingleton<IPlaybackService, AndroidPlaybackService>(
				new ConstructorParameter(typeof(global::Android.Content.Context), global::Android.App.Application.Context));
			container.RegisterType<IFragmentPlaybackService, AndroidFragmentPlaybackService>(
				new ConstructorParameter(typeof(global::Android.Content.Context), global::Android.App.Application.Context));
		}
	}
}
