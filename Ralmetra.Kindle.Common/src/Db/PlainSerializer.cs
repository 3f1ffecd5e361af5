/*
 * Stores the whole Store as indented UTF-8 JSON using Json.NET, and reads it back the same way.
 */
using Newtonsoft.Json;
using System.Text;

namespace Ralmetra.Kindle.Common.Db
{
    public sealed class PlainSerializer : IDbSerializer
    {
        byte[] IDbSerializer.GetBytes(Store store)
        {
            var json = JsonConvert.SerializeObject(store, Formatting.Indented);
            return Encoding.UTF8.GetBytes(json);
        }

        public Store LoadStore(byte[] data)
        {
            var content = Encoding.UTF8.GetString(data);
            return JsonConvert.DeserializeObject<Store>(content);
        }
    }
}
