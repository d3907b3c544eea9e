using System;

namespace CrsWeb.Filters
{
    /// <summary>
    /// Marked action/controller skips the promo organization check.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class SkipPromoOrgCheckAttribute : Attribute { }
}
