/*
 * Adds switches between the viewer and player activities; each takes the current activity and a
 * publication id, plus a flag for a failed ebook open or an open from audio.
 */
using System;
using Ralmetra.Droid.Player;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Droid.UI
{
	public interface IDroidNativeNavigationService : INativeNavigationService
	{
		void SwitchToPlayer(ViewerActivity activity, Guid ebookId, bool openEbookFailed);
		
		void SwitchToViewer(PlayerActivity activity, Guid id, bool openEbookFromAudio = false);
	}
}
