using System.Xml.Serialization;
using Ralmetra.Core.Comm;

namespace Ralmetra.Reader.Db.Configuration
{
}
