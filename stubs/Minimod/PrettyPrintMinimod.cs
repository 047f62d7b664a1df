// Stand-in for the public Minimod.PrettyPrint library, which no package registry serves: only
// PrettyPrint(object), which PrettyPrintExtensions calls. It dumps the object for real: a value as
// text, a sequence as "[ a, b ]" and any other object as "{ Type: Member = value, ... }".
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace Minimod.PrettyPrint
{
    public static class PrettyPrintMinimod
    {
        public static string PrettyPrint<T>(T value)
        {
            return Print(value, 0);
        }

        private static string Print(object value, int depth)
        {
            if (value == null) return "<null>";
            if (value is string) return "\"" + value + "\"";
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is decimal || value is DateTime || value is Guid || depth > 4)
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            if (value is IEnumerable)
                return "[ " + string.Join(", ", ((IEnumerable)value).Cast<object>().Select(v => Print(v, depth + 1))) + " ]";
            var members = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => p.Name + " = " + Print(p.GetValue(value, null), depth + 1))
                .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance)
                .Select(f => f.Name + " = " + Print(f.GetValue(value), depth + 1)));
            return "{ " + type.Name + ": " + string.Join(", ", members) + " }";
        }
    }
}
