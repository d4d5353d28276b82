/*
 * Converts messages to and from UTF-8 JSON bytes with Newtonsoft.Json, adding StringEnumConverter
 * every time so that enum values are written as their names. It also unpacks a payload's key/value
 * pairs into plain values through GetData.
 */
using Gaming.IPC.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Text;

namespace Gaming.IPC.Message;

public static partial class Messages
{
    public static  ReplyMessage GetReplyMessage(byte[] buffer, int index, int count)
    {
       // Decodes only count bytes from index onward; for example, (buf, 4, 10) reads buf[4]
       // through buf[13].
       return  JsonConvert.DeserializeObject<ReplyMessage>(Encoding.UTF8.GetString(buffer, index, count), new JsonConverter[] { new StringEnumConverter() });
    }

    public static ReplyMessage GetReplyMessage(byte[] bytes)
    {
        return JsonConvert.DeserializeObject<ReplyMessage>(Encoding.UTF8.GetString(bytes), new JsonConverter[] { new StringEnumConverter() });
    }
   
    public static object[] GetReplyMessageData(ReplyMessage message)
    {
        
        return  message.Data == null ? null : Messages.GetDatas(message.Data);
    }
   
    public static object[] GetDatas(MessageDatas messageArgument)
    {
        if (messageArgument == null)
            return null;

        var datas = new List<object>();
        foreach (var kvp in messageArgument)
        {
            // After JSON deserialization the values are Newtonsoft's untyped forms, such as JToken
            // for objects and arrays, so GetData needs the key to rebuild each value.
            datas.Add(GetData(kvp.Key, kvp.Value));
        }
        return datas.ToArray();
    }

    public static RequestMessage GetRequestMessage(byte[] buffer, int index, int count)
    {
        return JsonConvert.DeserializeObject<RequestMessage>(Encoding.UTF8.GetString(buffer, index, count), new JsonConverter[] { new StringEnumConverter() });
    }

    public static byte[] GetMessageData(IMessage message)
    {
        // SerializeObject uses the runtime type, so a ReplyMessage passed as IMessage still has
        // its reply fields written.
        string serializedMessage = JsonConvert.SerializeObject(message,new JsonConverter[] { new StringEnumConverter() });
        return Encoding.UTF8.GetBytes(serializedMessage);
    }

}
