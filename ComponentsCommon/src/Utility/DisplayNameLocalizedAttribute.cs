/*
 * Supplies DisplayName attributes whose text is looked up in a resource class when the attribute
 * instance is created. Each constructor resolves its key through LookupResource and hands the
 * finished string to DisplayNameAttribute. The variants append a suffix, format with arguments, or
 * join two lookups with a delimiter. Because lookup happens at construction, the text is fixed in
 * the UI culture current at that moment.
 */
using ComponentsCommon.Resources;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Text;

namespace ComponentsCommon.Utility
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event)]
    public class DisplayNameLocalizedAttribute : DisplayNameAttribute
    {
        public DisplayNameLocalizedAttribute(Type resourceManagerProvider, string resourceKey)
            : base(LookupResource(resourceManagerProvider, resourceKey))
        {
        }

        /// <summary>
        /// A null or empty addRight appends nothing, so the result equals the single-key form.
        /// </summary>
        public DisplayNameLocalizedAttribute(Type resourceManagerProvider, string resourceKey, string addRight)
            : base(LookupResource(resourceManagerProvider, resourceKey) + (!string.IsNullOrEmpty(addRight) ? addRight : ""))
        {
        }

        /// <summary>
        /// The looked-up text is a composite format, e.g. "Total {0}" with args {5} yields "Total
        /// 5". A null lookup result makes string.Format throw.
        /// </summary>
        public DisplayNameLocalizedAttribute(Type resourceManagerProvider, string resourceKey, object[] args)
            : base(string.Format(LookupResource(resourceManagerProvider, resourceKey), args))
        {
        }

        public DisplayNameLocalizedAttribute(Type firstResourceManagerProvider,string firstRresourceKey, Type secondResourceManagerProvider, string secondRresourceKey, string delimiter = "")
            : base(LookupResource(firstResourceManagerProvider, firstRresourceKey)+delimiter+ LookupResource(secondResourceManagerProvider, secondRresourceKey))
        {
        }

        /// <summary>
        /// Public and non-public static properties are both searched, and the first one typed
        /// ResourceManager wins. The raw key is returned only when no such property exists; if the
        /// property exists but lacks the key, GetString yields null.
        /// </summary>
        internal static string LookupResource(Type resourceManagerProvider, string resourceKey)
        {
            foreach (PropertyInfo staticProperty in resourceManagerProvider.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (staticProperty.PropertyType == typeof(ResourceManager))
                {
                    ResourceManager resourceManager = (ResourceManager)staticProperty.GetValue(null, null);
                    return resourceManager.GetString(resourceKey);
                }
            }

            return resourceKey; // Fallback with the key name
        }
    }
}
