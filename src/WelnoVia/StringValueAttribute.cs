/*
 * Attaches a fixed string to an enum member; the StringValue extension method reads it back.
 */
using System;

namespace WelnoVia
{
    public class StringValueAttribute : Attribute
    {
        public string StringValue { get; private set; }

        public StringValueAttribute(string stringvalue)
        {
            this.StringValue = stringvalue;
        }
    }
}
