using System;
using System.Collections.Generic;

namespace WelnoVia.DataBase.EvolutionDb
{
    public delegate void PropertyEventHandler(object sender, PropertyEventArgs e);

    /// <summary>
    /// Carries either a single property (name, value and key, with an optional consumer) or a list
    /// of properties, never both.
    /// </summary>
    public partial class PropertyEventArgs : EventArgs
    {
        /// <summary> Nombre de la propiedad </summary>
        /// <returns>Texto</returns>
        public string PropName { get; private set; }

        /// <summary> Valor de la propiedad </summary>
        /// <returns>Texto</returns>
        public string PropValue { get; private set; }

        /// <summary> Key de la propiedad </summary>
        /// <returns>Texto</returns>
        public string Key { get; private set; }
        /// <summary>
        /// El consumidor de la propiedad
        /// </summary>
        public string Consumer { get; private set; }
        
        /// <summary> Lista de propiedades </summary>
        /// <returns>Lista de tipo Property</returns>
        public List<Property> LstProp { get; private set; }


        public PropertyEventArgs(string PropName, string PropValue, string Key)
        {
            this.PropName = PropName;
            this.PropValue = PropValue;
            this.Key = Key;
        }

        /// <summary>
        /// Chains to the three-argument constructor, then adds the consumer.
        /// </summary>
        public PropertyEventArgs(string PropName, string PropValue, string Key, string Consumer ) : this(PropName, PropValue, Key)
        {
            this.Consumer = Consumer;
        }
        
        public PropertyEventArgs(List<Property> LstProp)
        {
            this.LstProp = LstProp;
        }
    }
}
