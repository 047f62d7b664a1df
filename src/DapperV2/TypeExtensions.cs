/*
 * Thin helpers that forward to System.Type members; GetTypeCode is a plain static method, not an
 * extension.
 */
using System;
using System.Reflection;

namespace DapperV2
{
    internal static class TypeExtensions
    {
        public static bool IsValueType(this Type type)
        {
            return type.IsValueType;
        }

        public static bool IsEnum(this Type type)
        {
            return type.IsEnum;
        }

        public static TypeCode GetTypeCode(Type type)
        {
                return Type.GetTypeCode(type);
        }

        /// <summary>
        /// Matches only public instance methods with exactly the given parameter types, and returns
        /// null when none exists.
        /// </summary>
        public static MethodInfo GetPublicInstanceMethod(this Type type, string name, Type[] types)
        {
            return type.GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, types, null);
        }
    }
}
