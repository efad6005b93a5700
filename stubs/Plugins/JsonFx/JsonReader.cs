// Replacement for the JsonFx library as shipped inside the A* Pathfinding package
// (namespace Pathfinding.Serialization.JsonFx): JsonReader.Deserialize<T>, handed on to Newtonsoft.Json.
// Public fields and properties are filled by name; members the text lacks or gives as null keep their
// value, names the type lacks are skipped. Where the target type says only object, a JSON object becomes a
// Dictionary<string, object>, an array an object[], a whole number an int (a long when it does not fit),
// any other number a double.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Pathfinding.Serialization.JsonFx
{
    public class JsonReader
    {
        private static readonly PlainObjectConverter Plain = new PlainObjectConverter();

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { Plain },
            ContractResolver = new PlainItemsResolver(),
        };

        public static T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value, Settings);
        }

        /// <summary>Untyped collections (Hashtable, ArrayList, object lists) read their items as plain values too.</summary>
        private class PlainItemsResolver : DefaultContractResolver
        {
            protected override JsonDictionaryContract CreateDictionaryContract(Type objectType)
            {
                JsonDictionaryContract contract = base.CreateDictionaryContract(objectType);
                if (contract.DictionaryValueType == null || contract.DictionaryValueType == typeof(object))
                {
                    contract.ItemConverter = Plain;
                }
                return contract;
            }

            protected override JsonArrayContract CreateArrayContract(Type objectType)
            {
                JsonArrayContract contract = base.CreateArrayContract(objectType);
                if (contract.CollectionItemType == null || contract.CollectionItemType == typeof(object))
                {
                    contract.ItemConverter = Plain;
                }
                return contract;
            }
        }

        /// <summary>Reads values declared as object into plain dictionaries, arrays and numbers.</summary>
        private class PlainObjectConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(object);
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return ToPlain(JToken.ReadFrom(reader));
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            private static object ToPlain(JToken token)
            {
                switch (token.Type)
                {
                    case JTokenType.Object:
                        Dictionary<string, object> map = new Dictionary<string, object>();
                        foreach (JProperty property in ((JObject)token).Properties())
                        {
                            map[property.Name] = ToPlain(property.Value);
                        }
                        return map;
                    case JTokenType.Array:
                        JArray array = (JArray)token;
                        object[] items = new object[array.Count];
                        for (int i = 0; i < items.Length; i++)
                        {
                            items[i] = ToPlain(array[i]);
                        }
                        return items;
                    case JTokenType.Integer:
                        object number = ((JValue)token).Value;
                        if (number is long whole && whole >= int.MinValue && whole <= int.MaxValue)
                        {
                            return (int)whole;
                        }
                        return number;
                    case JTokenType.Float:
                        return token.Value<double>();
                    case JTokenType.Null:
                    case JTokenType.Undefined:
                        return null;
                    default:
                        return ((JValue)token).Value;
                }
            }
        }
    }
}
