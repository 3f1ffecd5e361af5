/*
 * Answers which price, discount, narrator, duration and id apply to the ebook part or the audio
 * part of a catalogue item. The format checks in ItemDescriptionNewExtensions sort an item into
 * ebook, audio or synchrobook, where a synchrobook counts as both ebook and audio. For a
 * synchrobook, audio answers come from the LinkedAudio properties and ebook answers from the
 * item's own properties, while a plain audio item uses its own. The price, discount, narrator and
 * duration lookups return null when the item has no such part.
 */
using System;
using Newtonsoft.Json;
using Ralmetra.Core.Comm.Enums;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
    public static class DetailedItemNewResponseExtensions
    {
        #region Audio

        public static string GetAudioSampleUrl(this DetailedItemNewResponse data)
        {
            return data.IsSynchrobook() ? data.LinkedAudioSampleUrl : data.AudioSampleUrl;
        }

        public static string GetCoverUrlForAudiobook(this DetailedItemNewResponse data)
        {
            // For a synchrobook the linked audio cover is preferred, with the item's cover used
            // when that is null.
            return data.IsSynchrobook() ? data.LinkedAudioCoverUrl ?? data.CoverUrl : data.CoverUrl;
        }

        public static string EbookRetailPrice(this DetailedItemNewResponse data)
        {
            if (data.IsSynchrobook() || data.IsEpub())
            {
                return data.Price;
            }

            return null;
        }

        public static decimal? EbookRetailPriceGrossAmount(this DetailedItemNewResponse data)
        {
            if (data.IsSynchrobook() || data.IsEpub())
            {
                return data.PriceGrossAmount;
            }

            return null;
        }

        public static bool IsUnlimitedSaleAvailable(this DetailedItemNewResponse data)
        {
            return data.IsUnlimited || data.LinkedAudioInUnlimited;
        }

        public static bool IsEbookInRetailSale(this DetailedItemNewResponse data)
        {
            // Being in ebook retail sale means having a non-empty ebook price.
            return !string.IsNullOrEmpty(data.EbookRetailPrice());
        }

        public static bool IsAudiobookInRetailSale(this DetailedItemNewResponse data)
        {
            // Only an explicit false from IsAudioArtificial passes, so items without audio (null)
            // and artificial audio are both excluded.
            return data.IsAudioArtificial() == false && !string.IsNullOrEmpty(data.AudiobookRetailPrice());
        }

        public static string AudiobookRetailPrice(this DetailedItemNewResponse data)
        {
            if (data.IsSynchrobook())
            {
                return data.LinkedAudioPrice;
            }
            if (data.IsAudio())
            {
                return data.Price;
            }
            return null;
        }

        public static decimal? AudiobookRetailPriceGrossAmount(this DetailedItemNewResponse data)
        {
            if (data.IsSynchrobook())
            {
                return data.LinkedAudioPriceGrossAmount;
            }
            if (data.IsAudio())
            {
                return data.PriceGrossAmount;
            }
            return null;
        }

        public static int? EbookMaxDiscountPercent(this DetailedItemNewResponse data)
        {
            if (data.IsSynchrobook() || data.IsEpub())
            {
                return data.MaxDiscountPercent;
            }
            return null;
        }

        public static int? AudiobookMaxDiscountPercent(this DetailedItemNewResponse data)
        {
            if (data.IsSynchrobook())
            {
                return data.MaxLinkedAudioDiscountPercent;
            }
            if (data.IsAudio())
            {
                return data.MaxDiscountPercent;
            }
            return null;
        }

        public static bool HasLector(this DetailedItemNewResponse data)
        {
            if (data.IsSynchrobook())
            {
                // A synchrobook needs non-artificial linked audio and a lector name; a plain audio
                // item needs only the name.
                return data.LinkedAudioIsArtificial == false && !string.IsNullOrEmpty(data.LinkedAudioLectorName);
            }
            return (data.IsAudio() && !string.IsNullOrEmpty(data.AudioLectorName));
        }

        public static string GetAudioLectorName(this DetailedItemNewResponse data)
        {
            if (data.IsSynchrobook())
            {
                return data.LinkedAudioLectorName;
            }

            if (data.IsAudio())
            {
                return data.AudioLectorName;
            }

            return null;
        }

        public static TimeSpan? GetAudioDuration(this DetailedItemNewResponse data)
        {
            if (data.IsSynchrobook())
            {
                return data.LinkedAudioDuration;
            }

            if (data.IsAudio())
            {
                return data.AudioDuration;
            }

            return null;
        }

        public static bool HasAudioDuration(this DetailedItemNewResponse data)
        {
            // A null duration gives null Ticks, and the lifted comparison then yields false.
            return data.GetAudioDuration()?.Ticks > 0;
        }

        /// <summary>
        /// Returns an empty string when there is no duration. Example: 1.5 hours gives TotalHours
        /// 1.5, floored to 1, and Minutes 30, so the result is 1h 30 min.
        /// </summary>
        public static string GetAudioLengthDescription(this DetailedItemNewResponse data)
        {
            TimeSpan? time = data.GetAudioDuration();
            if (!time.HasValue)
                return string.Empty;

            string hours = (time.Value.TotalHours > 0) ? $"{Math.Floor(time.Value.TotalHours)}h " : string.Empty;
            return $"{hours}{time.Value.Minutes} min";
        }

        public static long GetAudioDocumentId(this DetailedItemNewResponse data)
        {
            // A synchrobook must carry LinkedAudioId, since its Value is read without a check;
            // other items use their own Id.
            return data.IsSynchrobook() ? data.LinkedAudioId.Value : data.Id;
        }

        #endregion //Audio
    }

    public static class ItemDescriptionNewExtensions
    {
        public static bool IsAudio(this ItemDescriptionNew data)
        {
            // An ebook with linked audio also counts as audio, which is what makes IsSynchrobook
            // true for it, as it is for an item flagged both AUDIO and EPUB.
            return data.Format.HasFlag(FileFormat.AUDIO) || (data.Format.HasFlag(FileFormat.EPUB) && data.HasLinkedAudio);
        }

        public static bool IsEpub(this ItemDescriptionNew data)
        {
            return data.Format.HasFlag(FileFormat.EPUB);
        }

        public static bool IsSynchrobook(this ItemDescriptionNew data)
        {
            return data.IsAudio() && data.IsEpub();
        }

        /// <summary>
        /// Null means the item has no audio part; a plain audio item is never artificial.
        /// </summary>
        public static bool? IsAudioArtificial(this ItemDescriptionNew data)
        {
            if(data.IsSynchrobook())
            {
                return data.LinkedAudioIsArtificial;
            }
            if(data.IsAudio())
            {
                return false;
            }
            return null;
        }

        /// <summary>
        /// Indicates if audio is available in Unlimited.
        /// </summary>
        public static bool IsAudiobookInUnlimitedSale(this ItemDescriptionNew data)
        {
            // Items that are not synchrobooks, audio or not, fall back to the item's own
            // IsUnlimited flag.
            if (data.IsSynchrobook())
            {
                return data.LinkedAudioInUnlimited;
            }

            return data.IsUnlimited;
        }

        /// <summary>
        /// Indicates if Ebook part is available in Unlimited.
        /// </summary>
        public static bool IsEbookInUnlimitedSale(this ItemDescriptionNew data)
        {
            return (data.IsEpub() || data.IsSynchrobook()) && data.IsUnlimited;
        }
    }
}
