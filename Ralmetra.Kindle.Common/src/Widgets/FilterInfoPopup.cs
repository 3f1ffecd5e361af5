/*
 * Builds a clickable info panel with four captioned sections, each a colored title badge above a
 * word-wrapped description, and reports any click through the callback given to the constructor.
 * The outer box paints a translucent dark rounded background. The white inner box sits inset by
 * one pixel, so that color shows only as a border. Each section is assembled by the static Create
 * helpers from a title label, a filler box and an info label. Click subscriptions made in the
 * constructor are undone in Dispose under the same platform test.
 */
using System;
using Xwt.Drawing;
using Ralmetra.Kindle.Resources;

namespace Ralmetra.Kindle.Common.Widgets
{
  public class FilterInfoPopup : Xwt.VBox
  {
    /// <summary>
    /// Used by both the outer box and the white inner box, so their corners follow the same curve.
    /// </summary>
    private const int CornerRadius = 4;

    /// <summary>
    /// Inset of the white content box; the one-pixel strip around it shows the outer translucent
    /// background as a border.
    /// </summary>
    private const int BorderWidth = 1;

    private const int HorizontalMargin = 10;

    private const int TitleHeightRequest = 20;

    /// <summary>
    /// Pixels of minimum width per character of title markup: a 12-character title gets a MinWidth
    /// of 48.
    /// </summary>
    private const int TitleMinLenghtMultiplier = 4;

    private const int TopTitleMargin = 10;
    private const int BottomPopupMargin = 10;
    private const int BottomTitleMargin = 5;

    private const int InfoLabelMaxWidth = 210;

    private const int PopupWidth = 230;

    /// <summary>
    /// 228 pixels: the popup width minus one BorderWidth on each side, so the content fits inside
    /// the border.
    /// </summary>
    private const int ContentWidth = PopupWidth - 2;

    private readonly Action _onPopupClicked;

    private readonly Xwt.VBox _content;

    private readonly Xwt.Label _newTitle;

    private readonly Xwt.Label _newInfo;

    private readonly Xwt.HBox _newTitleFiller;

    private readonly Xwt.VBox _newSection;

    private readonly Xwt.Label _inPreparingTitle;

    private readonly Xwt.Label _inPreparingInfo;

    private readonly Xwt.HBox _inPreparingTitleFiller;

    private readonly Xwt.VBox _inPreparingSection;

    private readonly Xwt.Label _onDeviceTitle;

    private readonly Xwt.Label _onDeviceInfo;

    private readonly Xwt.HBox _onDeviceTitleFiller;

    private readonly Xwt.VBox _onDeviceSection;

    private readonly Xwt.Label _removedTitle;

    private readonly Xwt.Label _removedInfo;

    private readonly Xwt.HBox _removedTitleFiller;

    private readonly Xwt.VBox _removedSection;

    /// <summary>
    /// Evaluated on every access and true when the running Xwt engine is XamMac. The constructor
    /// and Dispose both branch on it, so subscriptions and unsubscriptions match.
    /// </summary>
    private static bool IsMac => Xwt.Toolkit.CurrentEngine.Type == Xwt.ToolkitType.XamMac;

