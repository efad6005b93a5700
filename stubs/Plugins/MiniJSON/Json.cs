// Replacement for the MiniJSON copy bundled with the platform SDK (namespace HSMiniJSON):
// Json.Serialize, handed on to Newtonsoft.Json. Dictionaries become JSON objects, lists arrays,
// strings, numbers, booleans and null their JSON values; the text has no spaces.
using Newtonsoft.Json;

namespace HSMiniJSON
{
    public static class Json
    {
        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.None);
        }
    }
}
