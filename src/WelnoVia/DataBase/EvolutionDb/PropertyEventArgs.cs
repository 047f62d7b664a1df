using System;

namespace WelnoVia.DataBase.EvolutionDb
{
    /// <summary>
    /// Event data carrying a changed property as key/value strings.
    /// </summary>
    public class PropertyEventArgs : EventArgs
    {
        public PropertyEventArgs(string sKey, string sValue)
        {
            Key = sKey;
            Value = sValue;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }
}
