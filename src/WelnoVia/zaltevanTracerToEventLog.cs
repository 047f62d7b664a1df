namespace WelnoVia
{
    using System;
    using System.Diagnostics;

    /// <summary>Iterador de trazas al visor de eventos</summary>
    public class zaltevanTracerToEventLog : zaltevanTracerBase
    {
        private EventLog _EventLog = new EventLog();
        ///
        /// <summary>Variable con el objeto EventLog que va a registrar las trazas</summary>
        ///
        protected EventLog m_EventLog { get { return _EventLog; } set { _EventLog = value; } }

        /// <summary>
        /// Two event-log tracers are == when their Source matches.
        /// </summary>
        public static bool operator ==(zaltevanTracerToEventLog a, zaltevanTracerToEventLog b)
        {
            // Si los dos objetos estan apuntando al mismo objeto... son iguales
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }

            // Si alguno de los dos objetos es null pueden ser iguales (o los dos null o alguno de ellos null y el otro no)
            if ((a as object) == null || (b as object) == null)
            {
                return false;
            }

            // son iguales si el nombre del origen del EventLog es el mismo
            return a.m_EventLog.Source == b.m_EventLog.Source;
        }

        public static bool operator !=(zaltevanTracerToEventLog a, zaltevanTracerToEventLog b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        ///
        /// <summary>Constructor de la clase</summary>
        ///
        /// <param name="Origen">Origen de los mensajes que se generan</param>
        ///
        /// <remarks>
        /// Crea un objeto EventLog y define su Source y su Log.
        /// A continuación define el nivel por defecto
        /// </remarks>
        ///
        public zaltevanTracerToEventLog(String Origen)
        {
            this.m_EventLog = new EventLog();
            this.m_EventLog.Source = Origen;
            // Entries always go to the Application log.
            this.m_EventLog.Log = "Application";
            // Set after the base constructor, so by default only Error messages reach the event
            // log.
            this.m_dLevel = zaltevanTracesLevel.Error;
            // Indent tabs are kept out of event entries.
            this.m_allowIndent = false;
        }

        protected override void Dispose(Boolean b)
        {
            // Disposed before the base class stops the config timer.
            _EventLog.Dispose();

            base.Dispose(b);
        }

        #region DIRECT FUNCIONS
        ///
        /// <summary>Implementación de la función guía virtual</summary>
        ///
        /// <remarks>
        /// Esta función guía virtual, implementada en las clases derivadas, se define
        /// en las clases derivadas según a quién quiera que se envíen las trazas.
        /// Está función se llama desde la función WriteFormatLine() que es la que tiene
        /// el formato de la traza completo. En este caso, lo que hace esta función
        /// es enviar la petición de escritura al visor de eventos del mensaje que se le envía.
        /// </remarks>
        ///
        /// <param name="message">Mensaje de la traza</param>
        ///
        /// <returns>Nada</returns>
        ///
        protected override void WriteLine(String message)
        //**********************************************************************
        // Descripción   : Formatea la traza y pasa el mensaje a trazar
        // Parametros IN : mensaje a trazar
        // Valor devuelto: -
        //***********************************************************************
        {
            try
            {
                // Every entry is written with type Error, whatever the trace level was.
                m_EventLog.WriteEntry(message, EventLogEntryType.Error);
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
