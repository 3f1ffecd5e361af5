/*
 * Stores a per-item presentation mode and optional remote ids for audio and ebook versions as a
 * Realm object. Raw nullable or sentinel-valued columns are what get persisted, and Option-typed
 * properties read them back. Mode changes go through the Write helper.
 */
using System;
using System.ComponentModel;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Common.Data;
using Optional;
using PropertyChanged;
using Realms;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    public interface IPresentationFormat : IPersistedItem, INotifyPropertyChanged
    {
        Guid LocalId { get; }

        Option<PresentationMode> PresentationMode { get; }

        Option<long> AudioRemoteId { get; }

        Option<long> EbookRemoteId { get; }

        void UpdateMode(PresentationMode mode);
        void ResetMode();
    }

    [Preserve(AllMembers = true)]
    public class PresentationFormat : RealmObject, IPresentationFormat
    {
        public const long NoId = -1;

        [PrimaryKey,
         DoNotNotify]
        [Preserve]
        public string LocalIdValue { get; set; } = Guid.NewGuid().ToString();

        private Option<Guid> _localId = Option.None<Guid>();
        /// <summary>
        /// The parsed Guid is cached in _localId and re-parsed from LocalIdValue while the cache is
        /// empty or holds Guid.Empty. A null LocalIdValue leaves Guid.Empty, and a malformed one
        /// makes Guid.Parse throw.
        /// </summary>
        public Guid LocalId => _localId.ValueOr(Guid.Empty) is var id && id == Guid.Empty
            ? (_localId = OptionExtensions.SomeNotNull(LocalIdValue).Map<Guid>(Guid.Parse)).ValueOr(Guid.Empty)
            : id;

        [DoNotNotify]
        [Preserve]
        public int? PresentationModeValue { get; set; }

        /// <summary>
        /// A null column yields None; otherwise the stored int is cast back to the enum with no
        /// check that it names a defined member.
        /// </summary>
        public Option<PresentationMode> PresentationMode => OptionExtensions.ToOption(PresentationModeValue)
            .Map(v => (PresentationMode) v);

        [Indexed,
         DoNotNotify]
        [Preserve]
        public long AudioRemoteIdValue { get; set; } = NoId;

        /// <summary>
        /// NoId (-1) marks an absent id, so a stored 42 gives Some(42) and -1 gives None.
        /// </summary>
        public Option<long> AudioRemoteId => AudioRemoteIdValue.SomeWhen(id => id != NoId);

        [Indexed,
         DoNotNotify]
        [Preserve]
        public long EbookRemoteIdValue { get; set; } = NoId;

        public Option<long> EbookRemoteId => EbookRemoteIdValue.SomeWhen(id => id != NoId);

        public void UpdateMode(PresentationMode mode) => this.Write(() =>
        {
            PresentationModeValue = (int) mode;
        });

        public void ResetMode() => this.Write(() =>
        {
            // The default for int? is null, so PresentationMode reads as None afterwards.
            PresentationModeValue = default;
        });

        /// <summary>
        /// Forwards each raw column's change notification to its Option wrapper, so bindings on the
        /// wrapper properties update too.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(PresentationModeValue):
                    RaisePropertyChanged(nameof(PresentationMode));
                    break;

                case nameof(AudioRemoteIdValue):
                    RaisePropertyChanged(nameof(AudioRemoteId));
                    break;

                case nameof(EbookRemoteIdValue):
                    RaisePropertyChanged(nameof(EbookRemoteId));
                    break;
            }
        }
    }
}
