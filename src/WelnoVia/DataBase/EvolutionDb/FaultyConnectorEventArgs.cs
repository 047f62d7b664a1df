using System;
using System.Collections.Generic;

namespace WelnoVia.DataBase.EvolutionDb
{
    public delegate void FaultyConnectorEventHandler(object sender, FaultyConnectorEventArgs e);

    /// <summary>
    /// Each constructor fills only one of Message, LstProperty or NIdProperty; the others stay null
    /// or 0.
    /// </summary>
    public partial class FaultyConnectorEventArgs : EventArgs
    {
        /// <summary>
        /// Identificador del conector
        /// </summary>
        /// <returns>Entero</returns>
        public int IdConnectorDBR { get; private set; }

        /// <summary>
        /// Key de la propiedad
        /// </summary>
        /// <returns>Texto</returns>
        public long NIdProperty { get; private set; }

        /// <summary>
        /// Configuraciones de las propiedades
        /// </summary>
        /// <returns>Lista de tipo PropertyConf</returns> 
        public List<PropertyConf> LstProperty { get; private set; }


        /// <summary>
        /// Genero del error.
        /// </summary>
        /// <returns>Texto</returns>
        public string Message { get; private set; }

        public FaultyConnectorEventArgs(int idConnectorDBR, string strError)
        {
            IdConnectorDBR = idConnectorDBR;
            Message = strError;
        }
        public FaultyConnectorEventArgs(int idConnectorDBR, List<PropertyConf> lstProperty)
        {
            IdConnectorDBR = idConnectorDBR;
            LstProperty = lstProperty;
        }
        public FaultyConnectorEventArgs(int idConnectorDBR, long nIdProperty)
        {
            IdConnectorDBR = idConnectorDBR;
            NIdProperty = nIdProperty;
        }
    }
}
