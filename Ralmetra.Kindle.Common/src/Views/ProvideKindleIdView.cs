/*
 * Asks the user to type a device ID and hands back a normalized value through OnIdProvided. Show
 * builds a window with a prompt, a text entry, a hidden error label, a help text and Save and
 * Cancel buttons, then focuses the entry. Pressing Return or keypad Enter in the entry, or
 * left-clicking Save, runs SaveId. SaveId strips spaces, checks the characters and length,
 * upper-cases the result, raises OnIdProvided, then closes the window and disposes the view.
 * OnClosed is forwarded from the window's Closed event, not raised by the buttons.
 */
using System;
using System.Text.RegularExpressions;
using Ralmetra.Kindle.Common.Db;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.Resources;
using Ralmetra.Kindle.UsbCommon;
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Views
{
    public class ProvideKindleIdView : ViewBase
    {
        public event Action<string> OnIdProvided;
        public event Action OnClosed;

        /// <summary>
        /// Both fields are created by Show and read by SaveId, so SaveId must not run before Show.
        /// </summary>
        Xwt.TextEntry idTextBox;
        Xwt.Label errorLabel;

        public ProvideKindleIdView(Image favIcon) : base(favIcon)
        {
        }

        public void Show()
        {
            this.Window = new Window()
            {
                Title = TextResources.CommonWindowTitle,
                Width = 600,
                Height = 400,
                Icon = this.favIcon,
                Resizable = false,
                Padding = new WidgetSpacing()
            };

            this.Window.Closed += (s, e) =>
            {
                OnClosed?.Invoke();
            };

            var mainVBox = new VBox() { MinWidth = 600, MinHeight = 400 };

            mainVBox.PackStart(new Label()
            {
                Margin = new WidgetSpacing(80, 46, 80, 0),
                Text = TextResources.ProvideKindleId,
                HorizontalPlacement = WidgetPlacement.Center,
                VerticalPlacement = WidgetPlacement.Center,
                Font = Resources.FontArial16,
                TextColor = Resources.GreyColor,
                Wrap = WrapMode.Word
            });

            this.idTextBox = new TextEntry()
            {
                Margin = new WidgetSpacing(40, 50, 40, 0),
                Font = Resources.FontArial14,
                MinWidth = 300,
                MinHeight = 60,
                VerticalPlacement = WidgetPlacement.Center
            };

            this.idTextBox.KeyReleased += TextBox_KeyReleased;

            mainVBox.PackStart(this.idTextBox);

            // Starts hidden with empty text. SaveId makes it visible with either a format message
            // or a length message.
            this.errorLabel = new Label()
            {
                Margin = new WidgetSpacing(40, 5, 20, 0),
                Text = "",
                TextColor = Resources.RedColor,
                Font = Resources.FontArial14,
                Visible = false
            };

            mainVBox.PackStart(this.errorLabel);

            mainVBox.PackStart(new Label()
            {
                Margin = new WidgetSpacing(60, 20, 60, 20),
                Text = TextResources.ProvideKindleIdHowTo,
                HorizontalPlacement = WidgetPlacement.Center,
                VerticalPlacement = WidgetPlacement.Center,
                Font = Resources.FontArial14,
                TextColor = Resources.GreyColor,
                Wrap = WrapMode.Word
            });

            var butBox = new HBox()
            {
                Margin = new WidgetSpacing(60, 0, 60, 0),
            };

            var okButton = new CustomButton(showLabel: true)
            {
                Text = TextResources.Save,
                Font = Resources.FontMontserrat16,
                Width = 170,
                Height = 48,
                MarginTop = 26,
                MarginBottom = 42
            };
            okButton.Click += SaveBtn_Click;
            butBox.PackStart(okButton.Content);

            var cancelButton = new CustomButton(showLabel: true)
            {
                Text = TextResources.Cancel,
                Font = Resources.FontMontserrat16,
                Width = 170,
                Height = 48,
                MarginTop = 26,
                MarginBottom = 42
            };
            cancelButton.Click += CancelBtn_Click;
            // Save is packed at the start and Cancel at the end, so the two sit at opposite sides
            // of the row.
            butBox.PackEnd(cancelButton.Content);

            mainVBox.PackEnd(butBox);

            this.Window.Content = mainVBox;
            this.Window.Show();
            this.idTextBox.SetFocus();
            Report("label");
        }

        private void TextBox_KeyReleased(object sender, KeyEventArgs e)
        {
            // The ID is checked only on Enter. Any other key just marks the interaction.
            if (e.Key == Key.Return || e.Key == Key.NumPadEnter)
            {
                SaveId();
            }
            MarkInteraction();
        }

        private void SaveBtn_Click(object sender, ButtonEventArgs e)
        {
            if (e.Button == PointerButton.Left)
            {
                SaveId();
            }
        }

        private void SaveId()
        {
            // Hides any earlier error so that only the result of this attempt is shown.
            this.errorLabel.Visible = false;
            // Spaces anywhere are removed before the checks. For example, "ab 12 cd" becomes
            // "ab12cd".
            var id = this.idTextBox.Text?.Replace(" ", "");

            // Accepts letters and digits only. The pattern also matches an empty string, which
            // then fails the length check below.
            Regex rx = new Regex("^[a-zA-Z0-9]*$");

            if (!rx.IsMatch(id))
            {
                this.errorLabel.Visible = true;
                this.errorLabel.Text = TextResources.KindleIdFormatWrong;
                return;
            }

            // The length is measured after the spaces are removed and compared with
            // UsbConstants.ExpectedKindleIdLength.
            if (id.Length != UsbConstants.ExpectedKindleIdLength)
            {
                this.errorLabel.Visible = true;
                this.errorLabel.Text = TextResources.KindleIdLengthWrong;
                return;
            }

            // Upper-casing happens only after validation, so subscribers always receive upper-case
            // letters and digits.
            id = id.ToUpper();

            // The event is raised before the window closes and before the view is disposed.
            OnIdProvided?.Invoke(id);
            this.Window.Close();
            Dispose();
        }

        private void CancelBtn_Click(object sender, ButtonEventArgs e)
        {
            // Cancel raises no event of its own.
            if (e.Button == PointerButton.Left)
            {
                this.Window.Close();
                Dispose();
            }
        }
    }
}
