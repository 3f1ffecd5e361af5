/*
 * Shows the application settings window and writes each change directly to the App record of the
 * database passed to Show. Show stores the database and sizes the window by whether a user is
 * logged in. It then fills one vertical box in order: general options, sync options, the other
 * section with the country, and, for a logged-in user, a login strip at the bottom. Each checkbox
 * handler sets the matching flag on database.App, logs it, raises OnOptionChanged and, where one
 * exists, a specific event, then calls MarkInteraction. Show must run before any handler, because
 * the handlers read the stored database.
 */
using System;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.Resources;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Optional;
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Views
{
    public class OptionsView : ViewBase
    {
        private const int WindowWidth = 700;
        private const int WindowHeight = 480;
        /// <summary>
        /// Height of the login strip. The window is shrunk by this amount when no user is logged
        /// in: 480 - 96 = 384.
        /// </summary>
        private const int LoginHeight = 96;

        /// <summary>
        /// Assigned in CreateLoginBox, so it stays null when no user is logged in.
        /// </summary>
        private Label _loginLabel;
        private IKindleDatabase _database;

        public event Action OnLogoutClicked;
        public event Action OnAutoStartChanged;
        public event Action OnAutoUpdateChanged;
        public event Action OnOptionChanged;

        public OptionsView(Image favIcon) : base(favIcon)
        {
        }

        public void Show(IKindleDatabase database)
        {
            // A null database throws before any window is created, leaving the previous Window
            // untouched.
            _database = database ?? throw new ArgumentNullException(nameof(database));
            Window = CreateWindow();

            var mainVBox = new VBox { MinWidth = WindowWidth, MinHeight = WindowHeight };

            // True exactly when database.User is not null. A null User becomes an empty Option,
            // and ValueOr turns that into false.
            bool isLoggedIn = database.User.SomeNotNull()
                .Map(_ => true)
                .ValueOr(false);
            if (!isLoggedIn)
            {
                Window.Height = WindowHeight - LoginHeight;
                mainVBox.MinHeight = WindowHeight - LoginHeight;
            }

            IApplication app = database.App;
            InitGeneralOptions(app, mainVBox);
            InitSyncOptions(app, mainVBox);
            InitOtherOptions(app, mainVBox);

            // PackEnd keeps the strip at the bottom, below every section packed with PackStart.
            if (isLoggedIn)
            {
                HBox loginBox = CreateLoginBox(database.User);
                mainVBox.PackEnd(loginBox);
            }

            Window.Content = mainVBox;
            Window.Show();
            Report($"isLoggedIn={isLoggedIn}");
        }

        private void InitGeneralOptions(IApplication app, VBox containerBox)
        {
            var generalLabel = CreateHeaderLabel(
                new WidgetSpacing(left: 36, top: 32, right: 0, bottom: 16),
                TextResources.OptionsHeader);
            containerBox.PackStart(generalLabel);

            var runOnStartCheckbox = CreateCheckBox(TextResources.RunOnStart, app.IsAutoStart);
            runOnStartCheckbox.Checked += RunOnStartOption_Checked;
            containerBox.PackStart(runOnStartCheckbox.Content);

            // Mac gets no auto-update checkbox, so IsAutoUpdate cannot be changed from this window
            // there.
            if (IsMac)
                return;

            var autoUpdateCheckbox = CreateCheckBox(TextResources.AutoUpdate, app.IsAutoUpdate);
            autoUpdateCheckbox.Checked += AutoUpdateOption_Checked;
            containerBox.PackStart(autoUpdateCheckbox.Content);
        }

        private void InitSyncOptions(IApplication app, VBox containerBox)
        {
            var syncLabel = CreateHeaderLabel(
                new WidgetSpacing(left: 36, top: 0, right: 0, bottom: 16),
                TextResources.OptionsSyncHeader);
            containerBox.PackStart(syncLabel);

            var autoSyncCheckbox = CreateCheckBox(TextResources.AutoSync, app.IsAutoSync);
            autoSyncCheckbox.Checked += AutoSyncOption_Checked;
            containerBox.PackStart(autoSyncCheckbox.Content);
        }

        private void InitOtherOptions(IApplication app, VBox containerBox)
        {
            var otherLabel = CreateHeaderLabel(
                new WidgetSpacing(left: 36, top: 0, right: 0, bottom: 16),
                TextResources.OptionsOtherHeader);
            containerBox.PackStart(otherLabel);

            var countryBox = new HBox()
            {
                Margin = new WidgetSpacing(left: 36, top: 0, right: 42, bottom: 0)
            };
            Label countryLabel = CreateLabel(Resources.FontMontserrat16, TextResources.OptionsCountry, Resources.DarkGreyColor);
            countryBox.PackStart(countryLabel);

            // The value label is added only when Country has a value. Otherwise the row shows only
            // its caption.
            app.Country
                .Map(x => LocalizeCountry(x))
                .MatchSome(countryValue =>
                {
                    Label valueLabel = CreateLabel(Resources.FontArial14, countryValue, Resources.GreenColor);
                    countryBox.PackEnd(valueLabel);
                });

            containerBox.PackStart(countryBox);
        }

        /// <summary>
        /// Only Poland and Germany have texts. Any other country throws here, and the exception
        /// propagates out of Show before the window is shown.
        /// </summary>
        private string LocalizeCountry(Data.Country country)
        {
            switch (country)
            {
                case Data.Country.Poland:
                    return TextResources.OptionsPoland;
                case Data.Country.Germany:
                    return TextResources.OptionsGermany;
                default:
                    throw new ArgumentOutOfRangeException(nameof(country));
            }
        }

        private HBox CreateLoginBox(User user)
        {
            var loginHBox = new HBox
            {
                MinHeight = LoginHeight,
                BackgroundColor = Resources.GreyWhiteColor,
                ExpandHorizontal = true,
                VerticalPlacement = WidgetPlacement.Center
            };

            var userIcon = new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("user.png")))
            {
                MarginLeft = 44
            };
            loginHBox.PackStart(userIcon);

            Label loginAsLabel = CreateLabel(Resources.FontArial16, TextResources.LoggedAs, Resources.GreyColor);
            loginAsLabel.MarginLeft = 18;
            loginHBox.PackStart(loginAsLabel);

            _loginLabel = CreateLabel(Resources.FontArial16Bold, user.Login, Resources.GreyColor);
            _loginLabel.MarginLeft = 5;
            loginHBox.PackStart(_loginLabel);

            // Unlike the other buttons, this one sets no font or colours and keeps the
            // CustomButton defaults.
            var logoutButton = new CustomButton(showLabel: true)
            {
                Margin = new WidgetSpacing(0, 0, 42, 0),
                Height = 48,
                Width = 173,
                ExpandHorizontal = false,
                ExpandVertical = false,
                Text = TextResources.Logout
            };

            logoutButton.Click += LogoutButton_Click;
            loginHBox.PackEnd(logoutButton.Content);

            return loginHBox;
        }

        private Window CreateWindow()
        {
            return new Window
            {
                Title = TextResources.CommonWindowTitle,
                Width = WindowWidth,
                Height = WindowHeight,
                Icon = favIcon,
                Resizable = false,
                Padding = new WidgetSpacing()
            };
        }

        private Label CreateLabel(Font font, string text, Color textColor)
        {
            return new Label()
            {
                Text = text,
                Font = font,
                TextColor = textColor
            };
        }

        private Label CreateHeaderLabel(WidgetSpacing margin, string text)
        {
            var label = CreateLabel(Resources.FontMontserrat24, text, Resources.DarkGreyColor);
            label.Margin = margin;

            // On Mac, headers get a fixed height of 45.
            if (IsMac)
                label.HeightRequest = 45;

            return label;
        }

        private CustomCheckBox CreateCheckBox(string text, bool state)
        {
            // The initial state comes from the stored flag, so each checkbox opens showing the
            // current setting.
            return new CustomCheckBox(false)
            {
                Text = text,
                Margin = new WidgetSpacing(left: 36, top: 0, right: 0, bottom: 16),
                State = state
            };
        }

        /// <summary>
        /// Run-on-start raises OnAutoStartChanged only after the generic OnOptionChanged has run.
        /// </summary>
        private void RunOnStartOption_Checked(object sender, CheckboxChangesEventArgs e)
        {
            _database.App.IsAutoStart = e.State;
            this.LogTrace($"Setting autoStart={e.State}");
            OnOptionChanged?.Invoke();
            OnAutoStartChanged?.Invoke();
            MarkInteraction();
        }

        /// <summary>
        /// Auto sync has no dedicated event, so subscribers learn of the change only through
        /// OnOptionChanged.
        /// </summary>
        private void AutoSyncOption_Checked(object sender, CheckboxChangesEventArgs e)
        {
            _database.App.IsAutoSync = e.State;
            this.LogTrace($"Setting autoSync={e.State}");
            OnOptionChanged?.Invoke();
            MarkInteraction();
        }

        private void AutoUpdateOption_Checked(object sender, CheckboxChangesEventArgs e)
        {
            _database.App.IsAutoUpdate = e.State;
            this.LogTrace($"Setting autoUpdate={e.State}");
            OnOptionChanged?.Invoke();
            OnAutoUpdateChanged?.Invoke();
            MarkInteraction();
        }

        private void LogoutButton_Click(object sender, ButtonEventArgs e)
        {
            // Logout and closing happen only for the left button. MarkInteraction runs for any
            // button.
            if (e.Button == PointerButton.Left)
            {
                OnLogoutClicked?.Invoke();
                Close();
            }

            MarkInteraction();
        }
    }
}
