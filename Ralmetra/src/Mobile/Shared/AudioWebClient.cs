/*
 * Wraps catalogue, purchase and download calls for audio editions in observables. BuyAudioContent
 * completes a purchase and then hands its observer to DownloadAudioDocument, which downloads the
 * item and calls RetrieveAndStoreAudioToc. That method picks between a stored mapping,
 * DownloadMappingFile or GetAudioTocFromCatalogue before saving through the TOC service. The
 * observables built with Observable.Create start their work on each subscription. Each direct
 * catalogue connection is disconnected in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading;
using Ralmetra.Core.Audio;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.Exceptions;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Sync.Catalogue;

namespace Ralmetra.Mobile.Shared
{
	public class AudioWebClient : IAudioWebClient
	{
		readonly IVersionInfoRepository _versionInfoRepository;
		readonly IAudioTocService _audioTocService;
		readonly ILogService _logService;

		/// <summary>
		/// Log tag taken from the runtime type, so a subclass logs under its own name.
		/// </summary>
		string Tag => GetType().Name;

		public AudioWebClient(IVersionInfoRepository versionInfoRepository, IAudioTocService audioTocService, ILogService logService)
		{
			_versionInfoRepository = versionInfoRepository;
			_audioTocService = audioTocService;
			_logService = logService;
		}

		public IObservable<Unit> DownloadMappingFile(IVersionInfo audio)
		{
			// The download runs on the subscribing thread, and the empty disposable means
			// unsubscribing cannot stop it.
			return Observable.Create<Unit>(obs =>
			{
				try
				{
					Reader.Sync.SyncManager.Instance.DownloadAudioMapping(audio.VersionInfo as VersionInfo);

					obs.OnNext(Unit.Default);
					obs.OnCompleted();
				}
				catch (Exception e)
				{
					obs.OnError(e);
				}

				return System.Reactive.Disposables.Disposable.Empty;
			});
		}

		public IObservable<IVersionInfo> BuyAudioContent(AudioContentDto audioContent)
		{
			return Observable.Create<IVersionInfo>(obs =>
			{
				// Init buy handler
				var buyHandler = new BuyHandler(new ItemDetailsRetriever(2, CatalogueConsts.CatalogueHost));
				// The callback sets this before signalling buyEvent, and it is read only after
				// WaitOne returns, so the subscribing thread sees the purchase outcome.
				bool success = true;
				var buyEvent = new AutoResetEvent(false);
				buyHandler.OnBuyCompleted += delegate(Exception exception, Core.Comm.Packets.Responses.Catalogue.New.BuyStatusNewResponse response)
			    {
			        // A null response or any status other than Ok counts as failure; the exception
			        // passed here is forwarded, or a new one when none is given.
			        if (response == null || response.Status != Core.Comm.Packets.Responses.Catalogue.BuyStatus.OK)
					{
						success = false;
						obs.OnError(exception ?? new InvalidOperationException($"Buy failed with status {response?.Status.ToString() ?? "no response"}"));
					}

					buyEvent.Set();
				};
				buyHandler.StartTransaction(audioContent.AudioId,true);
				// Blocks the subscribing thread until OnBuyCompleted fires.
				buyEvent.WaitOne();
				if (success)
				{
					// The same observer receives the downloaded version info, so a successful
					// purchase emits no separate value of its own.
					DownloadAudioDocument(audioContent).Subscribe(obs);
				}

				return buyHandler;
			});
		}

		public IObservable<IEnumerable<AudioTocItem>> GetAudioTocFromCatalogue(long audioId)
		{
			return Observable.Create<IEnumerable<AudioTocItem>>(async (obs) =>
			{
			    var convertedItems = new List<AudioTocItem>();
			    var conn = CatalogueConnectionFactory.Create(CatalogueConsts.CatalogueHost, CatalogueConsts.CataloguePort);
				try
				{
				    var tocItems = await conn.GetAudioToc(audioId);
				    // An empty result is thrown inside the try, so it is logged, reported and
				    // passed to OnError in the same way as a network failure, and the connection
				    // is still disconnected.
				    convertedItems = tocItems.OrderBy(x=>x.Mp3Index).ToList();
				    if (convertedItems.Any())
				    {
				        obs.OnNext(convertedItems);
				        obs.OnCompleted();
				    }
				    else
				    {
                        throw new EmptyAudioTocException($"GetAudioTocFromCatalogue audio to list is empty for audio {audioId}");
                    }
                }
				catch (Exception e)
				{
				    var message = $"Unable to retrive Audio TOC from server for audio {audioId}";
                    _logService.Warning(Tag, message);
                    _logService.Report(e, "message", message);
                    obs.OnError(e);
				}
				finally
				{
					conn.Disconnect();
				}

				return System.Reactive.Disposables.Disposable.Empty;
			});
		}

		/// <summary>
		/// Fetches voices synchronously, stamps each DTO with the current local time, and keeps
		/// only voices that are unlimited or whose AudioId is -1. The connection is already closed
		/// before the deferred Select and Where run, so enumeration reads only the fetched array.
		/// </summary>
		public IEnumerable<AudioContentDto> ListAllAvailableAudio(long documentId)
	    {
	        var conn = CatalogueConnectionFactory.Create(CatalogueConsts.CatalogueHost, CatalogueConsts.CataloguePort);
	        Core.Comm.Packets.Responses.Catalogue.New.AvailableAudioData[] availableVoiceses;
            try
            {
                availableVoiceses = conn.ListAvailableVoices(documentId);
            }
            finally
            {
	            conn.Disconnect();
            }

            return
                availableVoiceses
                .Select(voice=> new AudioContentDto
                {
                    AudioId = voice.AudioId,
                    EbookId = documentId,
                    LectorName = voice.LectorName,
                    IsArtificial = voice.IsArtificial,
                    NeedsGeneration = voice.NeedsGeneration,
                    IsUnlimited = voice.IsUnlimited,
                    LastUpdateCheckDateTime = DateTime.Now,
                    WaitingForAudioGeneration = voice.WaitingForAudioGeneration
                })
                .Where(voice => voice.IsUnlimited || voice.AudioId == -1);
        }

		/// <summary>
		/// DownloadAudioItem is called when this method runs, not on subscription. The TOC is
		/// stored next, and the version info is then looked up by AudioId, not EbookId.
		/// </summary>
		public IObservable<IVersionInfo> DownloadAudioDocument(AudioContentDto audioContent)
		{
			IObservable<IVersionInfo> result = new DownloadHandler()
				.DownloadAudioItem(audioContent.AudioId)
				.ToObservable()
				.SelectMany(_ => RetrieveAndStoreAudioToc(audioContent.AudioId, audioContent.EbookId))
				.Select(_=> _versionInfoRepository.GetByDocumentId(audioContent.AudioId));
			return result;
		}

		/// <summary>
		/// Checks in order: a stored mapping is read locally; otherwise an ebookId that differs
		/// from audioId triggers a mapping download; otherwise artificial voices finish without
		/// saving; otherwise the catalogue TOC is saved with the last flag true. For example,
		/// audioId 5 with ebookId 7 and no stored mapping takes the download path, while audioId 5
		/// with ebookId 5 falls through.
		/// </summary>
		public IObservable<Unit> RetrieveAndStoreAudioToc(long audioId, long? ebookId = null)
		{
			var audio = _versionInfoRepository.GetByDocumentId(audioId);
			if (audio.AudioMappingIsStored)
			{
				var audioToc = ((AudioMeta)audio.OpenAudioMapping()).Toc.ToList();
				return _audioTocService.SaveMeta(audioId, audioToc, ebookId, false);
			}
			if (ebookId.HasValue && audioId != ebookId.Value)
			{
				return DownloadMappingFile(audio).SelectMany(_ =>
				{
					var audioToc = ((AudioMeta)audio.OpenAudioMapping()).Toc.ToList();
					return _audioTocService.SaveMeta(audioId, audioToc, ebookId, false);
				});
			}
			if (audio.IsArtificialVoice)
			{
				return Observable.Return(Unit.Default);
			}

			return GetAudioTocFromCatalogue(audioId).SelectMany(audioToc => _audioTocService.SaveMeta(audioId, audioToc, ebookId, true));
		}

		public IObservable<GenerteTtsResult> SendGenerateTtsRequest(long ebookId)
		{
			return Observable.Create<GenerteTtsResult>(obs =>
			{
				var conn = CatalogueConnectionFactory.Create(CatalogueConsts.CatalogueHost, CatalogueConsts.CataloguePort);
				try
				{
					var result = conn.GenerateTtsRequest(ebookId);
					// Any status other than ReadyToDownload maps to InProgress rather than an error; OnError
					// is used only for exceptions.
					var genTtsResult = result == Core.Comm.Packets.Responses.Catalogue.New.GetTtsResultStatuses.ReadyToDownload
						? GenerteTtsResult.IsReadyToDownload
						: GenerteTtsResult.InProgress;
					obs.OnNext(genTtsResult);
					obs.OnCompleted();
				}
				catch (Exception e)
				{
					_logService.Warning(Tag, $"Unable to retrive Audio TOC from server {e}");
					obs.OnError(e);
				}
				finally
				{
					conn.Disconnect();
				}

				return System.Reactive.Disposables.Disposable.Empty;
			});
		}
	}
}
