/*
 * Maps a raw report to an Avnera error code by testing it against a static list of reply patterns.
 * The list is filled once, in the static constructor.
 */
using Gaming.Protocol.BaseProtocol;
using System.Collections.Generic;

namespace Gaming.Protocol.HeadsetProtocol
{
    public static class AvneraEvents
    {
        static List<AvneraCommandReply> knownReplies = new List<AvneraCommandReply>();

        static AvneraEvents(){
            knownReplies.Add(new NoLinkError());
        }

        /// <summary>
        /// The first matching pattern wins; a report that matches none yields NotAvneraMessage.
        /// </summary>
        public static AvneraErrorCode GetError(byte[] bytes)
        {
            foreach (var reply in knownReplies)
            {
                if (reply.IsMatch(bytes))
                {
                    return reply.ErrorCode;
                }
            }

            return AvneraErrorCode.NotAvneraMessage;
        }
    }
}
