using System;

namespace CrsWeb.Filters
{
    /// <summary>
    /// Marked action/controller will not be handled by <see cref="EnterpriseAttribute"/> after action invoke.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class SkipEnterpriseAttribute : Attribute { }
}
