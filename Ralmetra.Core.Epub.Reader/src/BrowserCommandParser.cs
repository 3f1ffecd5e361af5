/*
 * Turns text messages posted from the page's script into typed events for the reader host.
 * CommandReceived accepts either a "cmd:" message or a "warn:" message, which is passed on as a
 * warning. A "cmd:" message is split at its first '|' into a command name and an '&'-separated
 * key=value string, which ParseArgs turns into a dictionary. InterpretCommand then maps the name
 * to one event, parsing the arguments that event needs, and subclasses can override it to add
 * commands. Any exception raised while parsing or inside a handler is routed to OnError instead of
 * escaping, and Dispose detaches subscribers.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ralmetra.Core.Epub.Reader
{
    public class BrowserCommandParser : IDisposable
    {
        #region const

        /// <summary>
        /// A message must start with one of these prefixes, compared case-sensitively; any other
        /// text is ignored.
        /// </summary>
        private const string PREFIX_COMMAND = "cmd:";
        private const string PREFIX_WARN = "warn:";

        /// <summary>
        /// Command names, compared exactly against the text between "cmd:" and the first '|'.
        /// </summary>
        private const string COMMAND_READY = "ready";
        private const string COMMAND_INIT = "initialized";
        private const string COMMAND_POSITION = "position";
        private const string COMMAND_ERROR = "error";
        private const string COMMAND_NEXT_CHAPTER = "next-chapter";
        private const string COMMAND_PREV_CHAPTER = "prev-chapter";
        private const string COMMAND_NIGHT_MODE = "night";
        private const string COMMAND_FONT = "font";
        private const string COMMAND_FIXER_TOP = "fixer-top";
        private const string COMMAND_SETTINGS_SET = "settings";
        private const string COMMAND_IMAGE_LOAD = "load-image";
        private const string COMMAND_SELECTION_START = "selection-start";
        private const string COMMAD_RELOAD = "reload";

        /// <summary>
        /// Argument keys looked up in the parsed map; where a command reads a key with the indexer
        /// it is required, and a missing one throws KeyNotFoundException, which ends up in OnError.
        /// </summary>
        private const string ARG_TOP = "top";
        private const string ARG_MODE = "mode";
        private const string ARG_FONT_SIZE = "size";
        private const string ARG_FONT_FAMILY = "family";
        private const string ARG_MESSAGE = "msg";
        private const string ARG_LINE_NUMBER = "line";
        private const string ARG_COLUMN_NUMBER = "column";
        private const string ARG_TRACE = "trace";
        private const string ARG_TOTAL = "total";
        private const string ARG_WORDS = "words";
        private const string ARG_POSITION = "fp";
        private const string ARG_LAST_POSITION = "last-fp";
        private const string ARG_PAGE = "page";
        private const string ARG_WORDS_LEFT = "left";
        private const string ARG_RELOAD = "reload";
        private const string ARG_IMAGE_LOAD_INDEX = "index";
        private const string ARG_IMAGE_LOAD_PATH = "src";
        private const string ARG_FIRST = "first";
        private const string ARG_LAST = "last";

        #endregion const

        #region Events

        public event Action OnHtmlReady;
        public event Action<CurrentPositionData> OnChapterInitialized;
        public event Action<CurrentPositionData> OnPageChanged;

        /// <summary>
        /// Raised for "error" alongside OnScriptErrorNew, carrying only the message and line
        /// number.
        /// </summary>
        [Obsolete("use OnScriptErrorNew instead")]
        public event Action<string, int> OnScriptError;
        public event Action<BrowserCommandParser.ErrorData> OnScriptErrorNew;
        public event Action<bool> OnNightModeChanged;
        public event Action<int> OnFontSizeSet;
        public event Action<string> OnFontFamilySet;
        public event Action OnPrevChapterRequested;
        public event Action OnNextChapterRequested;
        public event Action<int> OnRepositionFixer;
        public event Action<bool> OnSettingsSet;
        public event Action<string> OnScriptWarning;

        /// <summary>
        /// Raised for every non-empty "cmd:" message with the prefix removed and the arguments
        /// still attached, before the name is interpreted, so it fires even for unknown commands.
        /// </summary>
        public event Action<string> OnCommandReceived;
        public event Action<int, string> OnImageLoadRequested;
        public event Action OnSelectionStarted;
        public event Action OnReloadRequested;

        /// <summary>
        /// Receives any exception from parsing or from another event's handler; exceptions thrown
        /// by its own handlers are swallowed.
        /// </summary>
        public event Action<Exception> OnError;

        #endregion Events

        /// <summary>
        /// called when command appears in js
        /// </summary>
        public void CommandReceived(string cmd)
        {
            // Null or empty input is ignored without raising anything.
            if (string.IsNullOrEmpty(cmd))
                return;

            try
            {
                if (cmd.StartsWith(PREFIX_COMMAND))
                {
                    var commandString = cmd.Substring(PREFIX_COMMAND.Length);
                    if (string.IsNullOrEmpty(commandString))
                        return;

                    var ev = OnCommandReceived;
                    if (ev != null)
                        ev(commandString);

                    // Only the first '|' splits, so later '|' characters stay in the argument
                    // string. For "cmd:font|size=18&family=Serif" the name is "font" and the map
                    // is {size: "18", family: "Serif"}, which raises OnFontSizeSet(18) and then
                    // OnFontFamilySet("Serif").
                    var argSeparatorIndex = commandString.IndexOf("|");
                    var commandName = argSeparatorIndex == -1 ? commandString : commandString.Substring(0, argSeparatorIndex);
                    var args = argSeparatorIndex == -1 ? string.Empty : commandString.Substring(argSeparatorIndex + 1);
                    var arguments = string.IsNullOrEmpty(args) ? new Dictionary<string, string>() : ParseArgs(args);
                    // The boolean result is not checked here, so an unknown name ends after
                    // OnCommandReceived with no further event.
                    InterpretCommand(cmd, commandName, arguments);
                }

                if (cmd.StartsWith(PREFIX_WARN))
                {
                    // Everything after "warn:" is the message; no argument parsing is done.
                    var message = cmd.Substring(PREFIX_WARN.Length);

                    if (string.IsNullOrEmpty(message))
                        return;

                    var ev = OnScriptWarning;
                    if (ev != null)
                        ev(message);
                }
            }
            catch (Exception ex)
            {
                var ev = OnError;
                if (ev != null)
                {
                    // A throwing error handler is swallowed, so CommandReceived does not throw
                    // from this path.
                    try
                    {
                        ev(ex);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Dispatches a parsed command to its event and returns true, or returns false for an
        /// unrecognized name so an override can call this first and then handle its own commands;
        /// cmd is the full original message including the prefix.
        /// </summary>
        protected virtual bool InterpretCommand(string cmd, string commandName, Dictionary<string, string> map)
        {
            switch (commandName)
            {
                case COMMAND_READY:
                    {
                        var ev = this.OnHtmlReady;
                        if (ev != null)
                            ev();
                        break;
                    }
                case COMMAND_INIT:
                    {
                        var ev = this.OnChapterInitialized;
                        // Arguments are parsed only when someone subscribes, so missing keys cause
                        // no error without a listener. PageInChapter is filled from "total", and
                        // WordsRead is zero here, unlike in the "position" command.
                        if (ev != null)
                        {
                            int totalPages = int.Parse(map[ARG_TOTAL]);
                            int wordsTillChunkEnd = int.Parse(map[ARG_WORDS]);
                            int firstVisibleWordIndex = int.Parse(map[ARG_FIRST]);
                            int lastVisibleWordIndex = int.Parse(map[ARG_LAST]);
                            int fp = int.Parse(map[ARG_POSITION]);
                            int lastFP = int.Parse(map[ARG_LAST_POSITION]);
                            ev(new CurrentPositionData
                            {
                                FirstVisibleWordIndex = firstVisibleWordIndex,
                                LastVisibleWordIndex = lastVisibleWordIndex,
                                PageInChapter = totalPages,
                                PositionInFile = fp,
                                WordsRead = 0,
                                WordsTillChunkEnd = wordsTillChunkEnd,
                                LastVisiblePositionInFile = lastFP
                            });
                        }
                        break;
                    }
                case COMMAND_POSITION:
                    {
                        var ev = this.OnPageChanged;
                        if (ev != null)
                        {
                            // Requires fp, words, page, left, first, last and last-fp; any missing
                            // or non-integer value throws into OnError and no event fires.
                            int fp = int.Parse(map[ARG_POSITION]);
                            int wordsRead = int.Parse(map[ARG_WORDS]);
                            int page = int.Parse(map[ARG_PAGE]);
                            int wordsLeft = int.Parse(map[ARG_WORDS_LEFT]);
                            int firstVisibleWordIndex = int.Parse(map[ARG_FIRST]);
                            int lastVisibleWordIndex = int.Parse(map[ARG_LAST]);
                            int lastFP = int.Parse(map[ARG_LAST_POSITION]);

                            ev(new CurrentPositionData
                            {
                                FirstVisibleWordIndex = firstVisibleWordIndex,
                                LastVisibleWordIndex = lastVisibleWordIndex,
                                PageInChapter = page,
                                PositionInFile = fp,
                                WordsRead = wordsRead,
                                WordsTillChunkEnd = wordsLeft,
                                LastVisiblePositionInFile = lastFP
                            });
                        }
                        break;
                    }
                case COMMAND_ERROR:
                    {
                        // Both error events can fire for one message; the old one reads line and
                        // msg only when it has subscribers.
                        var ev = this.OnScriptError;
                        if (ev != null)
                        {
                            int lineNumber = int.Parse(map[ARG_LINE_NUMBER]);
                            string msg = map[ARG_MESSAGE];
                            ev(msg, lineNumber);
                        }

                        var ev2 = this.OnScriptErrorNew;
                        if (ev2 != null)
                            ev2(new ErrorData(map));
                        break;
                    }
                case COMMAND_NEXT_CHAPTER:
                    {
                        var ev = this.OnNextChapterRequested;
                        if (ev != null)
                            ev();
                        break;
                    }
                case COMMAND_PREV_CHAPTER:
                    {
                        var ev = this.OnPrevChapterRequested;
                        if (ev != null)
                            ev();
                        break;
                    }
                case COMMAND_NIGHT_MODE:
                    {
                        var ev = this.OnNightModeChanged;
                        // mode is parsed before the subscriber check, so a missing or non-boolean
                        // value reaches OnError even with no listener; bool.Parse accepts "true"
                        // and "false" in any letter case.
                        bool mode = bool.Parse(map[ARG_MODE]);
                        if (ev != null)
                            ev(mode);
                        break;
                    }
                case COMMAND_FONT:
                    {
                        // Size and family are independent and either may be absent; when both are
                        // present, size is raised first.
                        if (map.ContainsKey(ARG_FONT_SIZE))
                        {
                            int size = int.Parse(map[ARG_FONT_SIZE]);
                            var ev = this.OnFontSizeSet;
                            if (ev != null)
                                ev(size);
                        }

                        if (map.ContainsKey(ARG_FONT_FAMILY))
                        {
                            var ev = this.OnFontFamilySet;
                            if (ev != null)
                                ev(map[ARG_FONT_FAMILY]);
                        }
                        break;
                    }
                case COMMAND_FIXER_TOP:
                    {
                        // top is parsed before the subscriber check, so it must be present and an
                        // integer even with no listener.
                        int top = int.Parse(map[ARG_TOP]);
                        var ev = this.OnRepositionFixer;
                        if (ev != null)
                            ev(top);
                        break;
                    }
                case COMMAND_SETTINGS_SET:
                    {
                        var ev = this.OnSettingsSet;
                        if (ev != null)
                            ev(bool.Parse(map[ARG_RELOAD]));
                        break;
                    }
                case COMMAND_IMAGE_LOAD:
                    {
                        // Both index and src are read before the subscriber check, so both must be
                        // present.
                        int index = int.Parse(map[ARG_IMAGE_LOAD_INDEX]);
                        var path = map[ARG_IMAGE_LOAD_PATH];
                        var ev = this.OnImageLoadRequested;
                        if (ev != null)
                            ev(index, path);
                        break;
                    }
                case COMMAND_SELECTION_START:
                    {
                        var ev = this.OnSelectionStarted;
                        if (ev != null)
                            ev();
                        break;
                    }
                case COMMAD_RELOAD:
                    var reloadedEv = this.OnReloadRequested;
                    if (reloadedEv != null)
                        reloadedEv();
                    break;
                default:
                    // Unknown names return false without raising any event.
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Splits "k=v&amp;k2=v2" into a dictionary, where a later duplicate key overwrites an
        /// earlier one. Empty pieces are dropped at both levels, so a pair with no key or no value,
        /// such as "size=" or "=5", is skipped.
        /// </summary>
        private Dictionary<string, string> ParseArgs(string args)
        {
            var res = new Dictionary<string, string>();
            foreach (var pair in args.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2)
                    continue;
                else if (parts.Length == 2)
                    res[parts[0]] = parts[1];
                else
                {
                    // Values that contain '=' are rejoined: "msg=a=b" gives parts [msg, a, b] and
                    // the value "a=b". Because empty parts were removed, consecutive '=' collapse,
                    // so "msg=a==b" also gives "a=b".
                    StringBuilder sb = new StringBuilder();
                    for (int i = 1; i < parts.Length; i++)
                    {
                        sb.AppendFormat("{0}=", parts[i]);
                    }

                    // Drops the '=' appended after the last part.
                    sb.Remove(sb.Length - 1, 1);
                    res[parts[0]] = sb.ToString();
                }
            }
            return res;
        }

        /// <summary>
        /// Error details built from the argument map of an "error" command.
        /// </summary>
        public sealed class ErrorData
        {
            public string ErrorMessage { get; internal set; }
            public int Line { get; internal set; }
            public int? Column { get; internal set; }
            public string Trace { get; internal set; }

            /// <summary>
            /// line and msg are required, and line must also be an integer, or this throws. trace
            /// is optional, and Column is set only when present and a valid integer; otherwise it
            /// stays null.
            /// </summary>
            internal ErrorData(Dictionary<string, string> map)
            {
                this.Line = int.Parse(map[ARG_LINE_NUMBER]);
                this.ErrorMessage = map[ARG_MESSAGE];
                if (map.ContainsKey(ARG_TRACE))
                    this.Trace = map[ARG_TRACE];

                int colIndex;
                if (map.ContainsKey(ARG_COLUMN_NUMBER) && int.TryParse(map[ARG_COLUMN_NUMBER], out colIndex))
                    this.Column = colIndex;
            }
        }

        /// <summary>
        /// Sets the listed events to null so the parser no longer holds references to their
        /// subscribers; OnScriptWarning is left attached.
        /// </summary>
        public virtual void Dispose()
        {
            OnChapterInitialized = null;
            OnFontFamilySet = null;
            OnFontSizeSet = null;
            OnHtmlReady = null;
            OnNextChapterRequested = null;
            OnNightModeChanged = null;
            OnPageChanged = null;
            OnPrevChapterRequested = null;
            OnRepositionFixer = null;
            OnScriptError = null;
            OnScriptErrorNew = null;
            OnSettingsSet = null;
            OnCommandReceived = null;
            OnImageLoadRequested = null;
            OnSelectionStarted = null;
            OnError = null;
            OnReloadRequested = null;
        }
    }
}
