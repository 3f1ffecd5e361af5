/*
 * Base for one wall feature: whether it is shown, whether it needs the network, and a locale name
 * read from ColumnName.
 */
namespace Ralmetra.Reader.Db.Configuration
{
    public abstract class AbstractWallFeature
    {
        public string LocaleName
        {
            get { return ColumnName; }
        }

        internal string ColumnName { get; set; }
        public bool Show { get; set; }
        public bool RequiresNet { get; protected internal set; }
    }
}
