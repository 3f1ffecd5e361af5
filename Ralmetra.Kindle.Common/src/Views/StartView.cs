using System;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Helpers;
using Ralmetra.Kindle.Common.Sync;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.Resources;
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Views
{
    /// <summary>
    /// The first window for a program with no user: the country is chosen first when none is
    /// known yet, then the welcome page offers logging in with a subscription or buying one.
    /// </summary>
    public class StartView : ViewBase
    {
        private ICountryService countryService;
        private IKindleDatabase db;
        private Country chosenCountry = Country.Poland;

        /// <summary>The user has a subscription and wants to log in.</summary>
        public event Action OnHaveSubscriptionClicked;

        public StartView(Image favIcon) : base(favIcon)
        {
        }

        public void Show(ICountryService countryService, IKindleDatabase db)
        {
            this.countryService = countryService ?? throw new ArgumentNullException(nameof(countryService));
            this.db = db ?? throw new ArgumentNullException(nameof(db));

            Window = new Window
            {
                Title = TextResources.NeutralCommonWindowTitle,
                Width = 800,
                Height = 600,
                Icon = favIcon,
                Resizable = false,
                Padding = new WidgetSpacing()
            };

            if (countryService.ShouldChooseCountry())
            {
                ShowCountryChoice();
            }
            else
            {
                ShowWelcome();
            }

            Window.Show();
            Report("label");
        }

        private void ShowCountryChoice()
        {
            var container = new VBox { MinWidth = 800, MinHeight = 600 };
            container.PackStart(CreateLabel(TextResources.CountryChooseHeader1, Resources.FontMontserrat24, Resources.DarkGreyColor, 60));
            container.PackStart(CreateLabel(TextResources.CountryChooseMessage1, Resources.FontArial16, Resources.GreyColor, 20));
            container.PackStart(CreateLabel(TextResources.CountryChooseHeader2, Resources.FontMontserrat24, Resources.DarkGreyColor, 20));
            container.PackStart(CreateLabel(TextResources.CountryChooseMessage2, Resources.FontArial16, Resources.GreyColor, 20));

            var countries = new HBox { HorizontalPlacement = WidgetPlacement.Center, Margin = new WidgetSpacing(0, 30, 0, 0) };
            var poland = CreateButton(TextResources.CountryChoosePolandItem, true);
            var germany = CreateButton(TextResources.CountryChooseGermanyItem, false);
            poland.Click += (s, e) => Choose(Country.Poland, poland, germany);
            germany.Click += (s, e) => Choose(Country.Germany, germany, poland);
            countries.PackStart(poland.Content);
            countries.PackStart(germany.Content);
            container.PackStart(countries);

            var next = CreateButton(TextResources.CountryChooseNextButton, true);
            next.Click += async (s, e) =>
            {
                MarkInteraction();
                try
                {
                    db.ChangeCountry(chosenCountry);
                    countryService.ChangeUiToCountry(chosenCountry);
                    await db.SaveAsync();
                    ShowWelcome();
                }
                catch (Exception ex)
                {
                    Error(ex);
                }
            };
            container.PackEnd(next.Content);

            Window.Content = container;
        }

        private void Choose(Country country, CustomButton chosen, CustomButton other)
        {
            MarkInteraction();
            chosenCountry = country;
            Highlight(chosen, true);
            Highlight(other, false);
        }

        private void ShowWelcome()
        {
            Window.Title = TextResources.CommonWindowTitle;
            var container = new VBox { MinWidth = 800, MinHeight = 600 };
            container.PackStart(CreateLabel(TextResources.WelcomeToRalmetra, Resources.FontMontserrat24, Resources.DarkGreyColor, 80));
            container.PackStart(CreateLabel(TextResources.WelcomeText1, Resources.FontArial18, Resources.GreyColor, 30));
            container.PackStart(CreateLabel(TextResources.WelcomeText2, Resources.FontArial18, Resources.GreyColor, 10));

            var haveSubscription = CreateButton(TextResources.HaveAbo, true);
            haveSubscription.Click += (s, e) =>
            {
                MarkInteraction();
                OnHaveSubscriptionClicked?.Invoke();
            };
            container.PackStart(haveSubscription.Content);

            if (!string.IsNullOrEmpty(db.App.BaseAddress))
            {
                var buySubscription = new LinkWidget(UniversalAddressType.KindleLandingPage.ToUrl(db.App.BaseAddress), IconType.Dark)
                {
                    Text = TextResources.BuyAbo
                };
                container.PackStart(buySubscription.Content);
            }

            Window.Content = container;
        }

        private static Label CreateLabel(string text, Font font, Color color, double marginTop)
        {
            return new Label
            {
                Margin = new WidgetSpacing(40, marginTop, 40, 0),
                Text = text,
                HorizontalPlacement = WidgetPlacement.Center,
                Font = font,
                TextColor = color,
                Wrap = WrapMode.Word
            };
        }

        private static CustomButton CreateButton(string text, bool highlighted)
        {
            var button = new CustomButton(null, true)
            {
                Margin = new WidgetSpacing(10, 20, 10, 20),
                Height = 48,
                Width = 220,
                Font = Resources.FontMontserrat16,
                ExpandHorizontal = false,
                ExpandVertical = false,
                Text = text
            };
            Highlight(button, highlighted);
            return button;
        }

        private static void Highlight(CustomButton button, bool highlighted)
        {
            button.Background = highlighted ? Resources.GreenColor : Resources.GreyWhiteColor;
            button.FrameColor = highlighted ? Resources.GreenColor : Resources.GreyColor;
            button.LabelColor = highlighted ? Resources.WhiteColor : Resources.DarkGreyColor;
        }
    }
}
