using System.Globalization;
using Optional;
using Prism.Mvvm;

namespace Ralmetra.ReaderSettings
{
    /// <summary>
    /// One value of a reader settings list and whether it is the chosen one.
    /// </summary>
    public class SettingsListViewItem<T> : BindableBase
    {
        private bool _isSelected;

        public SettingsListViewItem(T value)
        {
            Value = value;
        }

        public T Value { get; }

        /// <summary>
        /// The value as the main reader settings show it.
        /// </summary>
        public string Text => Value is Option<double> lineSpacing
            ? MainReaderSettingsViewModel.LineSpacingText(lineSpacing)
            : Convert.ToString(Value, CultureInfo.CurrentCulture);

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }
    }
}
