/*
 * Method-only attribute carrying a name string that the constructor stores as given and Name
 * exposes read-only.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Gaming.IPC.Shared
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerControllerMethodAttribute : Attribute
    {
        public string Name { get; private set; }
        public ServerControllerMethodAttribute(string name)
        {
            Name = name;
        }
    }
}
