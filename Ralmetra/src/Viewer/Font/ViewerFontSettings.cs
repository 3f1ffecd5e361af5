using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using IContainer = Ralmetra.Mobile.IoC.IContainer;

namespace Ralmetra.Viewer.Font
{
    /// <summary>
    /// The reader's chosen font, kept as its family name in the reader settings: a stored name that
    /// matches no known font gives the default font.
    /// </summary>
    public class ViewerFontSettings : IViewerFontSettings
    {
        private readonly IRealmFactory _realmFactory;
        private readonly IViewerFontRepository _fontRepository;

        public ViewerFontSettings(IContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            _realmFactory = container.Resolve<IRealmFactory>();
            _fontRepository = container.Resolve<IViewerFontRepository>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ViewerFont CurrentFont
        {
            get
            {
                var fontName = _realmFactory.UseRepository<ISettingsRepository, string>(r => r.Reader.FontName);
                return _fontRepository.GetFonts().FirstOrDefault(font => font.FamilyName == fontName) ?? ViewerFont.Default;
            }
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));

                _realmFactory.UseRepository<ISettingsRepository>(r => r.Reader.UpdateFont(value.FamilyName));
                RaisePropertyChanged();
            }
        }

        private void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
