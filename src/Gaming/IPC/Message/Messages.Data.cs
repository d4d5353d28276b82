using Gaming.API.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gaming.IPC.Message;

public static partial class Messages
{
    /// <summary>
    /// Reads values the way GetMessageData writes them: enums by name, and LedColor and the legacy
    /// Animation through their constructors.
    /// </summary>
    private static readonly JsonSerializer dataSerializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        Converters = { new StringEnumConverter(), new ConstructorConverter() }
    });

    /// <summary>
    /// Rebuilds a value that JSON turned into a JObject, JArray, long, double, string or bool into
    /// the type its key names in MessageDataType.TypeNames ("Int16" is an int, "IntegerArray" an
    /// int[]), since MethodInfo.Invoke and the clients' casts do not convert. "ColorA" and "ColorB"
    /// are LedColors; "Null" gives null; a key with no type throws ArgumentException.
    /// </summary>
    public static object GetData(string typeKey, object value)
    {
        if (typeKey == MessageDataType.Null)
        {
            return null;
        }

        var type = typeKey == MessageDataType.ColorA || typeKey == MessageDataType.ColorB ? typeof(LedColor)
            : typeKey == MessageDataType.ApplicationState ? typeof(ApplicationState)
            : MessageDataType.TypeNames.FirstOrDefault(kvp => kvp.Value == typeKey).Key;
        if (type == null)
        {
            throw new ArgumentException("Unknown type");
        }

        return JToken.FromObject(value).ToObject(type, dataSerializer);
    }

    /// <summary>
    /// Finds the messages in what one read holds. Each message is one JSON object: a byte-mode pipe
    /// (not Windows) may return several back to back, with the event pipe's 0xFF pings between them,
    /// so the objects are cut at their top-level braces (outside strings) and the rest is dropped.
    /// </summary>
    public static List<ArraySegment<byte>> SplitMessages(byte[] buffer, int count)
    {
        var messages = new List<ArraySegment<byte>>();
        int depth = 0, start = 0;
        bool inString = false, escaped = false;

        for (int i = 0; i < count; i++)
        {
            var b = buffer[i];
            if (inString)
            {
                inString = escaped || b != '"';
                escaped = !escaped && b == '\\';
            }
            else if (b == '"')
            {
                inString = true;
            }
            else if (b == '{' && depth++ == 0)
            {
                start = i;
            }
            else if (b == '}' && --depth == 0)
            {
                messages.Add(new ArraySegment<byte>(buffer, start, i + 1 - start));
            }
        }

        return messages;
    }

    /// <summary>
    /// JSON.NET leaves LedColor's private setters and the legacy Animation's get-only Name unset,
    /// so both are built through their constructors.
    /// </summary>
    private class ConstructorConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(LedColor) || objectType == typeof(SOLRATRA.FX.Core.Lighting.Animation);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var json = JObject.Load(reader);
            if (objectType == typeof(LedColor))
            {
                return new LedColor((byte)json["Red"], (byte)json["Green"], (byte)json["Blue"], (byte)json["Brightness"]);
            }

            var animation = new SOLRATRA.FX.Core.Lighting.Animation((int)json["ID"], (string)json["Name"]);
            serializer.Populate(json.CreateReader(), animation);
            return animation;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
