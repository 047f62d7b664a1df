using System.ComponentModel;

namespace WelnoVia.DataBase.EvolutionDb
{
    /// <summary>
    /// EStados del conector (Activo / Inactivo)
    /// </summary>
    /// <remarks></remarks>
    public enum DBRConnectorState
    {
        /// <summary>Conector Inactivo</summary>
        [Description("Conector DBR inactivo.")]
        Inactive = 0,
        /// <summary>Conector Activo</summary>
        [Description("Conector DBR activo.")]
        Active = 1
    }
}
