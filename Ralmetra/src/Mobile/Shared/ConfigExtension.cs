/*
 * Adapts the global Config singleton to the mobile configuration interfaces. ConfigWrapper and
 * GuiConfigWrapper forward each call to Config.Instance at the moment it is made and keep no copy
 * of the settings. The one exception is GuiSettings, which the constructor supplies instead of
 * Config. UnlimitedInfoWrapper wraps a single unlimited-state object obtained from Config.
 */
using System;
using System.Reactive;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Settings;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Configuration;

namespace Ralmetra.Mobile.Shared
{
    public class ConfigWrapper : IConfigWrapper
    {
        public ConfigWrapper(IGuiConfigWrapper guiConfigWrapper)
        {
            GuiSettings = guiConfigWrapper;
        }

        public IGuiConfigWrapper GuiSettings { get; }

        public bool CanReadUnlimited => Config.Instance.CanReadUnlimited;

        /// <summary>
        /// Builds a new wrapper on each call. A null state from Config makes the wrapper
        /// constructor throw ArgumentNullException.
        /// </summary>
        public IUnlimitedInfo GetCurrentUnlimitedState()
        {
            return new UnlimitedInfoWrapper(Config.Instance.GetCurrentUnlimitedState());
        }

        public bool IsCryptOk()
        {
            return Config.Instance.IsCryptOk();
        }

        public bool CanCryptWithCode(string code)
        {
            return Config.Instance.CanCryptWithCode(code);
        }

        public Result<bool> RestoreDeviceId(string code)
        {
            // Only this call is wrapped in Result.Do, so its outcome reaches the caller as a
            // Result<bool> rather than a bare bool.
            return Result.Do(() => Config.Instance.RestoreDeviceId(code));
        }

        public IPublicationRestoreService GetPublicationRestoreService(string code)
        {
            return Config.Instance.PublicationRestoreService(code);
        }
    }

    public class GuiConfigWrapper : IGuiConfigWrapper
    {
        public bool RestoreFromTrashWithoutPrompt
        {
            get { return Config.Instance.GuiSettings.RestoreFromTrashWithoutPrompt; }
            // The setter only assigns the value on the global GUI settings object held by
            // Config.Instance.
            set { Config.Instance.GuiSettings.RestoreFromTrashWithoutPrompt = value; }
        }
    }

    internal class UnlimitedInfoWrapper : IUnlimitedInfo
    {
        private readonly AbstractUnlimitedInfo _unlimitedInfo;

        public UnlimitedInfoWrapper(AbstractUnlimitedInfo unlimitedInfo)
        {
            if (unlimitedInfo == null)
            {
                throw new ArgumentNullException(nameof(unlimitedInfo));
            }
            _unlimitedInfo = unlimitedInfo;
        }

        public bool CanAccessAudio { get { return _unlimitedInfo.CanAccessAudio; }  }                                                     
    }
}
