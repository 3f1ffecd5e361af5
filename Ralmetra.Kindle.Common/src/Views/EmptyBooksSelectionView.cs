/*
 * Builds and shows a fixed-size 800×600 window that tells the user to pick books, with a link into
 * the Kindle catalogue at the given base address and a Next button. Show lays out a vertical panel
 * of image, header and two description labels over a full-size background image, and puts a grey
 * button bar at its bottom. A left click on Next closes the window and then raises OnNextClicked,
 * so whoever subscribes decides what comes next.
 */
namespace Ralmetra.Kindle.Common.Views
{
    using System;
    using Helpers;
    using Reporting.Model.Data;
    using Ralmetra.Kindle.Resources;
    using Widgets;
    using Xwt;
    using Xwt.Drawing;

    public class EmptyBooksSelectionView : ViewBase
    {
        public EmptyBooksSelectionView(Image favIcon) : base(favIcon)
        {
        }

        public event Action OnOptionChanged;

        public event Action OnNextClicked;

        /// <summary>
        /// baseAddress is used only to build the catalogue link's URL. Each call creates a new
        /// Window and assigns it to the inherited Window property.
        /// </summary>
        public void Show(string baseAddress)
        {
            Window = new Window
            {
                Title = TextResources.CommonWindowTitle,
                Width = 800,
                Height = 600,
                Icon = favIcon,
                Resizable = false,
                Padding = new WidgetSpacing()
            };

            VBox mainPanel = new VBox
            {
                MinWidth = 800,
                MinHeight = 600
            };

            var imgLeft = new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("books.png")))
            {
                Margin = new WidgetSpacing(0, 50, 0, 0),
                HorizontalPlacement = WidgetPlacement.Center
            };
            mainPanel.PackStart(imgLeft);

            var leftHeaderLabel = new Label
            {
                Margin = new WidgetSpacing(0, 50, 0, 25),
                Text = TextResources.SelectBooks,
                HorizontalPlacement = WidgetPlacement.Center,
                VerticalPlacement = WidgetPlacement.Center,
                Font = Resources.FontMontserrat24,
                TextColor = Resources.DarkGreyColor
            };

            // On macOS the 24-point header gets an explicit minimum height of 45.
            if (IsMac)
            {
                leftHeaderLabel.MinHeight = 45;
            }

            mainPanel.PackStart(leftHeaderLabel);

            var descriptionLabel1 = new Label
            {
                Margin = new WidgetSpacing(0, 0, 0, 10),
                Text = TextResources.SelectBooksText1,
                HorizontalPlacement = WidgetPlacement.Center,
                VerticalPlacement = WidgetPlacement.Center,
                Font = Resources.FontArial18,
                TextColor = Resources.GreyColor
            };

            mainPanel.PackStart(descriptionLabel1);

            var descriptionLabel2 = new Label
            {
                Text = TextResources.SelectBooksText2,
                HorizontalPlacement = WidgetPlacement.Center,
                VerticalPlacement = WidgetPlacement.Center,
                Font = Resources.FontArial18,
                TextColor = Resources.GreyColor
            };

            mainPanel.PackStart(descriptionLabel2);

            // The link is created here but packed only later, into the button bar.
            var goToRalmetra = new LinkWidget(UniversalAddressType.KindleCatalogue.ToUrl(baseAddress), IconType.Dark)
            {
                Font = Resources.FontArial16,
                Text = TextResources.GoToSite,
                TextColor = Resources.GreyColor
            };

            var buttonPanel = new HBox()
            {
                MinHeight = 96,
                BackgroundColor = Resources.GreyWhiteColor,
                ExpandHorizontal = true,
                VerticalPlacement = WidgetPlacement.Center
            };
            // PackEnd anchors the bar to the bottom of the 600-high panel instead of stacking it
            // under the labels.
            mainPanel.PackEnd(buttonPanel);

            var nextButton = new CustomButton(null, true)
            {
                Margin = new WidgetSpacing(37, 0, 42, 0),
                Height = 48,
                Width = 173,
                Font = Resources.FontMontserrat16,
                ExpandHorizontal = false,
                ExpandVertical = false,
                Text = TextResources.Next,
                Background = Resources.GreenColor,
                FrameColor = Resources.GreenColor,
                LabelColor = Resources.WhiteColor
            };
            nextButton.Click += NextBtn_Click;

            // PackEnd fills from the right edge, so the button packed first ends up rightmost and
            // the link sits to its left.
            buttonPanel.PackEnd(nextButton.Content);
            buttonPanel.PackEnd(goToRalmetra.Content);

            Canvas mainCanvas = new Canvas
            {
                MinWidth = 800,
                MinHeight = 600
            };

            var imgBackground = new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("BG_dark.png")))
            {
                MinWidth = 800,
                MinHeight = 600,
                ExpandHorizontal = true,
                ExpandVertical = true
            };

            // Both children are anchored at 0,0; the panel, added second, overlays the background
            // image, which is 800×600 like the window.
            mainCanvas.AddChild(imgBackground, 0, 0);
            mainCanvas.AddChild(mainPanel, 0, 0);

            Window.Content = mainCanvas;
            Window.Show();

            // Reports the literal "label" through the inherited Report, not any text shown on
            // screen.
            Report("label");
        }

        private void NextBtn_Click(object sender, ButtonEventArgs e)
        {
            // Only the left pointer button counts; other buttons are ignored.
            if (e.Button == PointerButton.Left)
            {
                // The window is closed before OnNextClicked is raised, so the handler runs after
                // this view has gone.
                Close();
                OnNextClicked?.Invoke();
            }
        }
    }
}
