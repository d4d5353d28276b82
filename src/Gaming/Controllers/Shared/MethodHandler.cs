/*
 * Dispatches calls by name to controller methods found by reflection. RegisterControllerMethods
 * scans a controller for ServerControllerMethodAttribute and stores each attribute name in one
 * shared dictionary, together with the method and the controller instance.
 * InvokeMethodOnController later looks the name up, invokes the stored method on that instance and
 * logs the outcome. Registration must come first: an unknown name returns a
 * MethodNotFoundOnController error instead of throwing.
 */
using Gaming.IPC.Shared;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Gaming.Controllers.Shared
{

    public class MethodHandler : IMethodHandler
    {
        /// <summary>
        /// Keys are the attribute names, not the methods' own names, so a method carrying several
        /// attributes is reachable under each of them.
        /// </summary>
        private Dictionary<string, ServerMethod> registeredMethods = new Dictionary<string, ServerMethod>();
        protected static Logger logger = LogManager.GetLogger("ClientServer");
        public CommandResult InvokeMethodOnController(string methodName, object[] arguments)
        {
            CommandResult commandResult;
            if (registeredMethods.ContainsKey(methodName))
            {
                try
                {
                    ServerMethod invoker = registeredMethods[methodName];

                    // A method that returns void or anything other than a CommandResult yields
                    // null here without an exception, and that null is returned to the caller.
                    commandResult = invoker.MethodInfo.Invoke(invoker.Controller, arguments) as CommandResult;

                    var resultData = commandResult?.Data != null ? $" - Data: {commandResult.Data.ToString()}" : "";
                    // The error part is added when there is no result, or when Error differs from
                    // SendError's default; a null ProtocolResult also counts, because null never
                    // equals a value.
                    var resultError = (commandResult is null || commandResult.ProtocolResult?.Error != default(SendError)) ? $" - Error: {commandResult?.ProtocolResult?.Error }" : "";
                    // Null arguments print as empty entries, so the arguments (5, null) are logged
                    // as " - Args: 5,".
                    var resultArguments = arguments != null ? $" - Args: { string.Join(",", arguments.Select(x => x?.ToString()).ToArray()) }" : "";
                    logger.Info($"{methodName}{resultArguments}{resultData}{resultError}");
                }
                catch (Exception e)
                {
                    logger.Warn($"InvokeMethodOnController failed - {methodName} - {e.Message}");
                    // This also catches wrong argument counts or types, which Invoke reports by
                    // throwing.
                    commandResult = CommandResult.CreateError(SendError.Unexpected);
                }
            }
            else
            {
                logger.Warn($"Could not find method on controllers ({methodName})");
                return CommandResult.CreateError(SendError.MethodNotFoundOnController);
            }

            return commandResult;
        }

        /// <summary>
        /// Determines whether [has controller method] [the specified method name].
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <returns></returns>
        public bool HasControllerMethod(string methodName)
        {
            return registeredMethods.ContainsKey(methodName);
        }

        /// <summary>
        /// Registers the controller methods.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <exception cref="System.ArgumentException">Cannot register duplicate controller method unless it´s same controller instance</exception>
        public void RegisterControllerMethods(IPipeServerController controller)
        {
            // Inherited public methods are included, but passing false at the next step ignores
            // attributes that are declared only on overridden base methods.
            MethodInfo[] methodInfos = controller.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public);

            foreach (var method in methodInfos)
            {
                var customAttributes = method.GetCustomAttributes(typeof(ServerControllerMethodAttribute), false);

                foreach (object attrObj in customAttributes)
                {
                    var attr = (ServerControllerMethodAttribute)attrObj;

                    var attributeMethodName = attr.Name;

                    // A name already registered by the same controller instance stays as it is; one
                    // from another controller throws, and methods added earlier in this call stay
                    // registered.
                    if (registeredMethods.ContainsKey(attributeMethodName))
                    {
                        // This is a reference comparison, so a second instance of the same
                        // controller type still throws.
                        if (registeredMethods[attributeMethodName].Controller == controller)
                            continue;
                        throw new ArgumentException("Cannot register duplicate controller method unless it´s same controller instance");
                    }

                    registeredMethods.Add(attributeMethodName, new ServerMethod()
                    {
                        MethodInfo = method,
                        Controller = controller
                    });

                    logger.Trace($"Method {attributeMethodName} registered");
                }
            }
        }
    }
}
