using Gaming.Protocol.HeadsetProtocol;

namespace Gaming.Controllers.Shared
{
    /// <summary>
    /// Runs controller methods by the name given in their ServerControllerMethodAttribute.
    /// </summary>
    public interface IMethodHandler
    {
       
        /// <summary>
        /// Invokes the method on controller.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="arguments">The arguments.</param>
        /// <returns></returns>
        CommandResult InvokeMethodOnController(string methodName, object[] arguments);

        /// <summary>
        /// Determines whether [has controller method] [the specified method name].
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <returns></returns>
        bool HasControllerMethod(string methodName);

        /// <summary>
        /// Registers the controller methods.
        /// </summary>
        /// <param name="controller">The controller.</param>
        void RegisterControllerMethods(IPipeServerController controller);
    }
}
