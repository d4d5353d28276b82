/*
 * Pairs a reflected method with the controller instance it runs on.
 */
using System.Reflection;

namespace Gaming.Controllers.Shared
{
    public class ServerMethod 
    {
        public IPipeServerController Controller { get; set; }

        public MethodInfo MethodInfo { get; set; }
    }
}
