// Stand-in for the Xwt toolkit's widget classes (Xwt): widget trees kept as plain objects; the
// terminal front end (Terminal.cs) prints them and raises their click, key and text events.
using System;
using System.Collections.Generic;
using System.Linq;
using Xwt.Backends;
using Xwt.Drawing;

namespace Xwt
{
    public enum Alignment { Start, Center, End }
    public enum WidgetPlacement { Fill, Start, Center, End }
    public enum WrapMode { None, Character, Word, WordAndCharacter }
    public enum PointerButton { Left = 1, Middle = 2, Right = 3 }
    public enum Key { Return = 0xff0d, NumPadEnter = 0xff8d, Escape = 0xff1b }
    public enum ToolkitType { Gtk = 1, Wpf = 3, XamMac = 4, Gtk3 = 5 }

    public class CursorType
    {
        private readonly string _name;
        private CursorType(string name) => _name = name;
        public static readonly CursorType Arrow = new CursorType("Arrow");
        public static readonly CursorType Hand = new CursorType("Hand");
        public override string ToString() => _name;
    }

    public struct WidgetSpacing
    {
        public WidgetSpacing(double left = 0, double top = 0, double right = 0, double bottom = 0)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double HorizontalSpacing => Left + Right;
        public double VerticalSpacing => Top + Bottom;

        public static implicit operator WidgetSpacing(double value) => new WidgetSpacing(value, value, value, value);
    }

