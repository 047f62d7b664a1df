/*
 * Tags a property with a boolean held in Value; one property may carry it more than once.
 */
namespace DapperV2.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public class IgnorePropertyAttribute : Attribute
    {
        public IgnorePropertyAttribute(bool ignore)
        {
            Value = ignore;
        }

        public Boolean Value { get; set; }
    }
}
