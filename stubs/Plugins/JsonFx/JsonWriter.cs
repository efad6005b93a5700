// Replacement for the JsonFx library as shipped inside the A* Pathfinding package
// (namespace Pathfinding.Serialization.JsonFx): JsonWriter.Serialize, handed on to Newtonsoft.Json.
// Writes the public fields and properties of an object, dictionaries as JSON objects, lists as arrays.
using Newtonsoft.Json;

namespace Pathfinding.Serialization.JsonFx
{
    public class JsonWriter
    {
        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, Formatting.None);
        }
    }
}
