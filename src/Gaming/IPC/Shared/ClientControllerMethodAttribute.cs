/*
 * Declares a method-only attribute that tags a method with a name string, which only the
 * constructor sets and Name exposes.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Gaming.IPC.Shared
{
    [ExcludeFromCodeCoverage]
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientControllerMethodAttribute : Attribute
    {
        public string Name { get; private set; }
        public ClientControllerMethodAttribute(string name)
        {
            Name = name;
        }
    }
}
