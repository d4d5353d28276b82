/*
 * Event arguments that hand one GamingEvent to GamingEventReceived subscribers; unlike
 * GamingEvent, this property is publicly settable.
 */
using System;

namespace Gaming.Protocol.BaseProtocol
{
    public class GamingEventReceivedEventArgs : EventArgs
    {
        public GamingEvent GamingEvent { get; set; }

        public GamingEventReceivedEventArgs(GamingEvent gamingEvent)
        {
            GamingEvent = gamingEvent;
        }
    }
}
