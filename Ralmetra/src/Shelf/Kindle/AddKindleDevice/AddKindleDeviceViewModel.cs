/*
 * Stores one Kindle device's info and, when the add command runs, publishes the click, sends that
 * info to ActivateDeviceRequestStream and then completes the stream. SetKindleDeviceInfo must run
 * first, or the command throws.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Optional;
using Prism.Commands;
using Ralmetra.Mobile.Kindle;

namespace Ralmetra.Shelf.Kindle.AddKindleDevice
{
    public class AddKindleDeviceViewModel : IAddKindleDeviceViewModel
    {
        private Option<IKindleDeviceInfo> _kindleDeviceInfo;
        private readonly ISubject<IKindleDeviceInfo> _activateDeviceRequestStream = new Subject<IKindleDeviceInfo>();

        public AddKindleDeviceViewModel()
        {
            AddDeviceCommand = new DelegateCommand<IActionButtonInfo>(AddDevice);
        }

        public ICommand AddDeviceCommand { get; }

        /// <summary>
        /// AsObservable stops subscribers from pushing values or completion into the subject.
        /// </summary>
        public IObservable<IKindleDeviceInfo> ActivateDeviceRequestStream => _activateDeviceRequestStream.AsObservable();

        public void SetKindleDeviceInfo(IKindleDeviceInfo kindleDeviceInfo)
        {
            if (kindleDeviceInfo == null)
            {
                throw new ArgumentNullException(nameof(kindleDeviceInfo));
            }
            _kindleDeviceInfo = kindleDeviceInfo.Some();
        }

        private void AddDevice(IActionButtonInfo actionButtonInfo)
        {
            // This runs before the device check, so the click is published even when the command
            // then throws.
            actionButtonInfo.PublishClickedEvent();
            _kindleDeviceInfo.Match(
                deviceInfo =>
                {
                    _activateDeviceRequestStream.OnNext(deviceInfo);
                    // After completion, later executions still publish clicks, but the subject
                    // drops any further OnNext calls.
                    _activateDeviceRequestStream.OnCompleted();
                },
                () => { throw new InvalidOperationException("_kindleDeviceInfo is not set"); });
        }
    }
}
