/*
 * Builds a checkbox from an HBox holding three images (on, off and disabled) and an optional text
 * label, exposed through Content. A left press on the panel flips State unless the checkbox is
 * disabled. Every State assignment, whether from a press or from code, swaps the visible image and
 * raises Checked with the new value. UpdateImage picks the one visible image from IsEnabled and
 * State.
 */
using System;
using Optional;
using Optional.Unsafe;
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Widgets
{
    public class CustomCheckBox
    {
        #region Config
        /// <summary>
        /// The default gap between the images and the label, applied as the label's left margin.
        /// </summary>
        private const int DefaultSpacing = 19;
        #endregion

        #region Fields

        Box panel;
        Label label;
        ImageView imageOn;
        ImageView imageOff;
        ImageView _imageDisabled;

        private bool _state;

        private int _spacing = DefaultSpacing;
        /// <summary>
        /// Null until the Font setter runs, which is why the constructor falls back to DefaultFont.
        /// </summary>
        private Font _font;
        private bool _isEnabled = true;

        private bool IsMac => Toolkit.CurrentEngine.Type == ToolkitType.XamMac;
        #endregion

        #region General

        public Box Content => panel;

        #endregion

        #region Events

        public event EventHandler<CheckboxChangesEventArgs> Checked;
        #endregion

        #region properties

        private Font DefaultFont => Resources.FontArial16;

        public bool State
        {
            get
            {
                return _state;
            }

            // There is no comparison with the old value, so assigning the same state again still
            // raises Checked.
            set
            {
                _state = value;
                UpdateImage();

                Checked?.Invoke(this, new CheckboxChangesEventArgs(value));
            }
        }

        public string Text
        {
            get
            {
                return label.Text;
            }

            set
            {
                label.Text = value;

                // Null or empty text hides the label, and any other text shows it.
                if (string.IsNullOrEmpty(value))
                {
                    label.Visible = false;
                }
                else
                {
                    label.Visible = true;
                }
            }
        }

        public Font Font
        {
            get
            {
                return _font;
            }

            set
            {
                _font = value;
                UpdateFontOnLabel();
            }
        }

        public int Spacing
        {
            get
            {
                return _spacing;
            }

            set
            {
                _spacing = value;
                UpdateSpaceBetweenItems();
            }
        }

        public Boolean IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                // Skips redundant updates; unlike State, IsEnabled raises no event.
                if (_isEnabled == value)
                {
                    return;
                }

                _isEnabled = value;

                // Only the images change here: the cursor stays a hand, and Panel_ButtonPressed
                // ignores presses while the checkbox is disabled.
                UpdateImage();
            }
        }

        public WidgetSpacing Margin
        {
            get
            {
                return panel.Margin;
            }

            set
            {
                panel.Margin = value;
            }
        }
        #endregion

        #region Init

        public CustomCheckBox(bool enableTouchOnLabel = false)
        {
            panel = new HBox
            {
                ExpandHorizontal = false,
                ExpandVertical = false,
                MinHeight = 18,
                MinWidth = 18,
                Cursor = CursorType.Hand
            };
            // The panel handler covers the whole row; on Mac the images need their own
            // subscription below.
            panel.ButtonPressed += Panel_ButtonPressed;

            // The checkbox starts unchecked and enabled, so only the off image is visible until
            // State or IsEnabled is set.
            imageOn = new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("check on.png")));
            imageOn.Visible = false;

            imageOff = new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("check off.png")));
            imageOff.Visible = true;

            _imageDisabled = new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage("check disabled.png")));
            _imageDisabled.Visible = false;

            if (IsMac)
            {
                // The disabled image gets no handler, because presses are ignored while the
                // checkbox is disabled anyway.
                imageOn.ButtonPressed += Panel_ButtonPressed;
                imageOff.ButtonPressed += Panel_ButtonPressed;
            }

            panel.PackStart(imageOn);
            panel.PackStart(imageOff);
            panel.PackStart(_imageDisabled);

            label = new Label
            {
                Text = "",
                Visible = false,
                HorizontalPlacement = WidgetPlacement.Start,
                VerticalPlacement = WidgetPlacement.Center,
                Font = Font.SomeNotNull().ValueOr(DefaultFont),
                MinHeight = 18,
                TextColor = Resources.GreyColor,
                MarginLeft = Spacing
            };

            // Only on Mac does the label need its own handler; elsewhere its presses already
            // reach the panel, so enableTouchOnLabel has no effect there.
            if (IsMac & enableTouchOnLabel)
            {
                label.ButtonPressed += Panel_ButtonPressed; ;
            }

            panel.PackStart(label);
        }

        #endregion

        #region Action handlers

        private void Panel_ButtonPressed(object sender, ButtonEventArgs e)
        {
            // The press is marked handled before the enabled check, so presses on a disabled
            // checkbox are consumed too.
            e.Handled = true;

            if (!IsEnabled)
                return;

            // Only the left button toggles; other buttons are consumed without any change.
            if (e.Button == PointerButton.Left)
            {
                State = !State;
            }
        }
        #endregion

        #region Methods

        private void UpdateFontOnLabel()
        {
            // Copies the stored font to the label as it is; DefaultFont is used only at
            // construction.
            label.Font = Font;
        }

        private void UpdateSpaceBetweenItems()
        {
            label.MarginLeft = Spacing;
        }

        private void UpdateImage()
        {
            if (IsEnabled)
            {
                if (State)
                {
                    imageOn.Show();
                    imageOff.Hide();
                }
                else
                {
                    imageOff.Show();
                    imageOn.Hide();
                }

                _imageDisabled.Hide();
            }
            else
            {
                _imageDisabled.Show();
                imageOn.Hide();
                imageOff.Hide();
            }
        }
        #endregion
    }

    /// <summary>
    /// Carries the checkbox state that resulted from the assignment that raised Checked.
    /// </summary>
    public class CheckboxChangesEventArgs : EventArgs
    {
        public bool State { get; set; }

        public CheckboxChangesEventArgs(bool state)
        {
            this.State = state;
        }
    }
}
