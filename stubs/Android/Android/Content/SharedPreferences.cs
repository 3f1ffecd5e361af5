// Stand-in for the shared preferences behind Mono.Android's Context.GetSharedPreferences: one
// instance per file, values written to the file (XML, as Android's) on every commit or apply.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
	internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> Open_ = new Dictionary<string, SharedPreferences>();

		readonly string _path;
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		SharedPreferences(string path)
		{
			_path = path;
			if (File.Exists(path))
			{
				foreach (var element in XDocument.Load(path).Root.Elements())
				{
					var name = (string)element.Attribute("name");
					var value = (string)element.Attribute("value");
					switch (element.Name.LocalName)
					{
						case "boolean": _values[name] = bool.Parse(value); break;
						case "int": _values[name] = int.Parse(value, CultureInfo.InvariantCulture); break;
						case "long": _values[name] = long.Parse(value, CultureInfo.InvariantCulture); break;
						case "float": _values[name] = float.Parse(value, CultureInfo.InvariantCulture); break;
						default: _values[name] = element.Value; break;
					}
				}
			}
		}

		internal static SharedPreferences Open(string path)
		{
			lock (Open_)
			{
				if (!Open_.TryGetValue(path, out var preferences))
				{
					preferences = new SharedPreferences(path);
					Open_[path] = preferences;
				}

				return preferences;
			}
		}

		public IDictionary<string, object> All { get { lock (_values) return new Dictionary<string, object>(_values); } }

		public bool Contains(string key) { lock (_values) return _values.ContainsKey(key); }

		public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
		public float GetFloat(string key, float defValue) => Get(key, defValue);
		public int GetInt(string key, int defValue) => Get(key, defValue);
		public long GetLong(string key, long defValue) => Get(key, defValue);
		public string GetString(string key, string defValue) => Get(key, defValue);

		T Get<T>(string key, T defValue)
		{
			lock (_values)
			{
				return _values.TryGetValue(key, out var value) && value is T typed ? typed : defValue;
			}
		}

		public ISharedPreferencesEditor Edit() => new Editor(this);

		void Write(Dictionary<string, object> changes, ISet<string> removals, bool clear)
		{
			lock (_values)
			{
				if (clear)
				{
					_values.Clear();
				}

				foreach (var key in removals)
				{
					_values.Remove(key);
				}

				foreach (var change in changes)
				{
					_values[change.Key] = change.Value;
				}

				var root = new XElement("map", _values.Select(pair => ToElement(pair.Key, pair.Value)));
				Directory.CreateDirectory(Path.GetDirectoryName(_path));
				new XDocument(root).Save(_path);
			}
		}

		static XElement ToElement(string name, object value)
		{
			switch (value)
			{
				case bool b: return new XElement("boolean", new XAttribute("name", name), new XAttribute("value", b ? "true" : "false"));
				case int i: return new XElement("int", new XAttribute("name", name), new XAttribute("value", i.ToString(CultureInfo.InvariantCulture)));
				case long l: return new XElement("long", new XAttribute("name", name), new XAttribute("value", l.ToString(CultureInfo.InvariantCulture)));
				case float f: return new XElement("float", new XAttribute("name", name), new XAttribute("value", f.ToString("R", CultureInfo.InvariantCulture)));
				default: return new XElement("string", new XAttribute("name", name), Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences _owner;
			readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
			readonly HashSet<string> _removals = new HashSet<string>();
			bool _clear;

			public Editor(SharedPreferences owner) { _owner = owner; }

			public ISharedPreferencesEditor PutBoolean(string key, bool value) { _changes[key] = value; return this; }
			public ISharedPreferencesEditor PutFloat(string key, float value) { _changes[key] = value; return this; }
			public ISharedPreferencesEditor PutInt(string key, int value) { _changes[key] = value; return this; }
			public ISharedPreferencesEditor PutLong(string key, long value) { _changes[key] = value; return this; }
			public ISharedPreferencesEditor PutString(string key, string value) { _changes[key] = value; return this; }
			public ISharedPreferencesEditor Remove(string key) { _removals.Add(key); _changes.Remove(key); return this; }
			public ISharedPreferencesEditor Clear() { _clear = true; return this; }

			public bool Commit()
			{
				_owner.Write(_changes, _removals, _clear);
				return true;
			}

			public void Apply() => Commit();
		}
	}
}
