/*
 * Turns raw input reports into GamingEvent objects by trying a fixed set of event parsers, each
 * keyed by its event type. The first parser that claims the report produces the event.
 */
using Gaming.Protocol.BaseProtocol;
using NLog;
using System;
using System.Collections.Generic;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class GamingEventFactory
    {
        /// <summary>
        /// Holds one parser per event type; Add throws on a duplicate key, so each type appears
        /// only once.
        /// </summary>
        private Dictionary<GamingEventType, IGamingCommandEvent> commandEvents;

        private static Logger logger = LogManager.GetLogger("Protocol");

        public GamingEventFactory()
        {
            commandEvents = new Dictionary<GamingEventType, IGamingCommandEvent>();
            commandEvents.Add(GamingEventType.LinkStatus, new LinkStatusCommandEvent());
            commandEvents.Add(GamingEventType.HeadsetBatteryStatus, new HeadsetBatteryStatusCommandEvent());
            commandEvents.Add(GamingEventType.Button, new ButtonCommandEvent());
            commandEvents.Add(GamingEventType.HeadsetMicStatus, new HeadsetMicCommandEvent());
            commandEvents.Add(GamingEventType.AvneraErrorEvent, new AvneraErrorEvent());
            commandEvents.Add(GamingEventType.HeadesetMasterVolumeChatMixStatus, new HeadsetMasterVolumeChatMixStatusCommandEvent());
            commandEvents.Add(GamingEventType.EqualizerControl, new EqualizerControlEvent());
            commandEvents.Add(GamingEventType.Ignore, new IgnoreEvent());
        }

        /// <summary>
        /// Returns null when no parser matches, or when matching or parsing throws, for instance on
        /// a report too short for the bytes a parser reads. The exception is logged and not
        /// rethrown.
        /// </summary>
        public GamingEvent CreateGamingEvent(byte[] input)
        {
            try
            {
                foreach (var type in commandEvents.Keys)
                {
                    if (commandEvents[type].Match(input))
                    {
                        object parameters = commandEvents[type].Deserialize(input);
                        // Ignore events match STM8 command replies and carry no data, so they are
                        // not logged.
                        if (type != GamingEventType.Ignore)
                            logger.Info($"Event identified {type}");
                        return new GamingEvent(type, parameters);
                    }
                }   
            }
            catch (Exception e)
            {
                logger.Error(e);
            }

            return null;
        }
    }
}
