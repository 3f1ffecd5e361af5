/*
 * Turn an mp3 index plus an offset into an EPUB position, returning null instead of throwing. A
 * null mapping, a bad index, an offset outside the whole book's duration, or any exception from
 * the lookup all give null. The second overload first turns whole seconds into a TimeSpan.
 */
using System;

namespace Ralmetra.Core.Audio
{
	using Ralmetra.Core.Epub;

	public static class OptimizedAudioMetaExtensions
	{
		public static EpubPosition MapAudioToEpub(this OptimizedAudioMeta mapping, int mp3Idx, TimeSpan off)
		{
			try
			{
				var mp3info = mapping?.GetAudioFile(mp3Idx);

				if (mp3info == null)
					return null;

				if (!mapping.IsMapped(off))
					return null;

				return mp3info.MapTime(off, PositionEstimate.LastLessThan);
			}
			catch (Exception)
			{
			}

			return null;
		}

		public static EpubPosition MapAudioToEpub(this OptimizedAudioMeta mapping, int mp3Idx, int positionInSecodns)
		{
			var pos = TimeSpan.FromSeconds(positionInSecodns);

			try
			{
				var mp3info = mapping?.GetAudioFile(mp3Idx);

				if (mp3info == null)
					return null;

				if (!mapping.IsMapped(pos))
					return null;

				return mp3info.MapTime(pos, PositionEstimate.LastLessThan);
			}
			catch (Exception)
			{
			}

			return null;
		}   
	}
}
