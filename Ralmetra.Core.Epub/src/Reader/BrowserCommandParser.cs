/*
 * Turns string messages posted by the reader's page script into typed .NET events. CommandReceived
 * accepts two forms. The first is cmd:name|key=value&key=value, which is split into a name and an
 * argument map and dispatched by InterpretCommand. The second is warn:text, which goes to
 * OnScriptWarning. Any other string is ignored. Parsing failures such as a missing key or a
 * non-numeric value do not escape; they are reported through OnError.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Ralmetra.Core.Epub.Reader
{
	public class BrowserCommandParser : IDisposable
    {
        public event Action OnHtmlReady;
        public event Action<CurrentPositionData> OnChapterInitialized;
        public event Action<CurrentPositionData> OnPageChanged;
        /// <summary>
        /// Receives the script's error message and its line number, in that order.
        /// </summary>
        public event Action<string, int> OnScriptError;
        public event Action<bool> OnNightModeChanged;
        public event Action<int> OnFontSizeSet;
        public event Action<string> OnFontFamilySet;
        public event Action OnPrevChapterRequested;
        public event Action OnNextChapterRequested;
        public event Action<int> OnRepositionFixer;
        public event Action<bool> OnSettingsSet;
        public event Action<string> OnScriptWarning;
        public event Action<string> OnCommandReceived;
        public event Action<int, string> OnImageLoadRequested;
        public event Action OnSelectionStarted;
        public event Action<Exception> OnError;

        /// <summary>
        /// A private delegate, not an event, so only this class can set it; the reload command
        /// invokes it.
        /// </summary>
        private Action OnReloadRequested;

        /// <summary>
        /// Null or empty messages are ignored. OnCommandReceived sees every non-empty cmd: payload
        /// before its name or arguments are parsed, even when the name turns out to be unknown.
        /// </summary>
        public void CommandReceived(string cmd)
        {
            if (string.IsNullOrEmpty(cmd))
                return;

            try
            {

                if (cmd.StartsWith("cmd:"))
                {
                    var command = cmd.Substring("cmd:".Length);
                    if (string.IsNullOrEmpty(command))
                        return;
                    if (OnCommandReceived != null)
                        OnCommandReceived(command);

                    // Only the first vertical bar separates the name from the arguments. For
                    // cmd:font|size=18&family=Serif the name is font and the map holds size and
                    // family. With no bar, or nothing after it, the map is empty.
                    var index = command.IndexOf("|");
                    var commandName = index == -1 ? command : command.Substring(0, index);
                    var commandArgs = index == -1 ? string.Empty : command.Substring(index + 1);
                    var map = string.IsNullOrEmpty(commandArgs) ? new Dictionary<string, string>() : ParseArgs(commandArgs);

                    // The raw message is passed along with the parsed name so overriding versions
                    // can inspect it.
                    InterpretCommand(cmd, commandName, map);
                }
                else if (cmd.StartsWith("warn:"))
                {
                    var content = cmd.Substring("warn:".Length);
                    if (string.IsNullOrEmpty(content))
                        return;

                    if (OnScriptWarning != null)
                        OnScriptWarning(content);
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown by the OnError handler itself are swallowed, so a failing
                // subscriber does not turn a bad message into an unhandled exception.
                if (OnError != null)
                {
                    try
                    {
                        OnError(ex);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Maps a command name to its event. It returns false for an unknown name, so a derived
        /// class can call this version and handle the names it leaves. Required arguments are read
        /// with the map indexer and int.Parse or bool.Parse, so a missing key or a malformed value
        /// throws and ends up in CommandReceived's error path.
        /// </summary>
        protected virtual bool InterpretCommand(string cmd, string commandName, Dictionary<string, string> map)
        {
            switch (commandName)
            {
                case "ready":
                    if (OnHtmlReady != null)
                        OnHtmlReady();
                    break;
                
                case "initialized":
                    if (OnChapterInitialized != null)
                    {
                        // Arguments are parsed only when a handler is attached, so a malformed
                        // initialized message passes unnoticed when there is no subscriber.
                        var total = int.Parse(map["total"]);
                        var words = int.Parse(map["words"]);
                        var first = int.Parse(map["first"]);
                        var last = int.Parse(map["last"]);
                        var fp = int.Parse(map["fp"]);
                        var lastFp = int.Parse(map["last-fp"]);

                        // A freshly initialized chapter reports zero words read. Here total
                        // becomes PageInChapter and words becomes WordsTillChunkEnd.
                        OnChapterInitialized(new CurrentPositionData { FirstVisibleWordIndex = first, LastVisibleWordIndex = last, PageInChapter = total, PositionInFile = fp, WordsRead = 0, WordsTillChunkEnd = words, LastVisiblePositionInFile = lastFp });
                    }
                    break;
                
                case "position":
                    if (OnPageChanged != null)
                    {
                        var fp = int.Parse(map["fp"]);
                        var words = int.Parse(map["words"]);
                        var page = int.Parse(map["page"]);
                        var left = int.Parse(map["left"]);
                        var first = int.Parse(map["first"]);
                        var last = int.Parse(map["last"]);
                        var lastFp = int.Parse(map["last-fp"]);

                        // Here words becomes WordsRead and left becomes WordsTillChunkEnd, unlike
                        // initialized, where words is the remaining count.
                        OnPageChanged(new CurrentPositionData { FirstVisibleWordIndex = first, LastVisibleWordIndex = last, PageInChapter = page, PositionInFile = fp, WordsRead = words, WordsTillChunkEnd = left, LastVisiblePositionInFile = lastFp });
                    }
                    break;
                
                case "error":
                    if (OnScriptError != null)
                    {
                        var line = int.Parse(map["line"]);
                        var msg = map["msg"];
                        
                        OnScriptError(msg, line);
                    }
                    break;
                
                case "next-chapter":
                    if (OnNextChapterRequested != null)
                        OnNextChapterRequested();
                    break;
                
                case "prev-chapter":
                    if (OnPrevChapterRequested != null)
                        OnPrevChapterRequested();
                    break;
                
                case "night":
                    // Unlike most cases, mode is parsed before the handler check, as top is for
                    // fixer-top, so a bad message reaches OnError even with no subscriber. The
                    // handler is copied to a local and read only once.
                    var nightCallback = OnNightModeChanged;
                    var isNight = bool.Parse(map["mode"]);
                    if (nightCallback != null)
                        nightCallback(isNight);
                    break;
                
                case "font":
                    // size and family are optional and handled independently, so one message may
                    // set either or both.
                    if (map.ContainsKey("size"))
                    {
                        var async = int.Parse(map["size"]);
                        if (OnFontSizeSet != null)
                            OnFontSizeSet(async);
                    }
                    if (map.ContainsKey("family"))
                        if (OnFontFamilySet != null)
                            OnFontFamilySet(map["family"]);
                    break;
                
                case "fixer-top":
                    var top = int.Parse(map["top"]);
                    var fixerCallback = OnRepositionFixer;
                    if (fixerCallback != null)
                        fixerCallback(top);
                    break;
                
                case "settings":
                    // bool.Parse accepts true or false in any letter case.
                    if (OnSettingsSet != null)
                        OnSettingsSet(bool.Parse(map["reload"]));
                    break;
                
                case "load-image":
                    // Both index and src are required, even when no handler is attached.
                    var index = int.Parse(map["index"]);
                    var src = map["src"];
                    if (OnImageLoadRequested != null)
                        OnImageLoadRequested(index, src);
                    break;
                case "selection-start":
                    if (OnSelectionStarted != null)
                        OnSelectionStarted();
                    break;
                case "reload":
                    if (OnReloadRequested != null)
                        OnReloadRequested();
                    break;
                
                default:
                    return false;
            }
            return true;
        }
        
        /// <summary>
        /// Splits on ampersand, then on equals, and drops empty pieces, so a pair with no value
        /// such as key= is discarded. Extra pieces are rejoined with equals, so msg=a=b maps msg to
        /// a=b. A repeated key keeps its last value.
        /// </summary>
        private Dictionary<string, string> ParseArgs(string args)
        {
            var dict = new Dictionary<string, string>();
            foreach (var a in args.Split(new [] {'&'}, StringSplitOptions.RemoveEmptyEntries))
            {
                var spl = a.Split(new [] {'='}, StringSplitOptions.RemoveEmptyEntries);
                if (spl.Length >= 2)
                {
                    if (spl.Length == 2)
                    {
                        dict[spl[0]] = spl[1];
                    }
                    else
                    {
                        var sb = new StringBuilder();
                        for (var i = 1; i < spl.Length; i++)
                        {
                            sb.AppendFormat("{0}=", spl[i]);
                        }
                        // Drops the equals sign appended after the final piece.
                        sb.Remove(sb.Length - 1, 1);
                        dict[spl[0]] = sb.ToString();
                    }
                }
            }
            return dict;
        }
        
        /// <summary>
        /// Virtual so derived parsers can release their own subscriptions. This version nulls each
        /// listed event and the private reload callback.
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
            OnSettingsSet = null;
            OnCommandReceived = null;
            OnImageLoadRequested = null;
            OnSelectionStarted = null;
            OnError = null;

            OnReloadRequested = null;
        }
    }
}
