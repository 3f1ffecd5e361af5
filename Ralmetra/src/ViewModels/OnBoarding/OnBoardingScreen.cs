using Microsoft.Maui.Controls;

namespace Ralmetra.ViewModels.OnBoarding
{
    /// <summary>
    /// One slide of the welcome pager: its picture, title and text.
    /// </summary>
    public class OnBoardingScreen
    {
        public OnBoardingScreen(ImageSource imageSource, string title, string information)
        {
            ImageSource = imageSource;
            Title = title;
            Information = information;
        }

        public ImageSource ImageSource { get; }

        public string Title { get; }

        public string Information { get; }
    }
}
