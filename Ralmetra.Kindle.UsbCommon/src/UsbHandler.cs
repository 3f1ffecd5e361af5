/*
 * Base class that turns a subclass's device search (FindPath) into detect and disconnect events
 * plus a KindleDetectResult. A found device with a valid Pid is accepted at once. Otherwise, when
 * manual entry is on, AskForKindleId subscribers are asked for a serial while AttachingKindle
 * marks the wait, and a second detection during that wait is refused. CurrentKindle holds the
 * accepted device. A failed detection disposes it and raises the disconnect event through the
 * dispatcher's UI thread.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Ralmetra.Kindle.UsbCommon.Events;
using Ralmetra.Kindle.UsbCommon.Extensions;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Kindle.UsbCommon
{
	public abstract class UsbHandler : IUsbHandler
	{
		#region Events

		public event KindleDetectedEventHandler OnKindleDetected;
		public event KindleDetectedEventHandler OnKindleDisconnected;
		public event KindleDetectedEventHandler OnKindleStopAttatching;

		#endregion

		#region Constructor

		public UsbHandler(IUIDispatcher dispatcher)
		{
			Dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
		}

		#endregion

		#region IUsbHandler

		public abstract void StartWatch();

		public abstract void StopWatch();

		/// <summary>
		/// With several subscribers, the result of the last one is used, as with any multicast
		/// delegate.
		/// </summary>
		public event Func<IMountedDevice, Task<string>> AskForKindleId;

		public void SetIsAskForId(bool isAskForId)
		{
			// Read on each TryDetectKindle call. When false, a device without a valid Pid is never
			// asked about and is reported as ManualIdNotProvided.
			isAskForManualIdEntry = isAskForId;
		}

		public async Task<Option<KindleDetectResult>> TryDetectKindle(bool cancelFireSync = false, bool useFastDetect = false)
		{
			this.LogTrace($"Trying to detect Kindle, cancelFireSync={cancelFireSync}");

			// FindPath yields either a device or a status explaining why none was found.
			return await (await FindPath(useFastDetect)).MatchAsync(
				async info =>
				{
					if (KindleType.ValidateKindleId(info.Pid))
					{
						return HandleKindleDetected(info, cancelFireSync).Some();
					}

					try
					{
						Option<string> serialId = Option.None<string>();

						if (isAskForManualIdEntry)
						{
							// AttachingKindle is Some only while a user answer is awaited. A
							// concurrent call therefore returns AnotherDetectionInProgress with no
							// device.
							if (AttachingKindle.HasValue)
							{
								this.LogTrace($"Already waiting for user to provide serial id.");
								return new KindleDetectResult(null, KindleDetectStatus.AnotherDetectionInProgress).Some();
							}
							else
							{
								// With no subscriber the ask is skipped and serialId stays None.
								// If the ask throws, AttachingKindle stays set until the catch
								// calls HandleNoKindleDeviceDetected, which clears it.
								await AskForKindleId.SomeNotNull().MatchSomeAsync(async askForKindleId =>
								{
									AttachingKindle = info.Some();
									// A null answer becomes None and is treated as no serial.
									serialId = (await askForKindleId(info)).SomeNotNull();
									AttachingKindle = Option.None<IMountedDevice>();
								});
							}
						}

						// A provided serial updates the device before it is handled as detected.
						// Without a serial, any current device is dropped and the unaccepted
						// device is returned with ManualIdNotProvided.
						return serialId.Match(
							id =>
							{
								info.UpdateUsingUserSerial(id);
								return HandleKindleDetected(info, cancelFireSync).Some();
							},
							() =>
							{
								HandleNoKindleDeviceDetected();
								return new KindleDetectResult(info, KindleDetectStatus.ManualIdNotProvided).Some();
							});
					}
					catch (Exception e)
					{
						this.LogError($"Error asking for kindle id", e);
						HandleNoKindleDeviceDetected();
						return new KindleDetectResult(null, KindleDetectStatus.NotDetected).Some();
					}
				},
				deviceStatus =>
				{
					HandleNoKindleDeviceDetected();

					// When another app holds the USB, a UsbDetectionInterrupted event is also
					// published.
					if (deviceStatus == KindleDetectStatus.AnotherAppIsReadingUsb)
					{
						UsbEvents.UsbDetectionInterrupted.Publish();
					}

					return new KindleDetectResult(null, deviceStatus).Some();
				});
		}

		#endregion

		#region Private members

		protected abstract Task<Option<IMountedDevice, KindleDetectStatus>> FindPath(bool useFastDetect);

		private KindleDetectResult HandleKindleDetected(IMountedDevice kindleInfo, bool cancelFireSync)
		{
			// Clearing AttachingKindle here ends any pending wait state.
			AttachingKindle = Option.None<IMountedDevice>();
			this.LogTrace($"{nameof(HandleKindleDetected)} {kindleInfo}");

			// When the Pid matches CurrentKindle, the old instance is kept and returned, and no
			// event fires.
			return CurrentKindle.Filter(o => o.Pid == kindleInfo.Pid).Match(
				old =>
				{
					this.LogTrace($"HandleKindleDetected given kindleInfo is the same as the old one");
					return new KindleDetectResult(old, KindleDetectStatus.Detected);
				},
				() =>
				{
					CurrentKindle = kindleInfo.Some();

					// cancelFireSync suppresses only the event. CurrentKindle is still replaced.
					if (!cancelFireSync)
					{
						Dispatcher.RunOnUIThread(TriggerDetectedEvent, new KindleEventArgs(kindleInfo));
					}

					return new KindleDetectResult(kindleInfo, KindleDetectStatus.Detected);
				});
		}

		private void HandleNoKindleDeviceDetected()
		{
			this.LogTrace($"{nameof(HandleNoKindleDeviceDetected)}");

			// The old device is disposed before the disconnect event is dispatched, so handlers
			// receive an already disposed device.
			CurrentKindle.MatchSome(old =>
			{
				old.Dispose();
				Dispatcher.RunOnUIThread(TriggerDetachedEvent, new KindleEventArgs(old));
			});

			AttachingKindle.MatchSome(a =>
			{
				// The stop-attaching event carries null state, so its handlers receive null args.
				Dispatcher.RunOnUIThread(TriggerStopAttatchingEvent, null);
			});

			// Both fields are cleared whether or not they held a device.
			AttachingKindle = Option.None<IMountedDevice>();
			CurrentKindle = Option.None<IMountedDevice>();
		}

		private void TriggerDetectedEvent(object state)
		{
			OnKindleDetected?.Invoke(this, (KindleEventArgs)state);
		}

		private void TriggerDetachedEvent(object state)
		{
			OnKindleDisconnected?.Invoke(this, (KindleEventArgs)state);
		}

		private void TriggerStopAttatchingEvent(object state)
		{
			OnKindleStopAttatching?.Invoke(this, (KindleEventArgs)state);
		}

		protected Option<IMountedDevice> AttachingKindle;
		protected bool isAskForManualIdEntry;
		protected readonly IUIDispatcher Dispatcher;

		/// <summary>
		/// The last accepted device. It is replaced when a different Pid is detected and cleared
		/// when detection fails.
		/// </summary>
		protected Option<IMountedDevice> CurrentKindle;
		#endregion

		public virtual void Dispose()
		{
			// Only the current device is disposed. AttachingKindle and the event subscriptions are
			// left as they are.
			CurrentKindle.MatchSome(kindle =>
			{
				kindle.Dispose();
			});
		}
	}
}
