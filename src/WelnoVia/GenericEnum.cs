/*
 * Resolves localized texts and activity flags for enum values by reflection over attributes on the
 * enum type and its members. GetLocalizedDescription and GetLocalizedName try a resource lookup
 * first, then the DescriptionAttribute, then the member name, so they never return null for an
 * enum input. GetLocalizedDescription, IsActiveResult and GetLocalizedName first call
 * CheckForEnum, which rejects non-enum values. The Retrieve helpers return null or false when
 * metadata is missing, so their callers can fall through to the next source.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using WelnoVia.Localization;

namespace WelnoVia
{
    public class GenericEnum<T>
    {
        public static string GetLocalizedDescription(T input)
        {
            CheckForEnum(input);
            string result = RetrieveLocalizedDescription(input);
            if (result == null)
            {
                result = RetrieveDescription(input);
                if (result == null)
                {
                    result = input.ToString();
                }
            }
            return result;
        }

        public static bool IsActiveResult(T input)
        {
            CheckForEnum(input);
            bool result = RetrieveIsActivedValue(input);
            return result;
        }


        public static string GetLocalizedName(T input)
        {
            CheckForEnum(input);
            string result = RetrieveLocalizedName(input);
            if (result == null)
            {
                result = RetrieveName(input);
                if (result == null)
                {
                    result = input.ToString();
                }
            }
            return result;
        }

        private static void CheckForEnum(T input)
        {
            // The runtime type is checked rather than T, because the extension methods instantiate
            // this class with T = Enum, which is not itself an enum type.
            var type = input.GetType();

            if (!type.IsEnum)
            {
                throw new ArgumentException("Invalid input type: the input type should be an enum", "input");
            }
        }

        private static string RetrieveDescription(T input)
        {
            var type = input.GetType();

            var memInfo = type.GetMember(input.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                var attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attrs != null && attrs.Length > 0)
                    return ((DescriptionAttribute)attrs[0]).Description;
            }

            return null;
        }
        /// <summary>
        /// A member without IsActiveAttribute counts as inactive.
        /// </summary>
        private static bool RetrieveIsActivedValue(T input)
        {
            var type = input.GetType();

            var memInfo = type.GetMember(input.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                var attrs = memInfo[0].GetCustomAttributes(typeof(IsActiveAttribute), false);

                if (attrs != null && attrs.Length > 0)
                    return ((IsActiveAttribute)attrs[0]).IsActivedValue;
            }

            return false;
        }
        /// <summary>
        /// Reads the same DescriptionAttribute as RetrieveDescription, so a name lookup without a
        /// localized resource yields the description text.
        /// </summary>
        private static string RetrieveName(T input)
        {
            var type = input.GetType();

            var memInfo = type.GetMember(input.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                var attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attrs != null && attrs.Length > 0)
                    return ((DescriptionAttribute)attrs[0]).Description;
            }

            return null;
        }

        public static string RetrieveLocalizedDescription(T input)
        {
            var type = input.GetType();

            // Localization applies only when the enum type itself carries
            // LocalizedResourceAttribute. Its Type names the class that holds the texts as static
            // properties.
            object[] attributes = type.GetCustomAttributes(typeof(LocalizedResourceAttribute), false);
            if (attributes != null && attributes.Length > 0)
            {
                var resourceType = ((LocalizedResourceAttribute)attributes[0]).Type;

                // The property key defaults to the member name and is replaced by the
                // LocalizedDescriptionAttribute value when present. For example, member Foo with
                // [LocalizedDescription("KeyFoo")] reads property KeyFoo, and if no such property
                // exists the method returns null.
                var key = input.ToString();
                var memInfo = type.GetMember(input.ToString());
                if (memInfo != null && memInfo.Length > 0)
                {
                    var attrs = memInfo[0].GetCustomAttributes(typeof(LocalizedDescriptionAttribute), false);

                    if (attrs != null && attrs.Length > 0)
                    {
                        key = ((LocalizedDescriptionAttribute)attrs[0]).Description;
                    }
                }

                // Both public and non-public static properties are searched, and the value is read
                // with a null target because the property is static.
                var property = resourceType.GetProperty(key,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (null != property)
                {
                    return (string)property.GetValue(null, null);
                }
            }

            return null;
        }


        public static string RetrieveLocalizedName(T input)
        {
            var type = input.GetType();

            object[] attributes = type.GetCustomAttributes(typeof(LocalizedResourceAttribute), false);
            if (attributes != null && attributes.Length > 0)
            {
                var resourceType = ((LocalizedResourceAttribute)attributes[0]).Type;

                var key = input.ToString();
                var memInfo = type.GetMember(input.ToString());
                if (memInfo != null && memInfo.Length > 0)
                {
                    var attrs = memInfo[0].GetCustomAttributes(typeof(LocalizedNameAttribute), false);

                    if (attrs != null && attrs.Length > 0)
                    {
                        // Uses the same key scheme as the description lookup, but driven by
                        // LocalizedNameAttribute.Name.
                        key = ((LocalizedNameAttribute)attrs[0]).Name;
                    }
                }

                // Only non-public static properties are searched here. A public property with the
                // key yields null, and the caller falls back to the description text.
                var property = resourceType.GetProperty(key,
                    BindingFlags.NonPublic | BindingFlags.Static);
                if (null != property)
                {
                    return (string)property.GetValue(null, null);
                }
            }

            return null;
        }
    }
}
