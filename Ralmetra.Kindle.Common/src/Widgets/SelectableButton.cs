/*
 * A toggle button built from a rounded outer box, an inner white box, two icons and a label, where
 * each press flips a selected flag. The flag decides which icon is visible and which text colour
 * the label uses, and the new state is passed to the caller's callback. ResetButton restores the
 * unselected look without calling back. Dispose removes the press handlers using the same platform
 * check that added them.
 */
using System;
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Widgets
{
    public class SelectableButton : HBox
    {
        private const int HorizontalImageMargin = 10;
        
        private const int ButtonHeight = 40;
        
        private const int ButtonWidth = 230;
        
        private const int VerticalImageMargin = 11;

        private const int ImageHeight = 16;
        
        private const int ImageWidth = 20;
        
        private const int VerticalTextMargin = 10;
        
        private const int RightTextMargin = 56;
 
        private const int CornerRadius = 4;
        
        private const int BorderWidth = 1;

        private readonly Color _unselectedTextColor;
        
        private readonly Color _selectedTextColor;

        private readonly Action<bool> _onPressed;

        private readonly ImageView _unselectedImage;

        private readonly ImageView _selectedImage;

        private readonly Label _label;

        private readonly HBox _content;
        
        /// <summary>
        /// Starts false, matching the unselected icon and label colour set up in the constructor.
        /// </summary>
        private bool _isSelected;

        /// <summary>
        /// True only on the XamMac engine; it decides whether the child widgets also receive the
        /// press handler.
        /// </summary>
        private static bool IsMac => Toolkit.CurrentEngine.Type == ToolkitType.XamMac;

        /// <summary>
        /// Image names and text must be non-empty and onPressed non-null. Each image is loaded from
        /// the embedded resources, and a null image ends construction with an exception.
        /// </summary>
        public SelectableButton(
            string unselectedImageName, 
            string selectedImageName,
            Color unselectedTextColor, 
            Color selectedTextColor, 
            Action<bool> onPressed,
            string text)
        {
            if (string.IsNullOrEmpty(unselectedImageName)) throw new ArgumentException("Value cannot be null or empty.", nameof(unselectedImageName));
            if (string.IsNullOrEmpty(selectedImageName)) throw new ArgumentException("Value cannot be null or empty.", nameof(selectedImageName));
            if (string.IsNullOrEmpty(text)) throw new ArgumentException("Value cannot be null or empty.", nameof(text));

            _unselectedTextColor = unselectedTextColor;
            _selectedTextColor = selectedTextColor;
            _onPressed = onPressed ?? throw new ArgumentNullException(nameof(onPressed));

            var unselectedImageStream = Image.FromStream(ImagesReciever.GetEmbeddedImage(unselectedImageName));
            if (unselectedImageStream == null)
            {
                throw new ArgumentNullException("Cannot find " + unselectedImageName + " in embedded images!");
            }

            var selectedImageStream = Image.FromStream(ImagesReciever.GetEmbeddedImage(selectedImageName));
            if (selectedImageStream == null)
            {
                throw new ArgumentNullException("Cannot find " + selectedImageName + " in embedded images!");
            }

            HeightRequest = ButtonHeight;
            WidthRequest = ButtonWidth;
            BackgroundColor = Resources.Black20Transparent;
            BackgroundCornerRadius = CornerRadius;
            Cursor = CursorType.Hand;

            _unselectedImage = CreateImageView(unselectedImageStream);
            _selectedImage = CreateImageView(selectedImageStream);
            // Only the unselected icon is visible at first, consistent with _isSelected starting
            // false.
            _selectedImage.Visible = false;

            _label = CreateLabel(text);

            _content = CreateContent();
            _content.ButtonPressed += OnPressed;

            // On macOS the icons and the label get the handler as well as the inner box.
            if (IsMac)
            {
                _selectedImage.ButtonPressed += OnPressed;
                _unselectedImage.ButtonPressed += OnPressed;
                _label.ButtonPressed += OnPressed;
            }

            // Both icons go into the box, but only one is shown at a time, so they appear to swap
            // in place.
            _content.PackStart(_selectedImage);
            _content.PackStart(_unselectedImage);
            _content.PackEnd(_label, true);

            PackStart(_content, true);
        }

        /// <summary>
        /// A margin of 1 leaves a strip of the outer translucent background visible around the
        /// white inner box, and that strip forms the border. Both boxes share the corner radius of
        /// 4.
        /// </summary>
        private static HBox CreateContent() => new HBox
        {
            Margin = BorderWidth, 
            BackgroundColor = Resources.WhiteColor,
            BackgroundCornerRadius = CornerRadius
        };

        private Label CreateLabel(string text)
        {
            return new Label
            {
                TextAlignment = Alignment.Center,
                Font = Resources.FontMontserrat14,
                TextColor = _unselectedTextColor,
                Text = text,
                Margin = new WidgetSpacing(0, VerticalTextMargin, RightTextMargin, VerticalTextMargin)
            };
        }

        private static ImageView CreateImageView(Image image)
        {
            return new ImageView
            {
                HorizontalPlacement = WidgetPlacement.Center,
                VerticalPlacement = WidgetPlacement.Center,
                HeightRequest = ImageHeight, 
                WidthRequest = ImageWidth, 
                Margin = new WidgetSpacing(HorizontalImageMargin, VerticalImageMargin, HorizontalImageMargin, VerticalImageMargin),
                Image = image
            };
        }

        /// <summary>
        /// Flips the flag first and calls the callback with the new value before updating the
        /// visuals. For example, the first press passes true, shows the selected icon and switches
        /// the label to the selected colour. Any pointer button toggles the state.
        /// </summary>
        private void OnPressed(object sender, ButtonEventArgs e)
        {
            _isSelected = !_isSelected;
            _onPressed(_isSelected);
            
            if (_isSelected)
            {
                _selectedImage.Show();
                _unselectedImage.Hide();
                _label.TextColor = _selectedTextColor;
            }
            else
            {
                _selectedImage.Hide();
                _unselectedImage.Show();
                _label.TextColor = _unselectedTextColor;
            }
        }

        /// <summary>
        /// Unlike a press, this does not call the callback, so the owner must reset its own state
        /// separately.
        /// </summary>
        public void ResetButton()
        {
            _isSelected = false;
            _selectedImage.Hide();
            _unselectedImage.Show();
            _label.TextColor = _unselectedTextColor;
        }

        /// <summary>
        /// IsMac is re-read here, so the same set of handlers the constructor added is removed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {   
                _content.ButtonPressed -= OnPressed;

                if (IsMac)
                {
                    _selectedImage.ButtonPressed -= OnPressed;
                    _unselectedImage.ButtonPressed -= OnPressed;
                    _label.ButtonPressed -= OnPressed;
                }
            }

            base.Dispose(disposing);
        }
    }
}