    public FilterInfoPopup(Action onPopupClicked)
    {
      // Checked first, so a null callback throws before any widget is built.
      _onPopupClicked = onPopupClicked ?? throw new ArgumentNullException(nameof(onPopupClicked));

      WidthRequest = PopupWidth;
      BackgroundColor = Resources.Black20Transparent;
      BackgroundCornerRadius = CornerRadius;
      Cursor = Xwt.CursorType.Hand;

      _content = new Xwt.VBox()
      {
        WidthRequest = ContentWidth,
        Margin = BorderWidth,
        BackgroundColor = Resources.WhiteColor,
        BackgroundCornerRadius = CornerRadius,
        Spacing = 0
      };

      // Sections are created in display order and packed in that order below. Each section gets
      // its own badge background and text colors.
      _newTitle = CreateTitleLabel(TextResources.FilterNewTitle, Resources.GreenColor, Resources.WhiteColor);
      _newInfo = CreateInfoLabel(TextResources.FilterNewInfo);
      _newTitleFiller = CreateTitleFiller();
      _newSection = CreateSection(_newTitle, _newTitleFiller, _newInfo);

      _inPreparingTitle = CreateTitleLabel(TextResources.FilterInPreparingTitle, Resources.LightGreyColor, Resources.DarkGreyColor);
      _inPreparingInfo = CreateInfoLabel(TextResources.FilterInPreparingInfo);
      _inPreparingTitleFiller = CreateTitleFiller();
      _inPreparingSection = CreateSection(_inPreparingTitle, _inPreparingTitleFiller, _inPreparingInfo);

      _onDeviceTitle = CreateTitleLabel(TextResources.FilterOnDeviceTitle, Resources.OrangeColor, Resources.WhiteColor);
      _onDeviceInfo = CreateInfoLabel(TextResources.FilterOnDeviceInfo);
      _onDeviceTitleFiller = CreateTitleFiller();
      _onDeviceSection = CreateSection(_onDeviceTitle, _onDeviceTitleFiller, _onDeviceInfo);

      _removedTitle = CreateTitleLabel(TextResources.FilterRemovedTitle, Resources.DarkGreyColor, Resources.WhiteColor);
      _removedInfo = CreateInfoLabel(TextResources.FilterRemovedInfo);
      _removedTitleFiller = CreateTitleFiller();
      _removedSection = CreateSection(_removedTitle, _removedTitleFiller, _removedInfo);

      _content.PackStart(_newSection);
      _content.PackStart(_inPreparingSection);
      _content.PackStart(_onDeviceSection);
      _content.PackStart(_removedSection);

      // Trailing white strip 10 pixels high under the last section. Its 1-pixel side and bottom
      // margins keep it inside the border.
      _content.PackStart(new Xwt.VBox()
      {
        BackgroundColor = Resources.WhiteColor,
        HeightRequest = 10,
        WidthRequest = ContentWidth,
        MarginLeft = 1,
        MarginBottom = 1,
        MarginRight = 1
      });

      // On XamMac every title, info label, filler and section is also subscribed. On other engines
      // only _content, subscribed below, is wired.
      if (IsMac)
      {
        _newTitle.ButtonPressed += OnPopupClicked;
        _newInfo.ButtonPressed += OnPopupClicked;
        _newTitleFiller.ButtonPressed += OnPopupClicked;
        _newSection.ButtonPressed += OnPopupClicked;
        _inPreparingTitle.ButtonPressed += OnPopupClicked;
        _inPreparingInfo.ButtonPressed += OnPopupClicked;
        _inPreparingTitleFiller.ButtonPressed += OnPopupClicked;
        _inPreparingSection.ButtonPressed += OnPopupClicked;
        _onDeviceTitle.ButtonPressed += OnPopupClicked;
        _onDeviceInfo.ButtonPressed += OnPopupClicked;
        _onDeviceTitleFiller.ButtonPressed += OnPopupClicked;
        _onDeviceSection.ButtonPressed += OnPopupClicked;
        _removedTitle.ButtonPressed += OnPopupClicked;
        _removedInfo.ButtonPressed += OnPopupClicked;
        _removedTitleFiller.ButtonPressed += OnPopupClicked;
        _removedSection.ButtonPressed += OnPopupClicked;
      }

      _content.ButtonPressed += OnPopupClicked;
      PackStart(_content, true);
    }

    /// <summary>
    /// Ignores sender and button, so a press with any mouse button on a wired widget invokes the
    /// callback.
    /// </summary>
    private void OnPopupClicked(object sender, Xwt.ButtonEventArgs e)
    {
      _onPopupClicked();
    }

