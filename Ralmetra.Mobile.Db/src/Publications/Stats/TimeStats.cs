/*
 * Persisted Realm record of one reading or listening session: its start time and offset, length,
 * optional word count, serialized regions, linked publication and sent, finished and audio flags.
 * Raw stored properties ending in Value are exposed through wrappers that return Option or the
 * publication interface. The raw properties carry DoNotNotify, and OnPropertyChanged forwards
 * their change notifications to the wrapper names instead. Each Update method and MarkAsSent
 * routes its assignment through the Write extension.
 */
using System;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;
using Optional.Unsafe;
using PropertyChanged;
using Realms;


namespace Ralmetra.Mobile.Db.Publications.Stats
{
    internal class TimeStats : RealmObject, ITimeStats
    {
        public void MarkAsSent()
        {
            this.Write(() => { Sent = true; });
        }

        /// <summary>
        /// Keeps only the calendar date of the start time, dropping the time of day.
        /// </summary>
        public DateTimeOffset StartDate => LocalStartTime.Date;

        /// <summary>
        /// Without this relay, bindings to Publication, WordCount or SerializedRegions would not
        /// see changes made to the stored values behind them.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(PublicationValue):
                    RaisePropertyChanged(nameof(Publication));
                    return;

                case nameof(WordCountValue):
                    RaisePropertyChanged(nameof(WordCount));
                    return;

                case nameof(SerializedRegionsValue):
                    RaisePropertyChanged(nameof(SerializedRegions));
                    return;
            }
        }

        /// <summary>
        /// Stored as a string and filled with a fresh Guid for every new instance.
        /// </summary>
        [PrimaryKey]
        [DoNotNotify]
        public string LocalIdValue { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Parses the stored key once and caches it; while the cache is still None or Guid.Empty it
        /// parses again. A null key gives Guid.Empty, and a malformed key makes Guid.Parse throw.
        /// </summary>
        [Ignored]
        public Guid LocalId
        {
            get
            {
                if (_localId.ValueOr(Guid.Empty) == Guid.Empty)
                {
                    _localId = LocalIdValue
                        .SomeNotNull()
                        .Map(Guid.Parse);
                }

                return _localId.ValueOr(Guid.Empty);
            }
        }

        public IPublication Publication => PublicationValue;

        [DoNotNotify]
        public Publication PublicationValue { get; set; }

        [IndexedAttribute]
        [DoNotNotify]
        public DateTimeOffset LocalStartTime { get; set; }

        [DoNotNotify]
        public int LengthInSeconds { get; set; }

        [DoNotNotify]
        public int? WordCountValue { get; set; }

        /// <summary>
        /// A null stored count maps to None.
        /// </summary>
        [Ignored]
        public Option<int> WordCount => WordCountValue.ToOption();

        [IndexedAttribute]
        [DoNotNotify]
        public bool Sent { get; set; }

        [DoNotNotify]
        public string SerializedRegionsValue { get; set; }

        [Ignored]
        public Option<string> SerializedRegions => SerializedRegionsValue.SomeNotNull();

        [DoNotNotify]
        public int UtcOffsetHours { get; set; }

        [DoNotNotify]
        public bool IsAudio { get; set; }

        [DoNotNotify]
        public bool WasListen { get; set; }

        [DoNotNotify]
        public bool IsFinished { get; set; }


        public void UpdateIsFinished(bool isFinished)
        {
            this.Write(() => { IsFinished = isFinished; });
        }

        public void UpdateLengthInSeconds(int lengthInSeconds)
        {
            this.Write(() => { LengthInSeconds = lengthInSeconds; });
        }

        /// <summary>
        /// The as cast turns any IPublication that is not the Realm Publication type into null,
        /// which clears the link.
        /// </summary>
        public void UpdatePublication(IPublication publication)
        {
            this.Write(() => { PublicationValue = publication as Publication; });
        }

        public void UpdateSerializedRegions(string serializedRegions)
        {
            this.Write(() => { SerializedRegionsValue = serializedRegions; });
        }

        /// <summary>
        /// None is stored as null.
        /// </summary>
        public void UpdateWordCount(Option<int> wordCountOrNone)
        {
            this.Write(() => { WordCountValue = wordCountOrNone.ToNullable(); });
        }

        /// <summary>
        /// Runs the caller's action on this record inside one Write call, so several fields can
        /// change together.
        /// </summary>
        public void Update(Action<ITimeStats> action)
        {
            this.Write(() => action(this));
        }

        /// <summary>
        /// A plain field rather than a property, so Realm does not persist it; it only caches the
        /// parsed LocalId.
        /// </summary>
        private Option<Guid> _localId = Option.None<Guid>();
    }
}
