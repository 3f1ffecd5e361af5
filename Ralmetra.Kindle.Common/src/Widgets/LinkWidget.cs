/*
 * Wraps a label and an optional external-link icon in a hand-cursor row that opens the Link string
 * through the system shell on a left click. It is not a widget itself: callers place Content in
 * their layout, and the other public properties forward to the row or the label. The width setters
 * leave 25 pixels of the row for the icon by giving the label 25 less.
 */
using System.Diagnostics;
using Xwt;
using Xwt.Drawing;
using xwtimage = Xwt.Drawing.Image;
using Ralmetra.Kindle.Resources;

namespace Ralmetra.Kindle.Common.Widgets
{
  public class LinkWidget
  {
    private HBox linkPanel { get; set; }

    private Label label { get; set; }

    private ImageView iconView { get; set; }

    public Box Content
    {
      get { return linkPanel; }
    }

    public string Link { get; set; }

    public string Text
    {
      get { return label.Text; }
      set { label.Text = value; }
    }

    public Font Font
    {
      get { return label.Font; }
      set { label.Font = value; }
    }

    public WidgetPlacement HorizontalPlacement
    {
      get { return linkPanel.HorizontalPlacement; }
      set { linkPanel.HorizontalPlacement = value; }
    }

    public Color TextColor
    {
      get { return label.TextColor; }
      set { label.TextColor = value; }
    }

    public double MarginLeft
    {
      get { return linkPanel.MarginLeft; }
      set { linkPanel.MarginLeft = value; }
    }

    public double MinHeight
    {
      get { return linkPanel.MinHeight; }
      set { linkPanel.MinHeight = value; }
    }

    public double HeightRequest
    {
      get { return linkPanel.HeightRequest; }
      set { linkPanel.HeightRequest = value; }
    }

    public double MinWidth
    {
      get { return linkPanel.MinWidth; }
      set {
        linkPanel.MinWidth = value;
        // Example: MinWidth 200 gives the label a minimum width of 175.
        label.MinWidth = value - 25;
      }
    }

    public double WidthRequest
    {
      get { return linkPanel.WidthRequest; }
      set {
        linkPanel.WidthRequest = value;
        // Example: WidthRequest 300 requests 275 for the label.
        label.WidthRequest = value - 25;
      }
    }

    public WrapMode Wrap
    {
      get { return label.Wrap; }
      set { label.Wrap = value; }
    }

    public bool Visible
    {
      get { return linkPanel.Visible; }
      set { linkPanel.Visible = value; }
    }

    private bool IsMac
    {
      get { return Toolkit.CurrentEngine.Type == ToolkitType.XamMac; }
    }

    public LinkWidget(string link, IconType icon)
    {
      // Read again at click time, so setting Link later changes what a click opens.
      Link = link;

      linkPanel = new HBox()
      {
        Cursor = CursorType.Hand,
        HorizontalPlacement = WidgetPlacement.Center,
        MinHeight = 48,
        VerticalPlacement = WidgetPlacement.Center
      };
      // Starts empty; callers set the text through the Text property.
      label = new Label()
      {
        Text = "",
        Font = Resources.FontArial16,
        TextColor = Resources.GreyColor
      };

      linkPanel.PackStart(label);

      // IconType.None adds no icon and leaves iconView null. Light and Dark choose different
      // embedded images.
      if (icon != IconType.None)
      {
        string imageName = "";
        switch (icon)
        {
          case IconType.Light:
            imageName = "external link light.png";
            break;
          case IconType.Dark:
            imageName = "external link dark.png";
            break;
          default:
            imageName = "";
            break;
        }
        iconView = new ImageView(xwtimage.FromStream(ImagesReciever.GetEmbeddedImage(imageName)));
        linkPanel.PackStart(iconView);
      }
        
      // The row always handles presses.
      linkPanel.ButtonPressed += LinkPanel_ButtonPressed;
      // On XamMac the label and, if present, the icon are wired to the same handler as well.
      if (IsMac)
      {
        label.ButtonPressed += LinkPanel_ButtonPressed;
        if (iconView != null)
        {
          iconView.ButtonPressed += LinkPanel_ButtonPressed;
        }
      }
    }

    private void LinkPanel_ButtonPressed(object sender, ButtonEventArgs e)
    {
      // Only left clicks open the link, and an empty Link does nothing. The shell opens it with
      // the system's default handler.
      if (e.Button == PointerButton.Left && !string.IsNullOrEmpty(Link))
      {
        Process.Start(new ProcessStartInfo(Link) { UseShellExecute = true });
      }
    }
  }
}
