using System;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.Resources;
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Views
{
    public class AboutView : ViewBase
    {
        private const int DefaultWindowHeight = 400;
        
        private const int DefaultWindowWidth = 600;
        
        private const int UpdateButtonWidth = 300;
        
        private const int UpdateButtonHeight = 48;
        
        private const int UpdateButtonMarginTop = 26;
        
        private const int UpdateButtonMarginBottom = 42;

        /// <summary>
        /// Raised only for a left-button click on the update button; the view itself makes no
        /// change to the window.
        /// </summary>
        public event Action UpdateBtnClick;

        public AboutView(Image favIcon) : base(favIcon)
        {
        }

        /// <summary>
        /// The country check is queried once, and the same flag drives the window title and every
        /// section, so they always agree. Window must be assigned before InitContainer runs,
        /// because the update section resizes it.
        /// </summary>
        public void Show(ICountryService countryService)
        {
            if (countryService == null)
            {
                throw new ArgumentNullException(nameof(countryService));
            }

            var isCountryChosen = countryService.IsCountryChosen();
            Window = CreateWindow(isCountryChosen);

            var container = InitContainer(isCountryChosen);
            Window.Content = container;
            Window.Show();
            Report("label");
        }

        /// <summary>
        /// Width and height start at the 600 by 400 defaults; InitUpdateSection may reduce the
        /// height afterwards.
        /// </summary>
        private Window CreateWindow(bool isCountryChosen)
        {
            var window = new Window
            {
                Title = isCountryChosen ? TextResources.CommonWindowTitle : TextResources.NeutralCommonWindowTitle,
                Width = DefaultWindowWidth,
                Height = DefaultWindowHeight,
                Icon = favIcon,
                Resizable = false,
                Padding = new WidgetSpacing(0, 0, 0, 0)
            };

            return window;
        }

        /// <summary>
        /// The call order here is the visual order, since every section uses PackStart on the same
        /// box.
        /// </summary>
        private VBox InitContainer(bool isCountryChosen)
        {
            var container = new VBox
            {
                MinWidth = DefaultWindowWidth,
                MinHeight = DefaultWindowHeight,
            };

            InitVersionSection(isCountryChosen, container);
            InitUpdateSection(isCountryChosen, container);
            InitCopyrightSection(isCountryChosen, container);
            InitContactSection(isCountryChosen, container);

            return container;
        }

        /// <summary>
        /// The second line formats the app version into the text resource with string.Format, so
        /// that resource needs a {0} placeholder. Without a chosen country, this label gets 48 more
        /// bottom margin, the button's height, to keep space where the button would have been.
        /// </summary>
        private void InitVersionSection(bool isCountryChosen, VBox container)
        {
            var versionText = isCountryChosen ? TextResources.VersionText1 : TextResources.NeutralVersionText1;
            container.PackStart(CreateLabel(Resources.FontMontserrat16, new WidgetSpacing(0, 46, 0, 0), versionText, Resources.GreyColor));

            var versionText2 = isCountryChosen ? TextResources.VersionText2 : TextResources.NeutralVersionText2;
            var versionLabel = CreateLabel(Resources.FontArial16, new WidgetSpacing(0, 5, 0, 0), string.Format(versionText2, AppResources.Version), Resources.GreyColor);

            container.PackStart(versionLabel);

            if (!isCountryChosen)
            {
                versionLabel.MarginBottom += UpdateButtonHeight;
            }
        }

        /// <summary>
        /// Without a chosen country, no button is built, and the window height and container
        /// minimum height both drop by 48 + 42 = 90, so 400 becomes 310. This reads Window, so it
        /// must run after Show has assigned it.
        /// </summary>
        private void InitUpdateSection(bool isCountryChosen, VBox container)
        {
            if (!isCountryChosen)
            {
                var marginTop = UpdateButtonHeight + UpdateButtonMarginBottom;
                Window.Height -= marginTop;
                container.MinHeight -= marginTop;
                return;
            }

            var button = new CustomButton(null, true)
            {
                Text = TextResources.CheckForUpdate,
                Font = Resources.FontMontserrat16,
                Width = UpdateButtonWidth,
                Height = UpdateButtonHeight,
                MarginTop = UpdateButtonMarginTop,
                MarginBottom = UpdateButtonMarginBottom
            };

            button.Click += CheckUpdateBtn_Click;
            
            container.PackStart(button.Content);
        }

        /// <summary>
        /// The first line formats the current year from DateTime.Now into its resource; the second
        /// line uses the same text in both modes.
        /// </summary>
        private static void InitCopyrightSection(bool isCountryChosen, VBox container)
        {
            var copyrightText = isCountryChosen ? TextResources.CopyrightText1 : TextResources.NeutralCopyrightText1;
            container.PackStart(CreateLabel(Resources.FontArial14, new WidgetSpacing(), string.Format(copyrightText, DateTime.Now.Year), Resources.GreyColor));
            container.PackStart(CreateLabel(Resources.FontArial14, new WidgetSpacing(0, 8, 0, 20), TextResources.CopyrightText2, Resources.GreyColor));
        }

        /// <summary>
        /// Only the link caption changes with the country flag; the link target and icon are fixed.
        /// </summary>
        private static void InitContactSection(bool isCountryChosen, VBox container)
        {
            var contactSection = new LinkWidget("https://support.example", IconType.Dark)
            {
                Text = isCountryChosen ? TextResources.ContactWithUs : TextResources.NeutralContactWithUs,
                TextColor = Resources.GreyColor,
                Font = Resources.FontArial16
            };

            container.PackStart(contactSection.Content);
        }

        /// <summary>
        /// Shared label factory: every label is centred both ways and uses the given font, colour
        /// and margin.
        /// </summary>
        private static Label CreateLabel(Font font, WidgetSpacing margin, string text, Color textColor)
        {
            return new Label
            {
                Margin = margin,
                Text = text,
                HorizontalPlacement = WidgetPlacement.Center,
                VerticalPlacement = WidgetPlacement.Center,
                Font = font,
                TextColor = textColor
            };
        }

        /// <summary>
        /// Clicks with other pointer buttons are ignored.
        /// </summary>
        private void CheckUpdateBtn_Click(object sender, ButtonEventArgs e)
        {
            if(e.Button == PointerButton.Left)
            {
                UpdateBtnClick?.Invoke();
            }
        } 
    }
}
