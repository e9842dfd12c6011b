// Replacement for Utf8Json, written from this project's callers (ScriptInterface.OpenFDA and Print).
// Only Deserialize<object>(string) is used; the parsing is handed to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;

namespace Utf8Json
{
    public static class JsonSerializer
    {
        /// <summary>
        /// For T = object a JSON object becomes Dictionary&lt;string, object&gt;, an array List&lt;object&gt;,
        /// a number double, and strings, booleans and null stay as they are.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            if (typeof(T) != typeof(object))
                return JsonConvert.DeserializeObject<T>(json);

            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                // Strings that look like dates stay strings.
                reader.DateParseHandling = DateParseHandling.None;
                reader.FloatParseHandling = FloatParseHandling.Double;
                Next(reader);
                object value = ReadValue(reader);
                while (reader.Read())
                {
                    if (reader.TokenType != JsonToken.Comment)
                        throw new JsonReaderException("Additional text after the JSON value.");
                }
                return (T)value;
            }
        }

        /// <summary>Moves to the next token that is not a comment; the text must not end here.</summary>
        private static JsonToken Next(JsonReader reader)
        {
            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.Comment)
                    return reader.TokenType;
            }
            throw new JsonReaderException("Unexpected end of the JSON text.");
        }

        private static object ReadValue(JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var map = new Dictionary<string, object>();
                    while (Next(reader) != JsonToken.EndObject)
                    {
                        string name = (string)reader.Value;
                        Next(reader);
                        map[name] = ReadValue(reader);
                    }
                    return map;
                case JsonToken.StartArray:
                    var list = new List<object>();
                    while (Next(reader) != JsonToken.EndArray)
                        list.Add(ReadValue(reader));
                    return list;
                case JsonToken.Integer:
                case JsonToken.Float:
                    // Integers too big for long come as BigInteger.
                    if (reader.Value is BigInteger big)
                        return (double)big;
                    return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
                case JsonToken.String:
                case JsonToken.Boolean:
                    return reader.Value;
                case JsonToken.Null:
                case JsonToken.Undefined:
                    return null;
                default:
                    throw new JsonReaderException("Unexpected JSON token " + reader.TokenType + ".");
            }
        }
    }
}
