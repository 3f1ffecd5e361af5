/*
 * Keeps name-value pairs as text in the KVStore table and maps whole objects onto it by
 * reflection. An object's property keys have the form TypeName.Property, or TypeName/id.Property
 * when an id is given. Lists also keep a TypeName.List entry holding the item ids joined with ';'.
 * Save, Load and Delete walk the same public instance properties, and SaveList, LoadList and
 * DeleteList build on them. Writes use the base class's update-then-insert path, so storing a key
 * that has no row yet creates one.
 */
namespace Ralmetra.Reader.Db.Sql
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Text;

    /// <summary>Przechowuje pary klucz-wartość, w którym wartość zapisywana jest w postaci teksu.
    /// <para />Uwaga: Klasa NIE używa żadnych cache'y.</summary>
    public class SqlKeyValueStore : AAutoFillSettingsDb
    {
        /// <summary>
        /// The key is spliced into the SQL text through {0}, while the value is bound as :val; this
        /// is why keys pass through escapeKey first.
        /// </summary>
        private const string QUERY_UPDATE = "UPDATE KVStore SET value = :val WHERE key = '{0}'";
        private const string QUERY_SELECT = "SELECT value FROM KVStore WHERE key = '{0}'";
        private const string QUERY_INSERT = "INSERT INTO KVStore(value, key) VALUES (:val, '{0}')";
        private const string QUERY_DELETE = "DELETE FROM KVStore WHERE key = '{0}'";
        public const string CreateCommand =
            @"create table KVStore(
	                key varchar(100) NOT NULL PRIMARY KEY,
	                value varchar(100) DEFAULT NULL
                );";

        /// <summary>Tworzy obiekt tego typu.</summary>
        public SqlKeyValueStore()
        {
        }

        /// <summary>
        /// Doubles each single quote so the key fits inside the quoted SQL literal; for example,
        /// A'b becomes A''b, and null stays null.
        /// </summary>
        private static String escapeKey( String key )
        {
            return key == null ? null : key.Replace( "'", "''" );
        }

        public Int32? GetInt( String key )
        {
            return this.getPropertyNullable<Int32>( escapeKey( key ) );
        }
        public String GetString( String key )
        {
            return this.getProperty<String>( escapeKey( key ) );
        }
        /// <summary>
        /// Returns false when the key has no row or holds NULL, because getProperty returns
        /// default(bool) in both cases.
        /// </summary>
        public Boolean GetBool( String key )
        {
            return this.getProperty<Boolean>( escapeKey( key ) );
        }

        public void SetString( String key, String val, Boolean allowNull )
        {
            this._updateProperty<String>( escapeKey( key ), val, allowNull );
        }
        /// <summary>
        /// This overload rejects null: the base updateProperty throws when val is null and nulls
        /// are not allowed.
        /// </summary>
        public void SetString( String key, String val )
        {
            SetString( key, val, false );
        }

        public void SetInt( String key, Int32 val )
        {
            this._updateProperty<Int32>( escapeKey( key ), val, false );
        }
        public void SetBool( String key, Boolean val )
        {
            this._updateProperty<Boolean>( escapeKey( key ), val, false );
        }

        #region implementacja metod abstrakcyjnych

        /// <summary>Format zapytania używanego do aktualizacji istniejącego wiersza w tabeli KVStore.</summary>
        protected override string UpdateQueryFormat
        {
            get { return QUERY_UPDATE; }
        }

        /// <summary>Format zapytania używanego do wyboru z tabeli KVStore.</summary>
        protected override string SelectQueryFormat
        {
            get { return QUERY_SELECT; }
        }

        protected override string InsertQueryFormat
        {
            get { return QUERY_INSERT; }
        }

        protected override string DeleteQueryFormat
        {
            get { return QUERY_DELETE; }
        }
        #endregion

        public void SaveList<T>( IList<T> list ) where T: IItemWithId
        {
            // Each item is stored under its runtime type name plus its id. For example, two items
            // with ids a and b are written under TypeName/a.* and TypeName/b.*, and then
            // TypeName.List is set to "a;b;" with a trailing separator.
            String key = typeof( T ).Name+".{0}";
            StringBuilder idstr = new StringBuilder();
            foreach ( var i in list )
            {
                idstr.Append( i.Id ).Append(";");
                this.Save(i,i.Id);
            }
            this.SetString( String.Format( key, "List" ), idstr.ToString() );
        }

        public void LoadList<T>( IList<T> list ) where T: class, IItemWithId,new()
        {
            String key = typeof( T ).Name + ".{0}";
            var idlist = this.GetString( String.Format( key, "List" ) );
            if ( idlist == null )
            {
                return;
            }
            // The trailing ';' written by SaveList leaves an empty last entry, which the empty
            // check below skips.
            var idarray = idlist.Split(';');
            foreach ( var id in idarray )
            {
                if (String.IsNullOrEmpty(id))
                {
                    continue;
                }
                var item = new T();
                this.Load( item, id );
                // An item whose Id comes back empty after loading is dropped rather than added to
                // the list.
                if (!String.IsNullOrEmpty(item.Id))
                {
                    list.Add( item );
                }
            }
        }

        public void Save<T>( T obj, String id = null )
        {
            var store = this;
            String key = obj.GetType().Name;

            if ( id != null )
            {
                key = key + "/" + id;
            }

            var prekey = key + ".{0}";
            // Every public instance property is written, read-only ones included, so each one must
            // be of a supported type.
            var properties = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach ( var property in properties )
            {
                var val = property.GetValue(obj,null);
                if ( property.PropertyType == typeof( Int32 ) )
                {
                    store.SetInt( String.Format(prekey,property.Name), (int)val );
                }
                else if ( property.PropertyType == typeof( Boolean ) )
                {
                    store.SetBool( String.Format(prekey,property.Name), (Boolean)val );
                }
                else if ( property.PropertyType == typeof( String ) )
                {
                    // This uses the overload that disallows null, so a null string property makes
                    // Save throw.
                    store.SetString( String.Format(prekey,property.Name), (String)val );
                }
                else if (property.PropertyType.IsEnum)
                {
                    // Enums are stored by their integer value through SetInt.
                    store.SetInt(String.Format(prekey, property.Name), (int)val);
                }
                else
                {
                    // Any other property type stops the save with an exception, and properties
                    // already written before it stay stored.
                    throw new Exception("unsupported property type");
                }
            }
        }

        public T Load<T>()where T : class, new()
        {
            return this.Load<T>( new T());
        }

        public T Load<T>( T result, String id = null ) where T: class
        {
            var store = this;
            String key = typeof( T ).Name;

            if ( id != null )
            {
                key = key + "/" + id;
            }

            var prekey = key + ".{0}";
            // Keys are built from the static type T, while Save uses the runtime type. Both must
            // therefore name the same class for values to round-trip.
            var properties = typeof( T ).GetProperties(BindingFlags.Instance| BindingFlags.Public);
            foreach ( var property in properties )
            {
                object val = null;
                if ( property.PropertyType == typeof( Int32 ) )
                {
                    val = store.GetInt( String.Format(prekey,property.Name) );
                }
                else if ( property.PropertyType == typeof( Boolean ) )
                {
                    val = store.GetBool( String.Format(prekey,property.Name) );
                }
                else if ( property.PropertyType == typeof( String ) )
                {
                    val = store.GetString( String.Format(prekey,property.Name) );
                }
                else if (property.PropertyType.IsEnum)
                {
                    val = store.GetInt(String.Format(prekey, property.Name));
                }
                else
                {
                    throw new Exception("unsupported property type");
                }
                // Read-only properties are read from the store but never assigned, so their values
                // come from the object itself.
                if (property.CanWrite)
                {
                    property.SetValue(result, val, null);
                }
            }

            return result;
        }

        /// <summary>Removes this item from the key=>value store</summary>
        public void Delete<T>( T obj, String id = null )
        {
            String key = obj.GetType().Name;

            if ( id != null )
            {
                key = key + "/" + id;
            }

            var prekey = key + ".{0}";
            var properties = obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            foreach ( var property in properties )
            {
                // Each property key is escaped before deleting, matching how the setters escaped
                // it when writing.
                this.deleteProperty( escapeKey( String.Format(prekey,property.Name) ) );
            }
        }

        /// <summary>Removes all items from this list from the key=>value store</summary>
        public void DeleteList<T>( List<T> list ) where T: IItemWithId
        {
            String key = typeof( T ).Name + ".{0}";
            foreach ( var i in list)
            {
                Delete(i, i.Id);
            }
            // After the items are removed, the TypeName.List entry is deleted and the in-memory
            // list is cleared, so the caller's collection ends up empty too.
            deleteProperty(String.Format(key, "List"));
            list.Clear();
        }
    }
}
