/*
 * Builds a member's display name from a resource lookup made while the attribute is constructed,
 * and passes the finished text to the DisplayNameAttribute base. Each constructor composes that
 * text from one or two lookups: the raw value, the value plus a suffix, the value formatted with
 * arguments, or two values joined by a delimiter. LookupResource finds the manager by reflection
 * over the static properties of the type it is given.
 */
using System.Reflection;
using System.Resources;

namespace ComponentsCommon.Validation.Attributes;

/// <summary>
/// An attribute class to point to the resource manager properties from resources.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event, AllowMultiple = false)]
public class DisplayNameLocalizedAttribute : DisplayNameAttribute
{
    #region Constructors

    public DisplayNameLocalizedAttribute(Type resourceManagerProvider, string resourceKey)
        : base(LookupResource(resourceManagerProvider, resourceKey))
    {
    }

    public DisplayNameLocalizedAttribute(Type resourceManagerProvider, string resourceKey, string addRight)
        : base(LookupResource(resourceManagerProvider, resourceKey) + (!string.IsNullOrEmpty(addRight) ? addRight : ""))
    {
    }

    /// <summary>
    /// The looked-up text is a composite format, so a value of "Field {0}" with args ["A"] becomes
    /// "Field A".
    /// </summary>
    public DisplayNameLocalizedAttribute(Type resourceManagerProvider, string resourceKey, object[] args)
        : base(string.Format(LookupResource(resourceManagerProvider, resourceKey), args))
    {
    }

    /// <summary>
    /// The two lookups can use different resource types; with the default empty delimiter they are
    /// concatenated directly, while " / " would give, for example, "Name / Code".
    /// </summary>
    public DisplayNameLocalizedAttribute(Type firstResourceManagerProvider, string firstRresourceKey, Type secondResourceManagerProvider, string secondRresourceKey, string delimiter = "")
        : base(LookupResource(firstResourceManagerProvider, firstRresourceKey) + delimiter + LookupResource(secondResourceManagerProvider, secondRresourceKey))
    {
    }

    #endregion

    internal static string LookupResource(Type resourceManagerProvider, string resourceKey)
    {
        // Non-public statics are included, so a resource class whose ResourceManager property is
        // internal still matches.
        PropertyInfo[] staticProperties = resourceManagerProvider.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        foreach (PropertyInfo staticProperty in staticProperties)
        {
            // The first static property typed ResourceManager wins, and it is read with a null
            // target because it is static.
            if (staticProperty.PropertyType == typeof(ResourceManager))
            {
                ResourceManager resourceManager = (ResourceManager)staticProperty.GetValue(null, null)!;
                return resourceManager.GetString(resourceKey)!;
            }
        }

        // This key fallback is reached only when the type has no ResourceManager property; a key
        // absent from an existing manager goes through GetString instead.
        return resourceKey; // Fallback with the key name
    }
}
