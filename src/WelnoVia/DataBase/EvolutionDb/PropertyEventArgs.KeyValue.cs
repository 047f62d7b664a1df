/*
 * Carries a key and value pair: the constructor sets both, and Value reads and writes PropValue.
 */
using System;

namespace WelnoVia.DataBase.EvolutionDb
{
    public partial class PropertyEventArgs : EventArgs
    {
        public PropertyEventArgs(string sKey, string sValue)
        {
            Key = sKey;
            Value = sValue;
        }

        public string Value { get { return PropValue; } set { PropValue = value; } }
    }
}
