// Part of the Xwt stand-in: the terminal front end. It prints the shown window's widgets
// (labels, buttons, entries, clickable panels) with numbers and reads commands from standard
// input: "N" clicks item N (on an entry: presses Return), "N text" types text into entry N,
// "mN" picks item N of the host's menu, "wN" brings shown window N to the front,
// "wait S" pauses input S seconds, "quit" ends the loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Xwt
{
    /// <summary>A backend that shows its own items in the terminal (a grid, a search field).</summary>
    internal interface ITerminalItems
    {
        IEnumerable<(string Text, Action<string> Act)> TerminalItems { get; }
    }

    internal static class Terminal
    {
        private static readonly List<WindowFrame> Windows = new List<WindowFrame>();
        private static readonly List<Action<string>> Actions = new List<Action<string>>();
        private static readonly List<Action> MenuActions = new List<Action>();
        private static string _lastPrinted;

        /// <summary>The host's menu (status bar), set by an engine: text and action of each shown item.</summary>
        internal static Func<IEnumerable<(string Text, Action Click)>> Menu { get; set; }

        internal static void WindowShown(WindowFrame window)
        {
            lock (Windows)
            {
                Windows.Remove(window);
                Windows.Add(window);
            }
        }

        internal static void WindowHidden(WindowFrame window)
        {
            lock (Windows)
                Windows.Remove(window);
        }

        internal static void StartInput(Action<string> onLine, Action onEnd)
        {
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    var parts = line.Trim().Split(' ', 2);
                    if (parts[0] == "wait" && parts.Length == 2 && double.TryParse(parts[1], out var seconds))
                        Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    else
                        onLine(line);
                    if (parts[0] == "quit")
                        return;
                }
                onEnd();
            }) { IsBackground = true, Name = "Terminal input" };
            reader.Start();
        }

        internal static void PrintIfChanged()
        {
            var text = Render();
            if (text == _lastPrinted)
                return;
            _lastPrinted = text;
            Console.WriteLine(text);
        }

        internal static void Handle(string line)
        {
            // The numbers refer to the screen as it stands now, so it is printed first if it changed.
            PrintIfChanged();
            var parts = line.Trim().Split(' ', 2);
            var command = parts[0];
            var argument = parts.Length > 1 ? parts[1] : null;
            if (command == "quit")
            {
                Application.Exit();
                return;
            }

            if (command.StartsWith("m") && int.TryParse(command.Substring(1), out var m) && m >= 1 && m <= MenuActions.Count)
                MenuActions[m - 1]();
            else if (command.StartsWith("w") && int.TryParse(command.Substring(1), out var w))
            {
                lock (Windows)
                    if (w >= 1 && w <= Windows.Count)
                        WindowShown(Windows[w - 1]);
            }
            else if (int.TryParse(command, out var n) && n >= 1 && n <= Actions.Count)
                Actions[n - 1](argument);
            else
                Console.WriteLine($"? {line}  (N, N text, mN, wN, wait S, quit)");
            _lastPrinted = null;
        }

        private static string Render()
        {
            var text = new StringBuilder();
            Actions.Clear();
            MenuActions.Clear();
            WindowFrame[] windows;
            lock (Windows)
                windows = Windows.Where(x => x.Visible).ToArray();
            if (Menu != null)
            {
                text.Append("menu:");
                foreach (var (itemText, click) in Menu())
                {
                    MenuActions.Add(click);
                    text.Append($"  m{MenuActions.Count} {itemText}");
                }
                text.AppendLine();
            }

            if (windows.Length > 1)
                text.AppendLine("windows: " + string.Join("  ", windows.Select((x, i) => $"w{i + 1} {x.Title}")));
            var window = windows.LastOrDefault();
            if (window == null)
                return text.Append("(no window)").ToString();
            text.AppendLine($"=== {window.Title} ===");
            if (window.ContentWidget != null)
                Write(window.ContentWidget, text);
            return text.Append("---").ToString();
        }

        private static void Write(Widget widget, StringBuilder text)
        {
            if (!widget.Visible)
                return;
            switch (widget)
            {
                case Button button:
                    Item(text, $"[{button.Label}]", _ => button.RaiseClicked());
                    return;
                case TextEntry entry:
                    Item(text, $"{entry.PlaceholderText}: \"{entry.Text}\"", s => { if (s != null) entry.Text = s; else entry.RaiseKeyReleased(new KeyEventArgs(Key.Return)); });
                    return;
                case PasswordEntry entry:
                    Item(text, $"{entry.PlaceholderText}: \"{new string('*', entry.Password.Length)}\"", s => { if (s != null) entry.Password = s; else entry.RaiseKeyReleased(new KeyEventArgs(Key.Return)); });
                    return;
            }

            if (widget.BackendHost.Backend is ITerminalItems items)
            {
                foreach (var (itemText, act) in items.TerminalItems)
                    Item(text, itemText, act);
                return;
            }

            if (widget.HasButtonPressedHandlers)
            {
                var caption = string.Join(" ", Texts(widget).Where(x => x.Length > 0));
                var inners = widget.Descendants().Skip(1).Where(x => x.HasButtonPressedHandlers || x is Button || x is TextEntry || x is PasswordEntry).ToList();
                // A panel without text of its own that only holds clickable widgets is shown through them.
                if (caption.Length > 0 || inners.Count == 0)
                    Item(text, $"<{(caption.Length > 0 ? caption : widget.GetType().Name)}>", _ => widget.RaiseButtonPressed(new ButtonEventArgs()));
                foreach (var inner in inners.Where(x => !inners.Any(o => o != x && o.Descendants().Contains(x))))
                    Write(inner, text);
                return;
            }

            if (widget is Label label && label.Text.Length > 0)
                text.AppendLine("    " + label.Text.Replace("\n", "\n    "));
            foreach (var child in widget.ChildWidgets)
                Write(child, text);
        }

        private static IEnumerable<string> Texts(Widget widget)
        {
            if (!widget.Visible)
                yield break;
            if (widget is Label label)
                yield return label.Text.Trim();
            foreach (var child in widget.ChildWidgets.Where(x => !x.HasButtonPressedHandlers))
                foreach (var t in Texts(child))
                    yield return t;
        }

        private static void Item(StringBuilder text, string caption, Action<string> act)
        {
            Actions.Add(act);
            text.AppendLine($"{Actions.Count,3}) {caption}");
        }
    }
}
