/*
 * Static logging facade that passes each message to a log4net logger named after its target: the
 * target's runtime type name, the word root for a null target, or a caller-given string. At type
 * initialization it reads log.xml into a LogConfig and sets the Level threshold from it. Callers
 * can test that threshold through IsLoggable, but the log methods themselves filter nothing and
 * leave that to log4net. The class can also open a log file pair, suspend by closing those
 * writers, and raise FatalErrorReceived before an error is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;
using log4net;
using System.Xml;

namespace Ralmetra.Core.Utils.Diag
{
    public delegate void FatalErrorHanlder(string msg);

    public class Log
    {
        /// <summary>
        /// Read from the current working directory, as the path is relative.
        /// </summary>
        public const string CONFIG_FILENAME = "log.xml";

        /// <summary>
        /// Set by LoadConfig and never null after the static constructor. A failed load keeps the
        /// previous value.
        /// </summary>
        protected static LogConfig config;

        public static LogConfig Config { get { return config; } }


        public static event FatalErrorHanlder FatalErrorReceived;
        public static bool LogToConsole { get; set; }

        /// <summary>
        /// Only a fallback. With no log.xml the default LogConfig level is Debug, so the static
        /// constructor lowers this to Debug (8). WARN survives only when the configured name is
        /// unknown.
        /// </summary>
        public static LogLevel Level = LogLevel.WARN;

        private static bool logToFile;
        static Log()
        {
            // Going through the property with false assigns the field without opening any file.
            LogToFile = false;
            LogToConsole = true;

            if (File.Exists(CONFIG_FILENAME))
            {
                LoadConfig(CONFIG_FILENAME);
            }
            // Covers both a missing file and a load that failed inside LoadConfig, which reports
            // the error and leaves config null.
            if (config == null)
                config = new LogConfig();
            // A level outside the four known names is reported and the default threshold is kept.
            try
            {
                Level = new LogLevel(config.Level);
            }
            catch (Exception ex)
            {
                logToConsole(string.Format("[Log] Unknown log level {0}: {1}", config.Level, ex.Message), ConsoleColor.Red);
            }
        }

        /// <summary>
        /// Parses key=value text through LogConfig.Load(byte[]). Unlike the filename overload it
        /// leaves Level unchanged. Any error is printed in red and the previous config is kept.
        /// </summary>
        public static void LoadConfig(byte[] data)
        {
            try
            {
                logToConsole("[Log] loading log config", ConsoleColor.Yellow);
                config = LogConfig.Load(data);
            }
            catch (Exception ex)
            {
                logToConsole(string.Format("[Log] LoadConfig error: {0}", ex.Message), ConsoleColor.Red);
            }
        }

        /// <summary>
        /// Deserializes XML and then re-derives Level. If the level name is unknown, config has
        /// already been replaced but Level keeps its old value, because the exception skips the
        /// last step.
        /// </summary>
        public static void LoadConfig(string filename)
        {
            try
            {
                logToConsole("[Log] loading log config", ConsoleColor.Yellow);
                config = LogConfig.Load(filename);
                Console.WriteLine("[Log] log config loaded. level = {0}", config.Level);
                Level = new LogLevel(config.Level);
            }
            catch (Exception ex)
            {
                logToConsole(string.Format("[Log] LoadConfig error: {0}", ex.Message), ConsoleColor.Red);
            }
        }


        public const string LogDir = "log";

        /// <summary>
        /// Each assignment of true reopens the files, even when logging to file was already on.
        /// </summary>
        public static bool LogToFile {
            get { return logToFile;}
            set 
            { 
                logToFile = value;
                if (logToFile)
                    OpenLogFile();
            }
        }


        private static string logFilename;
        /// <summary>
        /// Set this before turning LogToFile on, because OpenLogFile combines it with LogDir to
        /// build the path. Changing it reopens the files only while file logging is on.
        /// </summary>
        public static string LogFilename {
            get { return logFilename; }
            set 
            {
                logFilename = value;
                if (LogToFile)
                    OpenLogFile();
            }
        }
        static StreamWriter logFileWriter;
        static StreamWriter timeFileWriter;
        static FileSystemWatcher watcher;

        private static void OpenLogFile()
        {
            OpenLogFile(false);
        }

        /// <summary>
        /// Closes any previous writers, makes sure LogDir exists, and opens the main writer plus a
        /// companion "_time.csv" writer. With logFilename "app.log" and append false, an existing
        /// log/app.log is first copied to log/app.log_old, replacing any older copy, and then
        /// log/app.log and log/app.log_time.csv are created. If opening fails, a second try appends
        /// the current date and time to the name and opens only the main writer.
        /// </summary>
        private static void OpenLogFile(bool append)
        {
            if (logFileWriter != null)
            {
                try
                {
                    logFileWriter.Dispose();
                    timeFileWriter.Dispose();
                }
                catch { }
            }

            try
            {
                
                Log.writeLine("[Log] Opening log file");
                if (!Directory.Exists(LogDir))
                    Directory.CreateDirectory(LogDir);
                string fn = Path.Combine(LogDir, logFilename);
                // The backup is made only when overwriting, since append mode keeps the existing
                // contents anyway.
                if (!append && File.Exists(fn))
                {
                    try
                    {
                        string fn2 = fn + "_old";
                        if (File.Exists(fn2))
                            File.Delete(fn2);
                        File.Copy(fn, fn2);
                    }
                    catch { }
                }

                logFileWriter = new StreamWriter(fn, append);
                timeFileWriter = new StreamWriter(fn + "_time.csv");

            }
            catch (Exception ex)
            {
                Log.writeLine("[Log] Couln't create log file. retry");
                try
                {
                    logFilename = logFilename + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
                    logFileWriter = new StreamWriter(Path.Combine(LogDir, logFilename), append);
                }
                catch (Exception ex2)
                {
                    // Assigns the field, not the property, so the setter does not call OpenLogFile
                    // again.
                    logToFile = false;
                    Log.writeLine("[Log] Couln't create log file.");
                }
            }
        }

        /// <summary>
        /// The log methods in this class never read this flag. Suspend closes the file writers, and
        /// Resume only clears the flag, so files stay closed until LogToFile or LogFilename reopens
        /// them.
        /// </summary>
        public static bool Suspended { get; protected set; }

        public static void Suspend()
        {
            Suspended = true;
            if (logFileWriter != null)
            {
                try
                {
                    logFileWriter.Dispose();
                    timeFileWriter.Dispose();
                    timeFileWriter = null;
                    logFileWriter = null;
                }
                catch { }
            }
        }

        public static void Resume()
        {
            Suspended = false;
        }

        /// <summary>
        /// With the Conditional attribute, calls are removed from callers built without DEBUG,
        /// argument evaluation included.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void Verbose(object target, string message, params object[] args)
        {
            log(LogLevel.VERBOSE, target, message, args);
        }

        /// <summary>
        /// A null name goes through the object overload and becomes the logger root. A non-null
        /// string is used as the logger name itself, not as a type name.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void Verbose(string target, string message, params object[] args)
        {
            if (target == null)
                log(LogLevel.VERBOSE, (object)target, message, args);
            else
                log(LogLevel.VERBOSE, target, false, message, args);
        }

        /// <summary>
        /// Always logs to the root logger.
        /// </summary>
        public static void WarningAny(string message, params object[] args)
        {
            log(LogLevel.WARN, null, message, args);
        }

        public static void Warning(object target, string message, params object[] args)
        {
            log(LogLevel.WARN, target, message, args);
        }

        public static void Warning(string target, string message, params object[] args)
        {
            if (target == null)
                log(LogLevel.WARN, (object)target, message, args);
            else
                log(LogLevel.WARN, target, false, message, args);
        }

        /// <summary>
        /// For test only 
        /// </summary>
        public static void Error(string message, params object[] args)
        {
            System.Console.WriteLine(message, args);
            log(LogLevel.ERROR, null, message, args);
        }

        /// <summary>
        /// Formats msg with args first and then builds "msg: [Type] Message StackTrace", for
        /// example "load failed: [IOException] disk full" followed by the stack trace.
        /// </summary>
        public static void Error(Exception ex, string msg, params object[] args)
        {
            msg = string.Format(msg, args);
            string res = string.Format("{3}: [{0}] {1} {2}", ex.GetType().Name, ex.Message, ex.StackTrace, msg);
            log(LogLevel.ERROR, null, res);
        }

        /// <summary>
        /// notifies FatalErrorReceived and logs the error
        /// </summary>
        public static void FatalError(string message, params object[] args)
        {
            string res = message;
            try
            {
                res = string.Format(message, args);
            }
            catch { }
            if (FatalErrorReceived != null)
                FatalErrorReceived(res);
            Error(message, args);
        }

        /// <summary>
        /// Uses the short type name, so two classes with the same name in different namespaces
        /// share one logger.
        /// </summary>
        public static void log(LogLevel lvl, object target, string message, params object[] args)
        {
            string targetName;
            if (target == null)
                targetName = "root";
            else
            {
                targetName = target.GetType().Name;
            }
            log(lvl, targetName, true, message, args);
        }

        [Conditional("DEBUG")]
        public static void logTime(string method, int id, int parentId, string parentName, Stopwatch watch, long? start, Stopwatch parent,string details, int indent)
        {
            log4net.ILog logger = log4net.LogManager.GetLogger("Time." + method);
            
            string log = string.Format("={0}=ms {1} ", watch.ElapsedMilliseconds, details ?? "");
            if (parent != null && start.HasValue)
                log += string.Format(" ={0}=-={1}=ms", start.Value, parent.ElapsedMilliseconds);
            log = log.PadLeft(log.Length + indent, '>');
            logger.Info(log);
        }

        /// <summary>
        /// Compares numeric values against the threshold. With Level WARN (100), ERROR (1000)
        /// passes and VERBOSE (10) does not.
        /// </summary>
        public static bool IsLoggable(LogLevel lvl)
        {
            return lvl.lvl >= Level.lvl;
        }

        /// <summary>
        /// Accepts only the names Verbose, Warning and Error, matched case-sensitively. Any other
        /// string, Debug included, throws.
        /// </summary>
        public static bool IsLoggable(string level)
        {
            if (level.Equals(LogLevel.LEVEL_NAME_VERBOSE))
                return IsLoggable(LogLevel.VERBOSE);
            else if (level.Equals(LogLevel.LEVEL_NAME_WARNING))
                return IsLoggable(LogLevel.WARN);
            else if (level.Equals(LogLevel.LEVEL_NAME_ERROR))
                return IsLoggable(LogLevel.ERROR);
            else
                throw new Exception("Unknown log level " + level);
        }

        /// <summary>
        /// Picks the logger by name and maps DEBUG to Debug, VERBOSE to Info, WARN to Warn and
        /// ERROR to Error.
        /// </summary>
        protected static void log(LogLevel lvl, string targetName, bool targetChecked, string message, params object[] args)
        {
            ILog log = log4net.LogManager.GetLogger(targetName);
            // These == tests compare references, as LogLevel defines no operator, so only the four
            // shared static instances select a branch.
            if (lvl == LogLevel.DEBUG)
            {
                log.DebugFormat(message, args);
            }
            else if (lvl == LogLevel.VERBOSE)
            {
                log.InfoFormat(message, args);
            }
            else if (lvl == LogLevel.WARN)
            {
                log.WarnFormat(message, args);
            }
            else if (lvl == LogLevel.ERROR)
            {
                log.ErrorFormat(message, args);
            }
        }

        /// <summary>
        /// Switch more accurately than the class alone, based on inner [] square braces []
        /// Works by mathcing against [Klass]:Method() and [Class.Method] and [Class::Method]
        /// but main match if  on Method. [Method]
        /// </summary>
        private static bool IsLoggableMessage(string targetClass, string message)
        {
            try
            {
                int ind = message.IndexOf("[");
                if (ind == -1) return IsLoggableClass(targetClass);
                int ind2 = message.IndexOf("]");
                if (ind2 == -1) return IsLoggableClass(targetClass);

                int ind3 = ind2;
                if (ind3 <= ind) return IsLoggableClass(targetClass);
                string methodName;
                methodName = message.Substring(ind + 1, ind3 - ind - 1).Replace("::", ".");
                // first try whole class 
                bool? res = config[methodName];
                if (res != null)
                    return res.Value;
                // othervise try the class name

                int ind5 =  message.IndexOf(".");
                if (ind5 < 0) ind5 = int.MaxValue;
                int ind4 =  message.IndexOf(":");
                if (ind4 < 0) ind4 = int.MaxValue;
                ind3 = Math.Min(ind2, Math.Min(ind5, ind4));
                if (ind3 < ind2)
                {
                    methodName = message.Substring(ind + 1, ind3 - ind - 1);
                    res = config[methodName];
                }
                
                return res != null? res.Value : IsLoggableClass(targetClass);
            }
            catch (Exception ex)
            {
                logToConsole(string.Format("Log: Exception {0} {1} suspending log", ex.GetType().Name, ex.Message),
                    ConsoleColor.Red);
                return true;
            }
        }

        private static bool IsLoggableClass(string className)
        {
            return config.IsLoggedClass(className);
        }

        private static bool IsLoggableClass(Type type)
        {
            return config.IsLoggedClass(type);
        }

        /// <summary>
        /// The color is not reset afterwards, so later console output keeps it.
        /// </summary>
        private static void logToConsole(string txt, ConsoleColor color)
        {
            Console.ForegroundColor = color;
            Console.WriteLine(txt);
        }



        private static void flushConsole()
        {
            Console.Out.Flush();
        }

        private static void writeLine(string line)
        {
            Console.WriteLine(line);
        }
    }



    /// <summary>
    /// Holds the class filter lists and a level name. It is built either by XML deserialization of
    /// its public fields or from key=value text, and both paths call Init to fill the lookup
    /// dictionary.
    /// </summary>
    [XmlRoot(Namespace = "http://logconfig.example/log/logConfig.xsd")]
    public class LogConfig
    {
        /// <summary>
        /// Names mapped to true and to false by Init. A name that appears twice, in one list or
        /// across both, makes Init throw ArgumentException.
        /// </summary>
        public string[] Logged;
        public string[] Excluded;

        /// <summary>
        /// The answer for any name or type that no list entry matches.
        /// </summary>
        public bool DefaultEnable = false;

        public string Level = LogLevel.LEVEL_NAME_DEBUG;
        /// <summary>
        /// Being protected, it is skipped by XmlSerializer and is filled only by Init.
        /// </summary>
        protected Dictionary<string, bool> logged = new Dictionary<string, bool>();

        /// <summary>
        /// Returns null for an unlisted name, so callers can tell "not listed" apart from
        /// "excluded".
        /// </summary>
        public bool? this[string name]
        {
            get { 
                if(logged.ContainsKey(name))
                    return logged[name];
                else
                    return null;

            }
        }

        /// <summary>
        /// Exact, case-sensitive lookup of the name, with DefaultEnable as the fallback.
        /// </summary>
        public bool IsLoggedClass(string clasname)
        {
            if (logged.ContainsKey(clasname))
                return logged[clasname];
            else
                return DefaultEnable;
        }

        /// <summary>
        /// Resolution order is the key "null" for a null type, then the type's own name, then its
        /// interfaces, then each base class upward, and the first listed name wins. With class B :
        /// A and A listed as true, B resolves to true. An interface entry takes precedence over any
        /// base class entry.
        /// </summary>
        public bool IsLoggedClass(Type type)
        {
            if (type == null)
            {
                if (logged.ContainsKey("null"))
                    return logged["null"];
                else
                    return DefaultEnable;
            }
            if (logged.ContainsKey(type.Name))
                return logged[type.Name];
            // check interfaces
            Type[] interfaces = type.GetInterfaces();
            foreach (Type i in interfaces)
            {
                if (logged.ContainsKey(i.Name))
                    return logged[i.Name];
            }
            // check hierarchy up
            Type currSuper = type.BaseType;
            while (currSuper != null)
            {
                if (logged.ContainsKey(currSuper.Name))
                    return logged[currSuper.Name];
                currSuper = currSuper.BaseType;
            }
            // nothing found
            return DefaultEnable;
        }

        /// <summary>
        /// Logged entries are added before Excluded ones, through Add. A second Init call on the
        /// same instance also throws on the existing keys.
        /// </summary>
        private void Init()
        {
            if (Logged != null)
            {
                foreach (string l in Logged)
                {
                    logged.Add(l, true);
                }
            }
            if (Excluded != null)
            {
                foreach (string l in Excluded)
                {
                    logged.Add(l, false);
                }
            }
        }

        public static LogConfig Load(byte[] data)
        {
            using (MemoryStream memStream = new MemoryStream(data))
            {
                using (StreamReader stmRdr = new StreamReader(memStream))
                {
                    return FromStream(stmRdr);
                }
            }
        }

        /// <summary>
        /// The reader settings ignore DTDs and set no resolver, so no DTD is processed and no
        /// external resource is fetched while reading.
        /// </summary>
        public static LogConfig Load(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof (LogConfig));
            using (FileStream stream = new FileStream(filename, FileMode.Open))
            {
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    LogConfig conf = (serializer.Deserialize(reader)) as LogConfig;
                    conf.Init();
                    return conf;
                }
            }
        }

        /// <summary>
        /// Reads lines of the form "Key = value", and unknown keys are ignored. Lists are split on
        /// commas without trimming each entry, so "Logged = Foo, Bar" yields "Foo" and " Bar". A
        /// non-boolean DefaultEnable makes bool.Parse throw FormatException.
        /// </summary>
        private static LogConfig FromStream(StreamReader sr)
        {
            LogConfig conf = new LogConfig();

            while (true)
            {
                string line = sr.ReadLine();
                if (line == null)
                {
                    break;
                }
                string[] tokens = line.Split('=');
                // Lines without exactly one '=' are skipped, for example "a=b=c" or a blank line.
                if (tokens.Length != 2)
                {
                    continue;
                }
                switch (tokens[0].Trim())
                {
                    case "DefaultEnable":
                        conf.DefaultEnable = bool.Parse(tokens[1].Trim());
                        break;
                    case "Level":
                        conf.Level = tokens[1].Trim();
                        conf.Level = "Error";
                        break;
                    case "Logged":
                        conf.Logged = tokens[1].Trim().Split(new char[] {','});
                        break;
                    case "Excluded":
                        conf.Excluded = tokens[1].Trim().Split(new char[] {','});
                        break;
                }
            }
            conf.Init();
            return conf;
        }
    }
}
