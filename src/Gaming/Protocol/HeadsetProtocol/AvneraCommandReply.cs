/*
 * Describes an expected Avnera reply as a map from byte position to required byte value, tagged
 * with the error code that reply stands for. AvneraEvents tests incoming reports against these
 * patterns.
 */
using Gaming.Protocol.BaseProtocol;
using System.Collections.Generic;
using System.Linq;

namespace Gaming.Protocol.HeadsetProtocol
{
    public abstract class AvneraCommandReply : Dictionary<int, byte>
    {
        public AvneraCommandReply(AvneraErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }

        public AvneraErrorCode ErrorCode { get; }

        /// <summary>
        /// Returns true only when the input is long enough to reach the highest mapped position and
        /// every mapped byte is equal. Each pattern needs at least one entry, because Max throws on
        /// an empty key set.
        /// </summary>
        public bool IsMatch(byte[] bytes)
        {
            var max = Keys.Max();
            if (bytes.Length <= max)
            {
                return false;
            }

            foreach (var key in Keys)
            {
                if (this[key] != bytes[key])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
