/*
 * Attribute holding one string, set by its constructor and read through StringValue.
 */
using System;

namespace WelnoVia.DataBase.EvolutionDb
{

    public class StringValueAttribute : Attribute
    {
        public String StringValue { get; protected set; }

        public StringValueAttribute(String value)
        {
            this.StringValue = value;
        }
    }
}
