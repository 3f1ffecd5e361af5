/*
 * Shows the sign-in window and signs in through ISyncManager when the user clicks the login button
 * or presses Enter in either field. TryLogin validates the two fields, calls SignInAsync, and on
 * success closes the window before raising OnLoginSucceded with the login name. Failures are
 * mapped to a message in errorLabel and passed to the inherited Error. The loading flag, set and
 * cleared through ShowLoading, swaps the login button for a spinner button and keeps a second
 * attempt from starting while one is running. Dispose drops event subscribers and closes the
 * window.
 */
namespace Ralmetra.Kindle.Common.Views
{
    using System;
    using System.Net;
    using System.Net.Http;
    using Core.Comm.Exceptions;
    using Exceptions;
    using Helpers;
    using Reporting.Model.Data;
    using Ralmetra.Kindle.Resources;
    using Sync;
    using Widgets;
    using Xwt;
    using Xwt.Drawing;

    public class LoginView : ViewBase
    {
        private readonly ISyncManager sync;
        /// <summary>
        /// True while a sign-in is in progress; read by TryLogin to refuse re-entry.
        /// </summary>
        private bool loading;

        #region Widgets

        private TextEntry loginTextBox;
        private PasswordEntry passwordTextBox;
        private Label errorLabel;
        private Loader btnLoader;

        /// <summary>
        /// Two buttons share one spot: loginBtnPanel is shown when idle and loadingBtnPanel, which
        /// wraps the loader, while signing in.
        /// </summary>
        private CustomButton loginBtnPanel;
        private CustomButton loadingBtnPanel;

        #endregion

        public LoginView(ISyncManager sync, Image fav) : base(fav)
        {
            this.sync = sync;
        }

        /// <summary>
        /// Builds a new 800×600 window on each call; baseAddress only builds the password-recovery
        /// and registration link URLs.
        /// </summary>
        public void ShowLoginWindow(string baseAddress)
        {
            Window = new Window
            {
                Title = TextResources.LoginWindowTitle,
                Width = 800,
                Height = 600,
                Icon = favIcon,
                Resizable = false,
                Padding = new WidgetSpacing()
            };

            VBox mainPanel = new VBox
            {
                MinWidth = 370,
                MinHeight = 500
            };

            var headerLabel = new Label
            {
                Margin = new WidgetSpacing(0, 0, 0, 0),
                Text = TextResources.LoginHeader,
                HorizontalPlacement = WidgetPlacement.Center,
                Font = Resources.FontMontserrat36,
                TextColor = Resources.WhiteColor
            };

            if (IsMac)
            {
                headerLabel.HeightRequest = 80;
                headerLabel.MinHeight = 80;
            }
            
            mainPanel.PackStart(headerLabel);

            // Margins and heights differ by platform: macOS uses its own spacing and no minimum
            // height, while other platforms get a 60-pixel minimum height.
            loginTextBox = new TextEntry
            {
                PlaceholderText = TextResources.LoginLabel,
                Margin = IsMac ? new WidgetSpacing(0, 30, 0, 10) : new WidgetSpacing(0, 50, 0, 0),
                Font = Resources.FontArial14,
                MinWidth = 369,
                VerticalPlacement = WidgetPlacement.Center
            };

            if (!IsMac)
            {
                loginTextBox.MinHeight = 60;
            }

            loginTextBox.KeyReleased += TextBox_KeyReleased;
            mainPanel.PackStart(loginTextBox);

            passwordTextBox = new PasswordEntry
            {
                PlaceholderText = TextResources.Password,
                Margin = IsMac ? new WidgetSpacing(0, 34, 0, 15) : new WidgetSpacing(0, 24, 0, 0),
                Font = Resources.FontArial14,
                MinWidth = 369,
                VerticalPlacement = WidgetPlacement.Center
            };

            if (!IsMac)
            {
                passwordTextBox.MinHeight = 60;
            }

            passwordTextBox.KeyReleased += TextBox_KeyReleased;
            mainPanel.PackStart(passwordTextBox);

            var passwordRecoveryWidget = new LinkWidget(UniversalAddressType.ForgetPassword.ToUrl(baseAddress), IconType.Light)
            {
                Text = TextResources.PasswordRecovery,
                Font = Resources.FontArial14,
                TextColor = Resources.WhiteColor,
                HorizontalPlacement = WidgetPlacement.End
            };
            mainPanel.PackStart(passwordRecoveryWidget.Content);

            // Starts empty and hidden; TryLogin fills it and makes it visible on any failure.
            errorLabel = new Label
            {
                Margin = new WidgetSpacing(20, 5, 20, 0),
                Text = "",
                TextColor = Resources.RedColor,
                Visible = false
            };

            mainPanel.PackStart(errorLabel);

            // The loader is visible but inactive until ShowLoading(true) starts it.
            btnLoader = new Loader
            {
                IsActive = false, 
                Visible = true
            };

            loginBtnPanel = new CustomButton(null, true)
            {
                Text = TextResources.Login,
                MarginTop = 32,
                MarginBottom = 18
            };
            loginBtnPanel.Click += Login_Clicked;
            
            mainPanel.PackStart(loginBtnPanel.Content);

            loadingBtnPanel = new CustomButton(btnLoader.Content, false)
            {
                MarginTop = 32,
                MarginBottom = 18,
                Visible = false
            };

            mainPanel.PackStart(loadingBtnPanel.Content);

            var registerAccountWidget = new LinkWidget(UniversalAddressType.AccountRegister.ToUrl(baseAddress), IconType.Light)
            {
                Text = TextResources.DontHaveAccount + " " + TextResources.Register,
                Font = Resources.FontArial16,
                TextColor = Resources.WhiteColor,
                HorizontalPlacement = WidgetPlacement.Center
            };
            mainPanel.PackStart(registerAccountWidget.Content);

            Canvas mainCanvas = new Canvas
            {
                MinWidth = 800,
                MinHeight = 600
            };

            var imgBackground = new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("BG.png")))
            {
                MinWidth = 800,
                MinHeight = 600,
                ExpandHorizontal = true,
                ExpandVertical = true
            };

