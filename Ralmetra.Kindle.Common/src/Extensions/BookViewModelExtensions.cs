using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Resources;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Extensions
{
    public static class BookViewModelExtensions
    {
        public static bool IsPreparing(this IReadOnlyBookViewModel book) => book.DeviceStatus == DeviceBookStatus.InPreparing;

        public static bool HasUnknownStatus(this IReadOnlyBookViewModel book) => book.DeviceStatus == DeviceBookStatus.Unknown;

        /// <summary>True when the title or the author holds the text, in any case.</summary>
        public static bool ContainsText(this IReadOnlyBookViewModel book, string text)
        {
            return book.Title.Exists(x => x.Contains(text, System.StringComparison.CurrentCultureIgnoreCase))
                || book.Author.Exists(x => x.Contains(text, System.StringComparison.CurrentCultureIgnoreCase));
        }

        public static bool IsNewAndUnselected(this IReadOnlyBookViewModel book) => book.DeviceStatus == DeviceBookStatus.New && !book.IsSelected;

        /// <summary>Badge text of the status on a cover; empty for a status that has no badge.</summary>
        public static string ToStatusText(this DeviceBookStatus status)
        {
            switch (status)
            {
                case DeviceBookStatus.New: return TextResources.DeviceBookStatusNew;
                case DeviceBookStatus.InPreparing: return TextResources.DeviceBookStatusInPreparing;
                case DeviceBookStatus.LoadedOnDevice: return TextResources.DeviceBookStatusLoadedOnDevice;
                case DeviceBookStatus.RemovedFromDevice: return TextResources.DeviceBookStatusRemovedFromDevice;
                default: return string.Empty;
            }
        }

        public static Color ToTextColor(this DeviceBookStatus status) =>
            status == DeviceBookStatus.New || status == DeviceBookStatus.InPreparing ? Resources.DarkGreyColor : Resources.WhiteColor;

        public static Color ToBackgroundColor(this DeviceBookStatus status)
        {
            switch (status)
            {
                case DeviceBookStatus.New: return Resources.YellowColor;
                case DeviceBookStatus.InPreparing: return Resources.LightGreyColor;
                case DeviceBookStatus.LoadedOnDevice: return Resources.GreenColor;
                case DeviceBookStatus.RemovedFromDevice: return Resources.RedColor;
                default: return Resources.WhiteColor;
            }
        }
    }
}
