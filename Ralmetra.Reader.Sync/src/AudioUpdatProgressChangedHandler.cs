/*
 * Callback signature that receives the arguments of an audio update progress change.
 */
using Ralmetra.Reader.Sync.Events;

namespace Ralmetra.Reader.Sync
{
	public delegate void AudioUpdatProgressChangedHandler (AudioUpdateProgressEventArgs args);
}