    /// <summary>
    /// Stacks the title row over the info label with no spacing between them, inset 10 pixels left
    /// and right.
    /// </summary>
    private static Xwt.VBox CreateSection(Xwt.Label title, Xwt.HBox titleFiller, Xwt.Label info)
    {
      Xwt.VBox section = new Xwt.VBox()
      {
        Spacing = 0,
        Margin = new Xwt.WidgetSpacing(
          HorizontalMargin,
          0,
          HorizontalMargin,
          0)
      };

      section.PackStart(CreateTitleContent(title, titleFiller));
      section.PackStart(info);

      return section;
    }

    /// <summary>
    /// The title is packed without expansion and the filler with expansion. The badge keeps its own
    /// width at the left and the filler takes the rest of the row, with 10 pixels above and 5
    /// below.
    /// </summary>
    private static Xwt.HBox CreateTitleContent(Xwt.Label title, Xwt.HBox filler)
    {
      Xwt.HBox titleContent = new Xwt.HBox()
      {
        Spacing = 0,
        Margin = new Xwt.WidgetSpacing(
          0,
          TopTitleMargin,
          0,
          BottomTitleMargin)
      };

      titleContent.PackStart(title);
      titleContent.PackStart(filler, true);

      return titleContent;
    }

    /// <summary>
    /// The text is assigned as Markup, and MinWidth counts every character of that string, tags
    /// included.
    /// </summary>
    private static Xwt.Label CreateTitleLabel(string title, Color backgroundColor, Color textColor)
    {
      return new Xwt.Label()
      {
        HeightRequest = TitleHeightRequest,
        BackgroundColor = backgroundColor,
        TextColor = textColor,
        MinWidth = title.Length * TitleMinLenghtMultiplier,
        Font = Resources.FontArial8Bold,
        Markup = title
      };
    }

    /// <summary>
    /// Word-wrapped dark grey text at a fixed 210-pixel width, anchored to the start on both axes.
    /// </summary>
    private static Xwt.Label CreateInfoLabel(string info)
    {
      return new Xwt.Label()
      {
        WidthRequest = InfoLabelMaxWidth,
        HorizontalPlacement = Xwt.WidgetPlacement.Start,
        VerticalPlacement = Xwt.WidgetPlacement.Start,
        Font = Resources.FontArial10,
        TextColor = Resources.DarkGreyColor,
        Wrap = Xwt.WrapMode.Word,
        Markup = info
      };
    }

    /// <summary>
    /// Empty box that only occupies space beside the badge; on XamMac it is also wired for clicks.
    /// </summary>
    private static Xwt.HBox CreateTitleFiller()
    {
      return new Xwt.HBox()
      {
        Spacing = 0
      };
    }

    /// <summary>
    /// Removes exactly the handlers the constructor added, under the same IsMac test, before the
    /// base class disposes.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (IsMac)
        {
          _newTitle.ButtonPressed -= OnPopupClicked;
          _newInfo.ButtonPressed -= OnPopupClicked;
          _newTitleFiller.ButtonPressed -= OnPopupClicked;
          _newSection.ButtonPressed -= OnPopupClicked;
          _inPreparingTitle.ButtonPressed -= OnPopupClicked;
          _inPreparingInfo.ButtonPressed -= OnPopupClicked;
          _inPreparingTitleFiller.ButtonPressed -= OnPopupClicked;
          _inPreparingSection.ButtonPressed -= OnPopupClicked;
          _onDeviceTitle.ButtonPressed -= OnPopupClicked;
          _onDeviceInfo.ButtonPressed -= OnPopupClicked;
          _onDeviceTitleFiller.ButtonPressed -= OnPopupClicked;
          _onDeviceSection.ButtonPressed -= OnPopupClicked;
          _removedTitle.ButtonPressed -= OnPopupClicked;
          _removedInfo.ButtonPressed -= OnPopupClicked;
          _removedTitleFiller.ButtonPressed -= OnPopupClicked;
          _removedSection.ButtonPressed -= OnPopupClicked;
        }

        _content.ButtonPressed -= OnPopupClicked;
      }

      base.Dispose(disposing);
    }
  }
}
