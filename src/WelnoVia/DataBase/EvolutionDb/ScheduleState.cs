using System.ComponentModel;

namespace WelnoVia.DataBase.EvolutionDb
{
    /// <summary>
    /// Estados de las planificación (ON / OFF)
    /// </summary>
    /// <remarks></remarks>
    public enum ScheduleState
    {
        /// <summary>Planificación ON</summary>
        [Description("ON - Condicion de activación.")]
        On = 0,
        /// <summary>Planificación OFF</summary>
        [Description("OFF - Condicion de desactivación.")]
        Off = 1,
    }
}
