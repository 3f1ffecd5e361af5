/*
 * Turns listened audio regions into listening statistics for one publication at a time.
 * StartWordCounting loads the text and audio version records, then subscribes to player state
 * changes, which open a session when playback starts, and to a four-minute timer that saves and
 * restarts counting. Regions from the region stream whose VersionId matches the current document
 * are converted on the task pool into word counts and read ranges: seconds for recorded audio, or
 * mapped text words for synthetic voice. StopAndSaveStats writes the accumulated session into a
 * TimeStats record and resets the per-session counters, and all of these paths serialize on one
 * lock object.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.AudioPlayer.Reporting;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Reporting;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using ILogService = Ralmetra.Core.AudioPlayer.Services.ILogService;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.AudioPlayer.Reporting
{
    /// <summary>
    /// Holds at most one publication, the _document and _audio pair, at a time; StartWordCounting
    /// switches publication only after saving the previous one's stats.
    /// </summary>
    public class AudioTimeService : IAudioTimeService
    {
        private readonly IContainer _container;
        private readonly ITimeStatsService _timeStatsService;
        private readonly IVersionInfoRepository _versionInfoRepository;
        private readonly ILogService _logService;

        /// <summary>
        /// Period of the auto-save timer and also the minimum age of the last save before
        /// PeriodicalStatsSave acts.
        /// </summary>
        private const int SessionIntervalInMinutes = 4;
        /// <summary>
        /// Means no chapter has been entered yet, so the first region of a session always triggers
        /// EnteredChapter.
        /// </summary>
        private const int DefaultChapter = -1;

        /// <summary>
        /// For synthetic-voice audio, stats and access dates are saved against this text version;
        /// for recorded audio they are saved against _audio.
        /// </summary>
        private IVersionInfo _document; //book or text
        private DateTime? _startListenTime;
        private DateTime? _previousTime;
        private long _totalListenMilliseconds;
        /// <summary>
        /// Reused across saves for the same publication; nulled when publication data is cleared or
        /// when ClearLocalStats finds it belongs to another publication.
        /// </summary>
        private TimeStats _stats;
        /// <summary>
        /// For recorded audio this holds listened seconds; for synthetic voice it holds the words
        /// newly counted by the read-regions wrapper. It is reset to zero after each save.
        /// </summary>
        private int _wordCount;
        /// <summary>
        /// Read-range tracker that survives StartWordCounting restarts and is dropped only when
        /// publication data is cleared.
        /// </summary>
        private IReadRegionsWrapper _currentSessionRegions;
        private IVersionInfo _audio;
        private DateTime? _lastSaveTime;
        /// <summary>
        /// Holds the player-state and timer subscriptions; ClearSubscriptions replaces it on every
        /// stop.
        /// </summary>
        private CompositeDisposable _subscriptions = new CompositeDisposable();
        private IObservable<PlayerState> _playerStateStream;
        private int _previousChapter = DefaultChapter;
        private readonly IAudioTocRepository _tocRepository;
        private readonly bool _logOn;
        /// <summary>
        /// Volatile so other threads see the flag without taking _sync.
        /// </summary>
        private volatile bool _isCountingWords;

        private string Tag { get { return GetType().ToString(); }} 
        /// <summary>
        /// Guards the counters and publication fields; Monitor locks are reentrant, so
        /// StartWordCounting can call StopAndSaveStats while already holding it.
        /// </summary>
        private readonly object _sync = new object();
        
        public AudioTimeService(IContainer container)
        {
            _container = container;
            
            var audioRegionService = _container.Resolve<IAudioRegionService>();
            _timeStatsService = _container.Resolve<ITimeStatsService>();
            _versionInfoRepository = _container.Resolve<IVersionInfoRepository>();
            _logService = _container.Resolve<ILogService>();
            var scheduleProvider = _container.Resolve<IScheduleProvider>();
            _tocRepository = _container.Resolve<IAudioTocRepository>();

            // This subscription is not stored in _subscriptions, so it lasts for the service's
            // lifetime. The filter reads _document as each region arrives, so regions for another
            // version, or regions arriving while no publication is loaded, are dropped before the
            // lock is taken.
            audioRegionService.ListenedRegionsStream
                .Where(x => _document != null && x.VersionId == _document.Id)
                .ObserveOn(scheduleProvider.TaskPool)
                .Subscribe(OnRegionListened);
        }

        /// <summary>
        /// Null means no session is open; the next Playing state then starts one.
        /// </summary>
        private DateTime? StartListenTime
        {
            get { return _startListenTime; }
            set
            {
                Log($"StartListenTime {_startListenTime} -> {value}");
                _startListenTime = value;
            }
        }

        private DateTime? PreviousTime
        {
            get { return _previousTime; }
            set
            {
                Log($"PreviousTime {_previousTime} -> {value}");
                _previousTime = value;
            }
        }

        /// <summary>
        /// Stats are saved only when a session started and both word count and listened time are
        /// non-zero; otherwise the early return also skips the clearing below, leaving counters as
        /// they were, unless publication data is being cleared.
        /// </summary>
        public void StopAndSaveStats(bool clearLastSaveTime = false, bool clearPublicationData = false)
        {
            lock (_sync)
            {                
                Log("StopAndSaveStats");

                // The subscriptions are disposed first so no timer tick or state change can
                // restart a session while stats are being saved.
                ClearSubscriptions();
                IsCountingWords = false;
                // Must run before SaveStats so that stats of a previous publication are not added
                // to the new one.
                ClearLocalStats();

                if (_document != null && _audio != null)
                {
                    if (StartListenTime.HasValue)
                    {
                        // This return leaves the method inside the lock, so clearLastSaveTime
                        // and ClearStats are not applied for an empty session unless
                        // publication data is being cleared.
                        if (_wordCount == 0 || _totalListenMilliseconds == 0 || _currentSessionRegions == null)
                        {
                            if (!clearPublicationData)
                                return;
                        }
                        else
                        {
                        // Marks the save time so PeriodicalStatsSave waits another full interval.
                        _lastSaveTime = DateTime.Now;
                        // Synthetic-voice playback updates the access dates on the text version;
                        // recorded audio updates its own version record.
                        if (_audio.IsArtificialVoice)
                        {
                            _document.LastAccess = DateTime.Now;
                            _document.LastModificationDate = DateTime.Now;
                            _versionInfoRepository.Save(_document);
                        }
                        else
                        {
                            _audio.LastAccess = DateTime.Now;
                            _audio.LastModificationDate = DateTime.Now;
                            _versionInfoRepository.Save(_audio);
                        }


                        // The publication passed here is the same one that ClearLocalStats
                        // compares against, and clearPublicationData doubles as the finished flag.
                        SaveStats(StartListenTime.Value, _audio.IsArtificialVoice ? _document : _audio, _audio, clearPublicationData);
                        Log($"StopAndSaveStats - wordCount = {_wordCount}");
                        Log($"StopAndSaveStats - _currentSessionRegions = {_currentSessionRegions.TotalWordsRead}");
                        }
                    }
                }                

                // Reached when no publication or session is loaded, after a non-empty session, or
                // after an empty session when clearPublicationData is true.
                if (clearLastSaveTime)
                    _lastSaveTime = null;
                if (clearPublicationData)
                {
                    _stats = null;
                    _currentSessionRegions = null;
                }

                // Zeroing the per-session counters after a save means the next save adds only new
                // listening to _stats.
                ClearStats(clearPublicationData);
            }
        }

        /// <summary>		
        /// Clears local stats if the publication has changed (a fix for StopAndSaveStats situation when IsPlaying or JumpBackward were not invoked before)
        /// </summary>
        private void ClearLocalStats()
        {
            if (_document == null || _audio == null || _stats == null)
                return;

            // Stats are keyed by the text version for synthetic voice and by the audio version
            // otherwise, which mirrors the publication chosen for SaveStats.
            if (_audio.IsArtificialVoice && _stats.Document.Id != _document.Id)
                _stats = null;
            else if (!_audio.IsArtificialVoice && _stats.Document.Id != _audio.Id)
                _stats = null;
        }

        private void SaveStats(DateTime startListenTime, IVersionInfo publication, IVersionInfo audio, bool isFinished = false)
        {
            // Example: synthetic voice with 95,400 ms listened gives 95 seconds by integer
            // division; recorded audio reuses _wordCount, which already holds listened seconds.
            var timeValue = audio.IsArtificialVoice ? (int)(_totalListenMilliseconds / 1000) : _wordCount;

            // The first save of a publication creates the record; later saves add the new
            // session's values onto it, so the saved totals grow across sessions.
            if (_stats == null)
            {
                _stats = new TimeStats
                {
                    Document = publication,
                    ReadRegions = _currentSessionRegions,
                    StartListenTime = startListenTime,
                    ReadTimeSeconds = timeValue,
                    WordCount = _wordCount,
                    IsFinished = isFinished
                };
            }
            else
            {
                // Regions are replaced rather than added, because the same wrapper instance keeps
                // accumulating them across sessions.
                _stats.ReadRegions = _currentSessionRegions;
                _stats.ReadTimeSeconds += timeValue;
                _stats.WordCount += _wordCount;
                _stats.IsFinished = isFinished;
            }

            Log(string.Format("saving stats: {0}",_stats));
            _timeStatsService.SaveAudioStats(_stats);
        }

        private void ClearStats(bool clearPublicationData)
        {
            Log("ClearStats");
            // Resetting the chapter makes the next region enter its chapter again in the regions
            // wrapper.
            _previousChapter = DefaultChapter;

            if (clearPublicationData)
            {
                _document = null;
                _audio = null;
            }

            _wordCount = 0;
            _totalListenMilliseconds = 0;
            StartListenTime = null;
            PreviousTime = null;
        }

        /// <summary>
        /// Saves and closes any running session, loads both version records, then listens for
        /// player states and the auto-save timer. SetPlaybackNotificationStream must have been
        /// called first, because the state subscription is built from that stream.
        /// </summary>
        public void StartWordCounting(long documentVersionId, long audioVersionId)
        {
            lock (_sync)
            {
                Log($"StartWordCounting -  documentVersionId={documentVersionId} - audio={audioVersionId} ");

                // At this point the previous publication's ids are still loaded, so its stats are
                // saved under the right publication before the new ids replace them.
                StopAndSaveStats(clearPublicationData: false);                

                _document = _versionInfoRepository.GetById(documentVersionId);
                _audio = _versionInfoRepository.GetById(audioVersionId);

                // Kept from the previous run so read ranges keep accumulating for the same
                // publication.
                if (_currentSessionRegions == null)
                    _currentSessionRegions = _container.Resolve<IReadRegionsWrapper>();

                IsCountingWords = true;
            }

            // These subscriptions are added after the lock is released. DistinctUntilChanged drops
            // repeated states, and Throttle forwards a state only after 100 ms without another
            // change.
            _subscriptions.Add(_playerStateStream
                .DistinctUntilChanged()
                .Throttle(TimeSpan.FromMilliseconds(100d))
                .Subscribe(OnPlaybackStateChanged));

            // Each tick runs on a timer thread and stays outside _sync until StartWordCounting
            // takes it.
            _subscriptions.Add(Observable
                .Interval(TimeSpan.FromMinutes(SessionIntervalInMinutes))
                .Subscribe(_ =>
                {
                    PeriodicalStatsSave();
                }));
        }

        public bool IsCountingWords
        {
            get { return _isCountingWords; }
            private set { _isCountingWords = value; }
        }

        public void SetPlaybackNotificationStream(IObservable<PlayerState> stateChangeStream)
        {
            _playerStateStream = stateChangeStream;
        }

        /// <summary>
        /// When the last save is at least one interval old, stats are saved by restarting counting
        /// for the same publication.
        /// </summary>
        private void PeriodicalStatsSave()
        {
            Log($"PeriodicalStatsSave documentId:{_document?.DocumentId} audioId:{_audio?.DocumentId}");
            if (_document == null || _audio == null)
            {
                return;
            }

            // Example: a last save 3.5 minutes ago is skipped; 4 minutes or more, or no save yet,
            // triggers the restart.
            if (!_lastSaveTime.HasValue || DateTime.Now.Subtract(_lastSaveTime.Value).TotalMinutes >= SessionIntervalInMinutes)
            {
                // The restart disposes the subscriptions, including the timer running this code,
                // and creates fresh ones.
                StartWordCounting(_document.Id, _audio.Id);
                // StopAndSaveStats cleared StartListenTime, so a new session is opened at once
                // instead of waiting for the next Playing state.
                PreviousTime = StartListenTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Only a playing state matters; any other state leaves the session and counters untouched.
        /// </summary>
        private void OnPlaybackStateChanged(PlayerState state)
        {
            Log($"OnPlaybackStateChanged state={state}");

            if (IsPlaying(state))
            {
                // A session opens on the first playing state after a save or stop; later playing
                // states only move PreviousTime.
                if (StartListenTime == null)
                {
                    _totalListenMilliseconds = 0;
                    StartListenTime = DateTime.Now;
                    _wordCount = 0;
                }
                
                PreviousTime = DateTime.Now;
            }
        }

        private static bool IsPlaying(PlayerState state)
        {
            // PlayerState is tested as bit flags, so any combined state that includes Playing
            // counts as playing.
            return (state & PlayerState.Playing) != 0;
        }

        /// <summary>
        /// Runs on the task pool for each matching region. Exceptions are logged and swallowed
        /// here, so they never escape into the observable pipeline.
        /// </summary>
        private void OnRegionListened(AudioRegion audioRegion)
        {
            lock (_sync)
            {
                try
                {
                    if (_document == null || _audio == null || audioRegion == null)
                    {
                        _logService.Warning(Tag,
                                            $"OnRegionListened documentId:{_document?.DocumentId}, audioId:{_audio?.DocumentId}, audioRegion:{audioRegion}");
                        return;
                    }

                    Log(string.Format("OnRegionListened fileIdx={0} start={1} end={2}", audioRegion.FileIndex,
                                      audioRegion.StartPosition, audioRegion.EndPosition));

                    // AudioRegions are recorded in seconds
                    _totalListenMilliseconds += (audioRegion.EndPosition - audioRegion.StartPosition)*1000;
                    Log("OnRegionListened - totalListenMilliseconds: " + _totalListenMilliseconds);

                    PreviousTime = DateTime.Now;

                    // Synthetic voice maps audio time back to text words; recorded audio treats
                    // each listened second as one word.
                    if (_audio.IsArtificialVoice)
                    {
                        CalculateTtsWords(audioRegion);
                    }
                    else
                    {
                        CalculateSecondsAsWords(audioRegion);
                    }
                }
                catch (Exception ex)
                {
					_logService.LogEvent(Tag, $"OnRegionListened|AudioRegion.FileIndex:{audioRegion?.FileIndex}|documentId:{_document?.DocumentId}|audioSynId:{_audio?.DocumentId}|audioRegion:{audioRegion}");
					_logService.BlackBox(ex, "");
                }
                
            }
        }

        /// <summary>
        /// Records the range in seconds within the chapter that matches the audio file index,
        /// counting each second as one word.
        /// </summary>
        private void CalculateSecondsAsWords(AudioRegion audioRegion)
        {
            Log($"CalculateSecondsAsWords - audioRegion =[{audioRegion.StartPosition},{audioRegion.EndPosition}]");
            if (_currentSessionRegions == null)
                _currentSessionRegions = _container.Resolve<IReadRegionsWrapper>();

            // The table-of-contents entry supplies the file's total seconds, used as the chapter
            // size; without it the region is skipped entirely and _wordCount is not updated.
            var tocDto = _tocRepository.GetAudioToc(_audio.DocumentId, audioRegion.FileIndex);

            if (tocDto == null)
            {
                _logService.LogEvent(Tag, $"Unable to get audio toc item for audio {_audio.DocumentId} and fileIndex {audioRegion.FileIndex}");
                return;
            }

            // Example: the region [30, 45] adds 15 to _wordCount.
            _wordCount += audioRegion.EndPosition - audioRegion.StartPosition;

            var chapter = audioRegion.FileIndex;
            // Each audio file acts as one chapter, entered only when the file index differs from
            // the previous region's.
            if (_previousChapter != chapter)
            {
                Log($"CalculateSecondsAsWords -  enter chapter {chapter}");
                _currentSessionRegions.EnteredChapter((short) chapter, tocDto.TotalSeconds);
                _previousChapter = chapter;
            }

            _currentSessionRegions.ReadWords(audioRegion.StartPosition, audioRegion.EndPosition, true);
            Log(string.Format("CalculateSecondsAsWords -   _wordCount ={0} _currentSessionRegions = {1}", _wordCount, _currentSessionRegions.TotalWordsRead));
        }


        /// <summary>
        /// Maps the region's seconds to text word ranges through the audio mapping and records them
        /// per text chapter; _wordCount grows only by what ReadWords returns.
        /// </summary>
        private void CalculateTtsWords(AudioRegion audioRegion)
        {
            Log($"CalculateTtsWords - audioRegion =[{audioRegion.StartPosition},{audioRegion.EndPosition}]");
            if (_currentSessionRegions == null)
                _currentSessionRegions = _container.Resolve<IReadRegionsWrapper>();

            // The mapping is disposed when the using block ends, including when an exception is
            // rethrown.
            using (var audioMeta = _audio.OpenAudioMapping())
            {
                var audioFile = audioMeta.GetAudioFile(audioRegion.FileIndex);
                try
                {
                    var textRegions = audioFile.MapReadRegion(TimeSpan.FromSeconds(audioRegion.StartPosition),
                                                              TimeSpan.FromSeconds(audioRegion.EndPosition));
                    foreach (var textRegion in textRegions)
                    {
                        Log(
                            $"CalculateTtsWords - textRegion =[{textRegion.Start.WordIndex},{textRegion.End.WordIndex}] wc ={textRegion.WordCount}");
                        // Chapters come from the text position, so one region can span several
                        // chapters, and each is entered as its first text region appears.
                        var chapter = textRegion.Start.Position.chapterIndex;
                        if (_previousChapter != chapter)
                        {
                            //enter chapter
                            _currentSessionRegions.EnteredChapter(chapter, audioMeta.epubMeta[chapter].WordCount);
                            _previousChapter = textRegion.Start.Position.chapterIndex;
                        }
                        // Example: start 120 and end 118 give an end of 121, so a reversed range
                        // still covers the start word.
                        var endWordIndex = textRegion.Start.WordIndex > textRegion.End.WordIndex ? textRegion.Start.WordIndex + 1 : textRegion.End.WordIndex;
                        _wordCount += _currentSessionRegions.ReadWords(textRegion.Start.WordIndex, endWordIndex, true);
                        Log(string.Format("CalculateTtsWords -  _wordCount ={0}", _wordCount));
                        Log(string.Format("CalculateTtsWords -  _currentSessionRegions = {0}", _currentSessionRegions.TotalWordsRead));
                    }
                }
                catch (Exception ex)
                {
                    Log($"CalculateTtsWords: {ex.Message}");
                    // Rethrown so that OnRegionListened logs it and abandons the region.
                    throw;
                }
            }
        }

        /// <summary>
        /// Disposes the current composite and installs a new empty one, so later Add calls have a
        /// live target.
        /// </summary>
        private void ClearSubscriptions()
        {
            if (_subscriptions != null)
            {
                _subscriptions.Dispose();
                _subscriptions = null;
            }

            _subscriptions = new CompositeDisposable();
        }

        private void Log(string message)
        {
            if (_logOn)
            {
                _logService.Debug(Tag, message);
            }
        }
    }
}
