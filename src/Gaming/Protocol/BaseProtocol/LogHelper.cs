/*
 * Logging extension that shortens a command's ToString to its last dot-separated part.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Gaming.Protocol.BaseProtocol
{
    [ExcludeFromCodeCoverage]
    public static class LogHelper
    {
        public static string GetCommandName(this IGamingCommand command)
        {
            try
            {
               // For example, "A.B.C" yields "C". A null command or a null ToString result throws,
               // and the catch turns that into "na".
               return command.ToString().Split('.').Last();
            }
            catch (Exception)
            {
                return "na";
            }
        }
    }
}
