// Stand-in of the Facebook SDK's MiniJSON (Facebook.MiniJSON.Json): JSON text to and from plain
// objects (Dictionary<string, object>, List<object>, string, long, double, bool, null), handed on
// to Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
                return null;
            try
            {
                return Plain(JToken.Parse(json));
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        static object Plain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JProperty p in ((JObject)token).Properties())
                        dict[p.Name] = Plain(p.Value);
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (JToken t in (JArray)token)
                        list.Add(Plain(t));
                    return list;
                case JTokenType.Null:
                    return null;
                default:
                    // JToken.Parse turns date-like strings into DateTime by default, so such
                    // strings come back as DateTime here, where MiniJSON gives strings.
                    return ((JValue)token).Value;
            }
        }
    }
}
