using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// JSON and request tables. Decoded JSON is a tree of Hashtable (objects), ArrayList (arrays),
/// long (whole numbers), double (other numbers), string, bool and null, as the server-data code
/// reads it.
/// </summary>
public static partial class Utils
{
    /// <summary>A request table from name/value pairs: Hash("x", 1, "y", 2).</summary>
    public static System.Collections.Hashtable Hash(params object[] pairs)
    {
        System.Collections.Hashtable table = new System.Collections.Hashtable();
        for (int i = 0; i + 1 < pairs.Length; i += 2)
            table[pairs[i]] = pairs[i + 1];
        return table;
    }

    /// <summary>
    /// Decodes JSON text into Hashtable/ArrayList trees (see above); null for empty or bad text.
    /// The flag is kept for the callers, which always ask for tables.
    /// </summary>
    public static object Json2Object(string json, bool useHashtable = true)
    {
        if (string.IsNullOrEmpty(json))
            return null;
        try
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                if (!reader.Read())
                    return null;
                return ReadJsonValue(reader);
            }
        }
        catch (JsonException e)
        {
            D.error("Json2Object: {0}", e.Message);
            return null;
        }
    }

    static object ReadJsonValue(JsonTextReader reader)
    {
        switch (reader.TokenType)
        {
            case JsonToken.StartObject:
                System.Collections.Hashtable table = new System.Collections.Hashtable();
                while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                {
                    string name = (string)reader.Value;
                    reader.Read();
                    table[name] = ReadJsonValue(reader);
                }
                return table;
            case JsonToken.StartArray:
                ArrayList list = new ArrayList();
                while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                    list.Add(ReadJsonValue(reader));
                return list;
            case JsonToken.Integer:
                // Numbers past long's range come as BigInteger; they are kept as double.
                return reader.Value is long ? reader.Value : Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
            default:
                return reader.Value;
        }
    }

    /// <summary>JSON text of tables, lists, plain values and objects (their public fields and properties).</summary>
    public static string Object2Json(object obj)
    {
        return JsonConvert.SerializeObject(obj);
    }

    /// <summary>The table's value as a whole number: 0 when missing, null or not a number.</summary>
    public static long TryParseLong(System.Collections.Hashtable table, object key)
    {
        if (table == null || key == null || !table.ContainsKey(key) || table[key] == null)
            return 0;
        string text = table[key].ToString();
        long value;
        if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            return value;
        double d;
        return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? (long)d : 0;
    }

    /// <summary>Writes the bytes to the file (a relative path is under persistentDataPath), making its folder.</summary>
    public static void WriteFile(string path, byte[] content)
    {
        if (!Path.IsPathRooted(path))
            path = Path.Combine(Application.persistentDataPath, path);
        string folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder))
            Directory.CreateDirectory(folder);
        File.WriteAllBytes(path, content ?? new byte[0]);
    }
}
