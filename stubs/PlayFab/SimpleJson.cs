// Stand-in of the PlayFab SDK's JSON helpers (PlayFab.SimpleJson, PlayFab.Json.JsonObject): hands on to
// Newtonsoft.Json with Unity's rules (public instance fields, [NonSerialized] left out, lists replaced not
// appended to); untyped values read back as JsonObject, List<object>, string, long, double or bool.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace PlayFab.Json
{
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString()
        {
            return SimpleJson.SerializeObject(this);
        }
    }
}

namespace PlayFab
{
    public static class SimpleJson
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Converters = { new PlainObjectConverter() },
        };

        public static string SerializeObject(object json)
        {
            return JsonConvert.SerializeObject(json, s_settings);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, s_settings);
        }

        internal static JToken ToToken(object value)
        {
            return JToken.Parse(SerializeObject(value));
        }

        internal static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Json.JsonObject o = new Json.JsonObject();
                    foreach (JProperty p in ((JObject)token).Properties())
                        o[p.Name] = ToPlain(p.Value);
                    return o;
                case JTokenType.Array:
                    return token.Select(ToPlain).ToList();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.Date:
                case JTokenType.Guid:
                case JTokenType.Uri:
                case JTokenType.TimeSpan:
                    return token.ToString();
                default:
                    return ((JValue)token).Value;
            }
        }

        // Unity's serialisation rules: public instance fields only, [NonSerialized] ones left out.
        class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return objectType.GetFields(BindingFlags.Public | BindingFlags.Instance)
                    .Where(f => !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        // Values of declared type object read as plain JsonObject / List<object> / primitives.
        class PlainObjectConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return objectType == typeof(object); }
            public override bool CanWrite { get { return false; } }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return ToPlain(JToken.ReadFrom(reader));
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
