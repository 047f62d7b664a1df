/*
 * Reads display metadata from enum members through reflection and falls back to the member name
 * when an attribute is absent. Description, StringValue and StringOrderUI share one lookup
 * pattern. The localized members and IsActive delegate to GenericEnum<Enum>, and the two Value
 * methods convert the numeric value.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using WelnoVia.Localization;

namespace WelnoVia
{
    public static class EnumExtensionMethods
    {
        public static string Description(this Enum en)
        {
            var type = en.GetType();
            // GetMember uses the ToString text, so a combined flags value ("A, B") or an
            // undeclared number finds no member, and the method returns that text.
            var memInfo = type.GetMember(en.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                var attrs = memInfo[0].GetCustomAttributes(
                    typeof(DescriptionAttribute), false);

                if (attrs != null && attrs.Length > 0)
                    return ((DescriptionAttribute)attrs[0]).Description;
            }

            return en.ToString();
        }

        public static string LocalizedDescription(this Enum input)
        {
            return GenericEnum<Enum>.GetLocalizedDescription(input);
        }

        public static bool IsActive(this Enum input)
        {
            return GenericEnum<Enum>.IsActiveResult(input);
        }

        public static string LocalizedName(this Enum input)
        {
            return GenericEnum<Enum>.GetLocalizedName(input);
        }

        public static int ValueToInt32(this Enum en)
        {
            try
            {
                // Convert.ToInt32 throws for underlying values outside the int range, such as a
                // large long- or uint-based member. Those values map to 0, which cannot be told
                // apart from a real zero.
                return Convert.ToInt32(en);
            }
            catch
            {
                return 0;
            }
        }

        public static string ValueToString(this Enum en)
        {
            try
            {
                int valor = Convert.ToInt32(en);
                return valor.ToString();
            }
            catch
            {
                // The same conversion failure gives an empty string here instead of 0.
                return string.Empty;
            }
        }

        public static string StringValue(this Enum en)
        {
            MemberInfo[] memberInfo = en.GetType().GetMember(en.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                object[] attributes = memberInfo[0].GetCustomAttributes(typeof(StringValueAttribute), false);

                if (attributes != null && attributes.Length > 0)
                    return ((StringValueAttribute)attributes[0]).StringValue;
            }
            return en.ToString();
        }

        public static string StringOrderUI(this Enum en)
        {
            MemberInfo[] memberInfo = en.GetType().GetMember(en.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                // Returns the attribute's StringOrderUI text when present; otherwise it returns
                // the member name, like the other lookups.
                object[] attributes = memberInfo[0].GetCustomAttributes(typeof(OrderUIAttribute), false);

                if (attributes != null && attributes.Length > 0)
                    return ((OrderUIAttribute)attributes[0]).StringOrderUI;
            }
            return en.ToString();
        }
    }
}