            mainCanvas.AddChild(imgBackground, 0, 0);
            // The 370-wide panel is offset 215 pixels: (800 − 370) / 2 = 215, which centres it
            // horizontally in the 800-wide window.
            mainCanvas.AddChild(mainPanel, 215, 80);

            Window.Content = mainCanvas;
            Window.Show();
            // Focus is set only after Show, so the login field is ready for typing when the window
            // appears.
            loginTextBox.SetFocus();
            Report("label");
        }

        /// <summary>
        /// Shared by both entry fields: Return or keypad Enter starts a sign-in, and every key
        /// release is recorded through MarkInteraction.
        /// </summary>
        private void TextBox_KeyReleased(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.NumPadEnter)
            {
                TryLogin();
            }

            MarkInteraction();
        }

        public event Action<LoginView, string> OnLoginSucceded;


        /// <summary>
        /// Keeps the flag, the two buttons and the spinner in step: exactly one of the two buttons
        /// is visible at a time.
        /// </summary>
        private void ShowLoading(bool isLoading)
        {
            loading = isLoading;
            loadingBtnPanel.Visible = isLoading;
            loginBtnPanel.Visible = !isLoading;
            btnLoader.IsActive = isLoading;
        }

        /// <summary>
        /// Only a left click signs in, but any click on the button is recorded as an interaction.
        /// </summary>
        private void Login_Clicked(object sender, ButtonEventArgs e)
        {
            if (e.Button == PointerButton.Left)
            {
                TryLogin();
            }

            MarkInteraction();
        }

        /// <summary>
        /// async void: exceptions are handled inside, since nothing can await this call. A repeated
        /// Enter or click while loading is ignored.
        /// </summary>
        private async void TryLogin()
        {
            if (loading)
            {
                return;
            }

            try
            {
                // Loading is switched on before validation, so the finally block switches it off
                // again on every path, including the early return for empty fields.
                ShowLoading(true);
                errorLabel.Visible = false;

                // Whitespace-only input counts as empty; no request is sent and only the prompt is
                // shown.
                if (string.IsNullOrWhiteSpace(loginTextBox.Text) || string.IsNullOrWhiteSpace(passwordTextBox.Password))
                {
                    errorLabel.Text = TextResources.EnterLoginPassword;
                    errorLabel.Visible = true;
                    return;
                }

                await sync.SignInAsync(loginTextBox.Text, passwordTextBox.Password);
                // The window is closed before the event is raised, and the login text passed on is
                // the raw entry value.
                Window.Close();
                OnLoginSucceded?.Invoke(this, loginTextBox.Text);
            }
            catch (ProtocolException protocolException)
            {
                // A wrong-password protocol error gets the credentials message; any other protocol
                // error shows the generic unknown-error text.
                if (protocolException.Error == Core.Comm.Enums.Errors.ERR_WRONG_PASS)
                {
                    errorLabel.Text = TextResources.WrongLoginOrPass;
                }
                else
                {
                    errorLabel.Text = TextResources.UnknownError;
                }

                errorLabel.Visible = true;
                Error(protocolException);
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                // An HTTP failure whose message contains "403" is treated as bad credentials;
                // every other web or HTTP failure is reported as no connection to the server.
                if (ex is HttpRequestException httpEx && httpEx.Message.Contains("403"))
                {
                    errorLabel.Text = TextResources.WrongLoginOrPass;
                }
                else
                {
                    errorLabel.Text = TextResources.CantConnectToServer;
                }

                errorLabel.Visible = true;
                Error(ex);
            }
            catch (Exception ex)
            {
                // The empty-message check runs first, so even an EmptyResolverResponseException
                // without a message shows the unknown-error text; otherwise the exception's own
                // message is shown to the user.
                if (string.IsNullOrEmpty(ex.Message))
                {
                    errorLabel.Text = TextResources.UnknownError;
                }
                else if (ex is EmptyResolverResponseException)
                {
                errorLabel.Text = TextResources.WrongLoginOrPass;
                }
                else
                {
                    errorLabel.Text = ex.Message;
                }

                errorLabel.Visible = true;
                Error(ex);
            }
            finally
            {
                ShowLoading(false);
            }
        }

        /// <summary>
        /// Clears all OnLoginSucceded subscribers so they are no longer referenced, then closes and
        /// disposes the window if one was built and sets the property to null so it is not disposed
        /// again.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            OnLoginSucceded = null;
            if (Window != null)
            {
                Window.Close();
                Window.Dispose();
                Window = null;
            }
        }
    }
}
