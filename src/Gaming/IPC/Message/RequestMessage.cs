/*
 * Holds a named call and its argument payload, and serves as the base class of ReplyMessage.
 */
using Gaming.IPC.Shared;
using System;

namespace Gaming.IPC.Message;

public class RequestMessage : IMessage
{
    public RequestMessage(string name, MessageDatas arguments) : this(name)
    {
        Name = name;
        Arguments = arguments;
        
    }
    public RequestMessage(string name) : this()
    {
        Name = name;
    }
   
    public RequestMessage()
    {
    }

    /// <summary>
    /// Each new instance gets a fresh Guid; the setter lets deserialization and the ReplyMessage
    /// constructor replace it.
    /// </summary>
    private Guid id = Guid.NewGuid();

    public string Name { get; set; }
    public MessageDatas Arguments { get; set; }

    public Guid Id
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }
}
