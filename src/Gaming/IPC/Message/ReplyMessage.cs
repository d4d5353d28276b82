/*
 * Carries the answer to a RequestMessage: it copies the request's Id and Name so the two share an
 * Id, and adds a result payload plus error and event fields.
 */
using System;

namespace Gaming.IPC.Message;

public class ReplyMessage : RequestMessage
{

    public bool HasData { get; set; }
   
    public MessageDatas Data { get; set; }
   

    public bool IsEvent { get; set; }
    public String EventName { get; set; }

    public ReplyMessage()
    {

    }
    /// <summary>
    /// Arguments, HasData and the event fields keep their default values, and the request's Id
    /// replaces the Guid made by the base constructor.
    /// </summary>
    public ReplyMessage(RequestMessage message, MessageDatas data)
      
    {
        this.Id = message.Id;
        this.Name = message.Name;
        this.Data = data;
        this.HasError = false;
    }
    private bool hasError;

    public bool HasError    {
        get
        {
            return hasError;
        }
        set
        {
           
            hasError = value;
        }
    }
    public String Error { get; set; }

 

}
