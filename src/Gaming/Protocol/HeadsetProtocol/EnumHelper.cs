/*
 * Converts a raw number into an enum value, falling back to the caller's default for numbers the
 * enum does not define.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Gaming.Protocol.HeadsetProtocol
{
    [ExcludeFromCodeCoverage]
    public static class EnumHelper
    {
        /// <summary>
        /// Throws ArgumentException when T is not an enum. For example, AvneraErrorEvent passes an
        /// unknown byte and gets back NotMapped.
        /// </summary>
        public static T GetEnumFromValue<T>(int value, T defaultValue) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum)
                throw new ArgumentException("T must be an enumerated type");

            if (Enum.IsDefined(typeof(T), value))
            {
                return (T)Enum.ToObject(typeof(T), value);
            }

            return defaultValue;
        }
    }
}
