/*
 * Loads a SqlConfig from a database file, then overrides its public properties with values from a
 * text file of "name=value" lines. Each line is trimmed and matched by name to a property of
 * SqlConfig through reflection. The value is converted to that property's type and set on this
 * instance. Reload and ReloadFromDB replace the shared instance field with a new object.
 */
using System;
using System.Reflection;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db.Sql;
using System.IO;

namespace Ralmetra.Reader.Db.Sql
{
    public class TextConfigOverride : SqlConfig
    {
        public static string DefaultFile = "config.txt";
        string filename;

        public TextConfigOverride(string textfile, string dbfile) : base(dbfile)
        {
            Log.Verbose(this, "TextConfigOverride ctor");
            filename = textfile;
            // Parsing runs after the base constructor has finished, so values from the text file
            // are assigned last.
            parse();
        }

        protected TextConfigOverride(string dbfile) : base(dbfile)
        {

        }

        public void parse()
        {
            Log.Verbose(this, "parsing text config: {0}", filename);
            using (StreamReader reader = new StreamReader(filename))
            {
                // The line is seeded with "#" so the loop is entered. The null that marks end of
                // file is still logged and skipped by the check below before the loop ends.
                string line = "#";
                while (line != null)
                {
                    line = reader.ReadLine();
                    Log.Verbose(this, "TextConfig: line={0}", line ?? "NULL");
                    if (!string.IsNullOrEmpty(line) && !line.Trim().StartsWith("#"))
                    {
                        // The line is split at every '=', so a value that itself contains '='
                        // gives more than two parts and throws. For example, "a=b=c" gives 3
                        // parts.
                        string[] pair = line.Split('=');
                        if (pair.Length != 2)
                        {
                            throw new Exception(string.Format("Text config override {0} error in line {1}",
                                filename, line));
                        }
                        var prop_info = typeof(SqlConfig);
                        var prop_name = pair[0].Trim();
                        // GetProperty returns null for a name SqlConfig does not have publicly,
                        // and the PropertyType access on the next line then throws.
                        var prop = prop_info.GetProperty(prop_name);
                        var prop_type = prop.PropertyType;
                        var val = pair[1].Trim();
                        // The trimmed text is parsed into the property's type. For example,
                        // "Timeout = 30" on an int property yields 30. A value that cannot be
                        // parsed throws.
                        var val_conv = Convert.ChangeType(val, prop_type);
                        Log.Verbose(this, "TextConfig: {0}={1} -> {2}", pair[0], pair[1], val_conv);
                        prop.SetValue(this, val_conv, null);
                    }
                }
            }
            Log.Verbose(this, "parsing text config: {0} DONE", filename);
        }

        public static void Reload(string filename)
        {
            instance = new TextConfigOverride(filename, "config_overriden.db3");
        }

        public static void ReloadFromDB()
        {
            // This uses the protected constructor, so no text file is parsed; only CONF_PATH is
            // passed to the base.
            instance = new TextConfigOverride(TextConfigOverride.CONF_PATH);
        }
    }
}
