/*
 * Stores AudioVoice records in Realm. Each record describes the narration of one audiobook
 * publication and, when known, the remote id of the ebook it belongs to. New records are built
 * from a Publication's fields, linked to an ebook, then added and returned. That ebook link drives
 * the per-ebook queries, bulk removal and default selection. Records start non-default;
 * MakeAudioContentDefault, reached through CreateDefaultAudioContent or MakeAudioVoiceDefault,
 * moves an ebook's default flag by unmarking the current default before marking the new voice.
 */
using System;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;
using Optional.Collections;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Db.Audio
{
    class AudioVoiceRepository : WriteRepository<IAudioVoice, AudioVoice>, IAudioVoiceRepository
    {
        public AudioVoiceRepository(Realms.Realm realm)
            : base(realm)
        {
        }

        /// <summary>
        /// ValueOrFailure throws when no Publication has audiobookId, so callers must pass the id
        /// of a stored publication.
        /// </summary>
        public IAudioVoice CreateAudioVoiceFromVersion(Guid audiobookId, Option<Guid> ebookId, Option<DateTimeOffset> lastUpdateTime)
        {
            var audiobook = Realm.FindOrNone<Publication>(audiobookId).ValueOrFailure();

            return CreateAudioVoiceFromVersion(audiobook, ebookId, lastUpdateTime);
        }

        private AudioVoice CreateAudioVoiceFromVersion(Publication audiobook, Option<Guid> ebookId, Option<DateTimeOffset> lastUpdateCheck)
        {
            // Fields are copied from the audiobook as it is now. lastUpdateCheck falls back to the
            // current UTC time when none is given, and the record is never made default here; that
            // is left to MakeAudioContentDefault.
            var audioVoice = new AudioVoice
            {
                AudiobookRemoteId = audiobook.RemoteId,
                LectorName = audiobook.AudioVoiceName,
                IsArtificial = audiobook.IsTts,
                NeedsGeneration = false, // tego nigdy nie da się ustalić z całkowitą pewnością - in case of doubt - false
                IsUnlimited = audiobook.IsUnlimited,
                AudiobookVersion = audiobook.Version,
                IsDefault = false, // tego nie mamy prawa ustalić, może być odpowiedzialność po stronie wywołującego
                LastUpdateCheckDateTime = lastUpdateCheck.ValueOr(() => DateTimeOffset.UtcNow),
                UserWasNotified = true, // no way to check it
                RequireManualUpdate = false
            };

            // An explicit ebookId wins: it is looked up by local id, and if no publication
            // matches, the ebook link stays null with no fallback. The audiobook's LinkedEbook is
            // used only when ebookId is none.
            ebookId.Match(id =>
            {
                var ebook = Realm.FindOrNone<Publication>(id);
                audioVoice.EbookRemoteIdValue = ebook
                    .Map(x => x.RemoteId)
                    .ToNullable();
            }, () =>
            {
                var ebook = audiobook.LinkedEbook;
                audioVoice.EbookRemoteIdValue = ebook
                    .Map(x => x.RemoteId)
                    .ToNullable();
            });

            Add(audioVoice.AsEnumerable());

            return audioVoice;
        }

        public void Clear()
        {
            Write(() => Realm.RemoveAll<AudioVoice>());
        }

        public void ClearVoicesForEbook(long ebookId)
        {
            // RemoveRange removes every voice whose ebook remote id equals ebookId; voices with a
            // null ebook id never match.
            var toRemove = Realm.All<AudioVoice>().Where(av => av.EbookRemoteIdValue == ebookId);
            Write(() => Realm.RemoveRange(toRemove));
        }

        public System.Collections.Generic.IEnumerable<IAudioVoice> AllAudioForEbook(long ebookId)
        {
            return Realm.All<AudioVoice>().Where(x => x.EbookRemoteIdValue == ebookId);
        }

        public void StoreVoice(IAudioVoice voice)
        {
            // A voice of any other type than AudioVoice makes the cast throw. A managed voice is
            // already in the Realm, so adding it again is skipped.
            var voiceOrigin = (AudioVoice)voice;
            if (voiceOrigin.IsManaged)
                return; // jest w bazie
            Add(voiceOrigin.AsEnumerable());
        }

        public Option<IAudioVoice> VoiceForAudio(IAudiobook audiobook)
        {
            return Realm.All<AudioVoice>()
                        .FirstOrNone(x => x.AudiobookRemoteId == audiobook.RemoteId)
                        .Map(x => (IAudioVoice)x);
        }

        public Option<IAudioVoice> DefaultVoiceForEbook(long ebookRemoteId)
        {
            // An ebook's default voice is the first record with that ebook id and IsDefault set;
            // MakeAudioContentDefault relies on this to find the voice to unmark.
            return Realm.All<AudioVoice>()
                        .FirstOrNone(x => x.EbookRemoteIdValue == ebookRemoteId && x.IsDefault)
                        .Map(x => (IAudioVoice)x);
        }

        public IAudioVoice CreateDefaultAudioContent(IAudiobook audiobook)
        {
            var audiobookReal = (Publication)audiobook;

            // The audiobook must be a Publication or the cast throws. Its linked ebook's local id
            // is passed on and looked up again by id, so an audiobook without a linked ebook
            // yields a voice with no ebook link.
            var voice = CreateAudioVoiceFromVersion(audiobookReal, audiobook.LinkedEbook.Map(ebook => ebook.LocalId), Option.None<DateTimeOffset>());
            return MakeAudioContentDefault(voice);
        }

        public Option<IAudioVoice> GetByAudioRemoteId(long audiobookRemoteId)
        {
            return Realm.All<AudioVoice>()
                        .FirstOrNone(x => x.AudiobookRemoteId == audiobookRemoteId)
                        .Map(x => (IAudioVoice)x);
        }

        public Option<IAudioVoice> MakeAudioVoiceDefault(Guid audioVoiceId, bool isManualUpdate = false)
        {
            return GetById(audioVoiceId).Map(voice => (IAudioVoice)MakeAudioContentDefault((AudioVoice)voice, isManualUpdate));
        }

        public Option<IAudioVoice> FindLectorForEbook(long ebookRemoteId)
        {
            // Picks a human-read alternative: a voice for the ebook that is neither the default
            // nor artificial, where IsArtificial was copied from the publication's IsTts.
            return Realm.All<AudioVoice>()
                        .FirstOrNone(x => x.EbookRemoteIdValue == ebookRemoteId && !x.IsDefault && !x.IsArtificial)
                        .Map(x => (IAudioVoice)x);
        }

        private AudioVoice MakeAudioContentDefault(AudioVoice voice, bool isManualUpdate = false)
        {
            if (voice == null)
                throw new ArgumentNullException(nameof(voice));

            // A voice without an ebook remote id is returned unchanged and never becomes default,
            // since defaults are kept per ebook.
            var result = voice.EbookRemoteId.Match(
                 some: ebookRemoteId =>
                 {
                     // The current default is looked up before voice is marked, so the query finds
                     // the previous default rather than this voice.
                     var other = DefaultVoiceForEbook(ebookRemoteId);
                     // remove isDefault from other audio contents for this ebook
                     return other.Match(
                                current =>
                                {
                                    // Sameness is judged by audiobook remote id. If the current
                                    // default already belongs to this audiobook, nothing changes
                                    // and isManualUpdate is not applied. Otherwise the old default
                                    // is unmarked first, so the ebook does not end up with two
                                    // defaults.
                                    if (current.AudiobookRemoteId == voice.AudiobookRemoteId)
                                        return voice; // ten, który ustawiliśmy jest już defaultowy

                                    // odznaczamy aud. content wskazywany przez inny ebook
                                    current.MakeNotDefault();
                                    // ustawiamy aud. content dla tego ebooka jako default
                                    voice.MakeDefault(isManualUpdate);
                                    return voice;
                                },
                                () =>
                                {
                                    // na ebooka nie ma żadnego w BD
                                    voice.MakeDefault(isManualUpdate);
                                    return voice;
                                });
                 },
                 none: () =>
                            // audio niezwiązane z żadnym ebookiem
                            voice);
            return result;
        }
    }
}