    public class ButtonEventArgs : EventArgs
    {
        public PointerButton Button { get; set; } = PointerButton.Left;
        public int MultiplePress { get; set; } = 1;
        public double X { get; set; }
        public double Y { get; set; }
        public bool Handled { get; set; }
    }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Key key) => Key = key;
        public Key Key { get; }
        public bool Handled { get; set; }
    }

    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception) => ErrorException = exception;
        public Exception ErrorException { get; }
    }

    public class XwtComponent : IDisposable
    {
        public object Tag { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Widget : XwtComponent
    {
        private BackendHost _backendHost;
        private WidgetSpacing _margin;
        private event EventHandler<ButtonEventArgs> buttonPressed;

        public BackendHost BackendHost => _backendHost ??= InitBackendHost();

        private BackendHost InitBackendHost()
        {
            var host = CreateBackendHost();
            host.Parent = this;
            return host;
        }

        protected virtual BackendHost CreateBackendHost() => new BackendHost();

        public Widget Parent { get; internal set; }
        public bool Visible { get; set; } = true;
        public bool HasFocus { get; private set; }
        public Color BackgroundColor { get; set; }
        public double BackgroundCornerRadius { get; set; }
        public CursorType Cursor { get; set; }
        public bool ExpandHorizontal { get; set; }
        public bool ExpandVertical { get; set; }
        public virtual Font Font { get; set; }
        public double WidthRequest { get; set; } = -1;
        public double HeightRequest { get; set; } = -1;
        public double MinWidth { get; set; } = -1;
        public double MinHeight { get; set; } = -1;
        public double Opacity { get; set; } = 1;
        public WidgetPlacement HorizontalPlacement { get; set; }
        public WidgetPlacement VerticalPlacement { get; set; }
        public WidgetSpacing Margin { get => _margin; set => _margin = value; }
        public double MarginLeft { get => _margin.Left; set => _margin.Left = value; }
        public double MarginTop { get => _margin.Top; set => _margin.Top = value; }
        public double MarginRight { get => _margin.Right; set => _margin.Right = value; }
        public double MarginBottom { get => _margin.Bottom; set => _margin.Bottom = value; }

        public event EventHandler<ButtonEventArgs> ButtonPressed
        {
            add => buttonPressed += value;
            remove => buttonPressed -= value;
        }

        public event EventHandler<KeyEventArgs> KeyReleased;

        internal bool HasButtonPressedHandlers => buttonPressed != null;

        internal void RaiseButtonPressed(ButtonEventArgs args) => buttonPressed?.Invoke(this, args);

        internal void RaiseKeyReleased(KeyEventArgs args) => KeyReleased?.Invoke(this, args);

        /// <summary>Widgets inside this one, in the order they are shown.</summary>
        internal virtual IEnumerable<Widget> ChildWidgets => Enumerable.Empty<Widget>();

        public void Show() => Visible = true;

        public void Hide() => Visible = false;

        public void SetFocus() => HasFocus = true;

        internal IEnumerable<Widget> Descendants() => new[] { this }.Concat(ChildWidgets.SelectMany(c => c.Descendants()));

        protected class WidgetBackendHost<T, B> : BackendHost<T, B> where T : Widget where B : IWidgetBackend
        {
        }
    }

    public class Box : Widget
    {
        private readonly List<Widget> _children = new List<Widget>();

        public IEnumerable<Widget> Children => _children.ToArray();
        public double Spacing { get; set; } = 6;
        public Color FrameColor { get; set; }

        internal override IEnumerable<Widget> ChildWidgets => _children;

        public void PackStart(Widget widget) => PackStart(widget, false);

        public void PackStart(Widget widget, bool expand)
        {
            widget.ExpandHorizontal |= expand;
            Add(widget, _children.Count);
        }

        public void PackEnd(Widget widget) => PackEnd(widget, false);

        public void PackEnd(Widget widget, bool expand)
        {
            widget.ExpandHorizontal |= expand;
            Add(widget, 0);
        }

        public void PackEnd(Widget widget, bool expand, WidgetPlacement vpos, WidgetPlacement hpos, double marginLeft = -1, double marginTop = -1, double marginRight = -1, double marginBottom = -1, double spacing = -1)
        {
            widget.VerticalPlacement = vpos;
            widget.HorizontalPlacement = hpos;
            if (marginLeft != -1) widget.MarginLeft = marginLeft;
            if (marginTop != -1) widget.MarginTop = marginTop;
            if (marginRight != -1) widget.MarginRight = marginRight;
            if (marginBottom != -1) widget.MarginBottom = marginBottom;
            PackEnd(widget, expand);
        }

        private void Add(Widget widget, int index)
        {
            widget.Parent = this;
            _children.Insert(index, widget);
        }

        public void Remove(Widget widget)
        {
            if (_children.Remove(widget))
                widget.Parent = null;
        }

        public void Clear()
        {
            foreach (var child in _children)
                child.Parent = null;
            _children.Clear();
        }
    }

    public class HBox : Box
    {
    }

    public class VBox : Box
    {
    }

    public class Canvas : Widget
    {
        private readonly List<Widget> _children = new List<Widget>();

        internal override IEnumerable<Widget> ChildWidgets => _children;

        public void AddChild(Widget widget) => AddChild(widget, 0, 0);

        public void AddChild(Widget widget, double x, double y)
        {
            widget.Parent = this;
            _children.Add(widget);
        }

        public void RemoveChild(Widget widget)
        {
            if (_children.Remove(widget))
                widget.Parent = null;
        }
    }

    public class Label : Widget
    {
        private string _text = string.Empty;

        public Label()
        {
        }

        public Label(string text) => Text = text;

        public string Text { get => _text; set => _text = value ?? string.Empty; }

        /// <summary>Markup is kept as its text without the tags.</summary>
        public string Markup { get => Text; set => Text = System.Text.RegularExpressions.Regex.Replace(value ?? string.Empty, "<[^>]*>", string.Empty); }

        public Alignment TextAlignment { get; set; }
        public Color TextColor { get; set; }
        public WrapMode Wrap { get; set; }
    }

    public class Button : Widget
    {
        public Button()
        {
        }

        public Button(string label) => Label = label;

        public string Label { get; set; } = string.Empty;

        public event EventHandler Clicked;

        internal void RaiseClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    public class TextEntry : Widget
    {
        private string _text = string.Empty;

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public string PlaceholderText { get; set; }

        public event EventHandler Changed;
    }

    public class PasswordEntry : Widget
    {
        private string _password = string.Empty;

        public string Password
        {
            get => _password;
            set
            {
                _password = value ?? string.Empty;
                Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        public string PlaceholderText { get; set; }

        public event EventHandler Changed;
    }

    public class ImageView : Widget
    {
        public ImageView()
        {
        }

        public ImageView(Image image) => Image = image;

        public Image Image { get; set; }
    }

    public class WindowFrame : XwtComponent
    {
        private bool _visible;

        public string Title { get; set; } = string.Empty;
        public double Width { get; set; }
        public double Height { get; set; }
        public bool Resizable { get; set; } = true;
        public Image Icon { get; set; }
        public bool Visible => _visible;

        public event EventHandler Shown;
        public event EventHandler Closed;

        public void Show()
        {
            _visible = true;
            Terminal.WindowShown(this);
            Shown?.Invoke(this, EventArgs.Empty);
        }

        public void Hide()
        {
            _visible = false;
            Terminal.WindowHidden(this);
        }

        /// <summary>Shows the window and brings it to the front.</summary>
        public void Present() => Show();

        public bool Close()
        {
            _visible = false;
            Terminal.WindowHidden(this);
            Closed?.Invoke(this, EventArgs.Empty);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (_visible)
                Hide();
        }

        internal virtual Widget ContentWidget => null;
    }

    public class Window : WindowFrame
    {
        private Widget _content;

        public Widget Content
        {
            get => _content;
            set
            {
                _content = value;
                if (value != null)
                    value.Parent = null;
            }
        }

        public WidgetSpacing Padding { get; set; } = 12;
        public Color BackgroundColor { get; set; }

        internal override Widget ContentWidget => _content;
    }
}
