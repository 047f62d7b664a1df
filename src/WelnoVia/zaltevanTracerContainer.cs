namespace WelnoVia
{
    using System;
    using System.Collections;
    using System.Diagnostics;

    using global::ZALTEVAN.Core.Logging;

    ///
    /// <summary>Coleccion de destino de trazas RAIZ</summary>
    ///
    public class zaltevanTracerContainer : IDisposable, ILogger
    //**************************************************************************
    // Coleccion de destino de trazas
    //
    // version 1.0.0.0
    //**************************************************************************
    {
        #region VARIABLES GLOBALES
        /// <summary>
        /// Esta clase ha sido destruida?
        /// </summary>
        private bool _bdisposed;

        /// <summary>
        /// Array con los destinos de las trazas
        /// </summary>
        private ArrayList _aTracers;
        #endregion

        #region ACCESORS

        #region GET/SET m_bdisposed
        /// <summary>
        /// Backing flag for the disposal state; this class never reads it.
        /// </summary>
        protected bool m_bdisposed { get { return _bdisposed; } set { _bdisposed = value; } }
        #endregion

        #region GET/SET m_aTracers
        /// <summary>
        /// Slots may hold null, because the indexer setter pads gaps with null.
        /// </summary>
        protected ArrayList m_aTracers { get { return _aTracers; } set { _aTracers = value; } }
        #endregion

        #region GET m_aTracers[i]
        /// <summary>
        /// Reading an index at or beyond Count throws; writing past the end grows the list.
        /// </summary>
        public zaltevanTracerBase this[Int32 i]
        {
            get
            {
                return (zaltevanTracerBase)m_aTracers[i];
            }
            set
            {
                lock (_syncObj)
                {
                    // An existing slot is overwritten in place without disposing the tracer it held.
                    if (i < m_aTracers.Count)
                    {
                        m_aTracers[i] = value;
                        return;
                    }

                    // Pads with null up to index i so the new tracer lands exactly at i. For example,
                    // with Count 2 and i 5, slots 2 to 4 become null and the tracer goes in slot 5.
                    for (Int32 slot = m_aTracers.Count; slot < i; slot++)
                    {
                        m_aTracers.Add(null);
                    }

                    m_aTracers.Add(value);
                }
            }
        }
        #endregion

        #endregion

        #region BUILDER/DESTRUCTOR

        /// <summary>
        /// Guards the tracer list and the broadcast calls, so adding, removing and writing never
        /// overlap.
        /// </summary>
        private object _syncObj = new Object();

        ///
        /// <summary>Constructor de la clase</summary>
        ///
        /// <remarks>
        ///		Este constructor inizializa todas la variables miembro de esta clase
        /// con los valores por defecto.
        /// </remarks>
        ///
        public zaltevanTracerContainer()
        {
            m_bdisposed = false;

            m_aTracers = new ArrayList();
        }

        ///
        /// <summary>Destructor de la clase</summary>
        ///
        /// <remarks>
        ///		Este destructor llama a la funcion privada DISPOSE con el parametro FALSE
        /// para que libere el contenido de las variables de esta clase.
        /// </remarks>
        ///
        ~zaltevanTracerContainer()
        {
            // A finalizer runs on the finalizer thread, where Dispose(bool) throws nothing.
            Dispose(false);
        }

        ///
        /// <summary>Public function Dispose</summary>
        ///
        /// <remarks>
        ///		La funcion Dispose llama a la funcion privada del propio objeto
        /// que se esta utilizando pasandole el parametro disposing a TRUE,
        /// para que libere la memoria que tuviera reservada y a continuacion
        /// indica al GC que no es necesario llamar al destructor.
        /// </remarks>
        ///
        public void Dispose()
        {
            Dispose(true);

            // After an explicit Dispose the tracers are already gone, so the finalizer pass is
            // skipped.
            GC.SuppressFinalize(this);
        }

        ///
        /// <summary>Private function Dispose</summary>
        ///
        /// <remarks>
        ///		Esta funcion elimina y destruye todos los tracers de la coleccion
        /// y a continuacion vacia la lista.
        /// </remarks>
        ///
        ///	<exception cref="Exception">
        ///		Se eleva esta excepcion cuando hay algun error no controlado dentro de la propia funcion.
        ///	</exception>
        ///
        private void Dispose(bool disposing)
        //**********************************************************************
        // Descripción   : Destructor de la clase
        // Parametros IN : -
        // Valor devuelto: -
        //***********************************************************************
        {
            // Disposes every tracer, then empties the list. Any failure is rethrown wrapped with
            // this class's context.
            try
            {
                // eliminamos cada uno de los tracers que tenemos
                removeAllTracers();

                // limpiamos la lista
                m_aTracers.Clear();
            }
            catch (Exception ex)
            {
                if (disposing)
                {
                    throw new zaltevanException("zaltevanTracerContainer() - destructor", ex);
                }
            }
        }
        #endregion

        #region METODOS PUBLICOS
        /// <summary>
        /// Broadcasts the message to every non-null tracer while holding the list lock. Each tracer
        /// applies its own level filter, so one message can reach some outputs and not others.
        /// </summary>
        public void Debug(String message, String category, Int32 id)
        {
            lock (_syncObj)
            {
                for (int i = 0; i < m_aTracers.Count; i++)
                {
                    // Skips the null gaps left by the indexer setter.
                    if (m_aTracers[i] != null)
                    {
                        ((zaltevanTracerBase)m_aTracers[i]).Debug(message, category, id);
                    }
                }
            }
        }

        public void Trace(String message, String category, Int32 id)
        {
            lock (_syncObj)
            {
                for (int i = 0; i < m_aTracers.Count; i++)
                {
                    if (m_aTracers[i] != null)
                    {
                        ((zaltevanTracerBase)m_aTracers[i]).Trace(message, category, id);
                    }
                }
            }
        }

        public void Info(String message, String category, Int32 id)
        {
            lock (_syncObj)
            {
                for (int i = 0; i < m_aTracers.Count; i++)
                {
                    if (m_aTracers[i] != null)
                    {
                        ((zaltevanTracerBase)m_aTracers[i]).Info(message, category, id);
                    }
                }
            }
        }

        public void Warning(String message, String category, Int32 id)
        {
            lock (_syncObj)
            {
                for (int i = 0; i < m_aTracers.Count; i++)
                {
                    if (m_aTracers[i] != null)
                    {
                        ((zaltevanTracerBase)m_aTracers[i]).Warning(message, category, id);
                    }
                }
            }
        }

        public void Error(String message, String category, Int32 id)
        {
            lock (_syncObj)
            {
                for (int i = 0; i < m_aTracers.Count; i++)
                {
                    if (m_aTracers[i] != null)
                    {
                        ((zaltevanTracerBase)m_aTracers[i]).Error(message, category, id);
                    }
                }
            }
        }

        public void Debug(String message, String category)
        {
            // An id of -1 marks a message without an id.
            Debug(message, category, -1);
        }

        public void Trace(String message, String category)
        {
            Trace(message, category, -1);
        }

        public void Info(String message, String category)
        {
            Info(message, category, -1);
        }

        public void Warning(String message, String category)
        {
            Warning(message, category, -1);
        }

        public void Error(String message, String category)
        {
            Error(message, category, -1);
        }

        public void Debug(String message)
        {
            // A null category is written as "?" by the tracer.
            Debug(message, null, -1);
        }

        public void Trace(String message)
        {
            Trace(message, null, -1);
        }

        public void Info(String message)
        {
            Info(message, null, -1);
        }

        public void Warning(String message)
        {
            Warning(message, null, -1);
        }

        public void Error(String message)
        {
            Error(message, null, -1);
        }

        ///
        /// <summary>
        /// Esta funcion mira dentro de la coleccion a ver si existe un objeto que
        /// tenga el mismo path de fichero que recibe como parametro.
        /// </summary>
        ///
        /// <param name="szRutaFile">Parametro del tipo string con el nombre del fichero a mirar</param>
        ///
        /// <returns>
        /// Un valor booleano a FALSE en caso de que exista un fichero igual
        /// en la colección de tracers, TRUE en caso contrario
        /// </returns>
        ///
        public bool ValidFileTracer(String szRutaFile)
        //**********************************************************************
        // Descripción   : Comprobamos si algun tracer ya usa el fichero
        // Parametros IN : szRutaFile : ruta del fichero a comprobar
        // Valor devuelto: FALSE si el fichero ya esta en uso, TRUE si no
        //***********************************************************************
        {
            // Returns false as soon as a file or rotating-file tracer uses exactly this path. The
            // comparison is an ordinal, case-sensitive string match.
            for (int j = 0; j < m_aTracers.Count; j++)
            {
                String name = m_aTracers[j]?.GetType().Name;
                // Matches on the exact type name, so any other subclass of zaltevanTracerToFile is
                // not checked.
                if (name == "zaltevanTracerToFile" ||
                  name == "zaltevanTracerToRotateFiles")
                {
                    if (((zaltevanTracerToFile)m_aTracers[j]).m_sLogFile == szRutaFile)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        ///
        /// <summary>Añadir un tracer a la coleccion</summary>
        ///
        /// <param name="zaltevanTracer">Tracer que vamos a añadir</param>
        ///
        /// <returns>Entero con la posición donde ha quedado colocado el tracer nuevo</returns>
        ///
        public int addTracer(zaltevanTracerBase zaltevanTracer)
        //**********************************************************************
        // Descripción   : Añadimos un nuevo tracer
        // Parametros IN : tracer : tracer que vamos a añadir
        // Valor devuelto: nº en el vector del tracer añadido
        //***********************************************************************
        {
            // Deduplicates by type name. A second console or message-box tracer, an event-log
            // tracer with the same Source, or a file tracer with the same path is not added; the
            // index of the existing one is returned instead.
            lock (_syncObj)
            {
                for (int j = 0; j < m_aTracers.Count; j++)
                {
                    Type tracer = m_aTracers[j]?.GetType();
                    if (tracer != null && tracer.Name == zaltevanTracer.GetType().Name)
                    {
                        switch (tracer.Name)
                        {
                            case "zaltevanTracerToConsole":
                            case "zaltevanTracerToMSGBox":
                                // The parameter is a local copy, so this assignment does not
                                // change the caller's reference; the caller only receives the
                                // index.
                                zaltevanTracer = (zaltevanTracerBase)m_aTracers[j];
                                return j;

                            case "zaltevanTracerToEventLog":
                                // Uses the overloaded ==, which compares EventLog Source, not
                                // object identity.
                                if ((zaltevanTracerToEventLog)m_aTracers[j] == ((zaltevanTracerToEventLog)zaltevanTracer))
                                {
                                    zaltevanTracer = (zaltevanTracerBase)m_aTracers[j];
                                    return j;
                                }
                                break;

                            case "zaltevanTracerToFile":
                            case "zaltevanTracerToRotateFiles":
                                // The overloaded == already compares m_sLogFile, so both
                                // conditions test the same path.
                                if ((zaltevanTracerToFile)m_aTracers[j] == ((zaltevanTracerToFile)zaltevanTracer) ||
                                   ((zaltevanTracerToFile)m_aTracers[j]).m_sLogFile == ((zaltevanTracerToFile)zaltevanTracer).m_sLogFile)
                                {
                                    zaltevanTracer = (zaltevanTracerBase)m_aTracers[j];
                                    return j;
                                }
                                break;
                        }
                    }
                }

                // ArrayList.Add returns the index of the new slot, which is Count before the add.
                return m_aTracers.Add(zaltevanTracer);
            }
        }

        ///
        /// <summary>Eliminar todos los tracers</summary>
        ///
        /// <remarks>
        /// Esta funcion elimina todos los tracers y los destruye para quitarlos de la colección
        /// </remarks>
        ///
        public void removeAllTracers()
        {
            // Disposes each tracer before the list is cleared, so file tracers flush their buffers
            // and stop their threads.
            lock (_syncObj)
            {
                for (int j = 0; j < m_aTracers.Count; j++)
                {
                    ((zaltevanTracerBase)m_aTracers[j])?.Dispose();
                }

                m_aTracers.Clear();
            }
        }

        ///
        /// <summary>Tabular los mensajes</summary>
        ///
        /// <remarks>
        /// Esta funcion consigue que todos los mensajes que se escriban pasen
        /// a estar indentados un tabulador.
        /// </remarks>
        public void indentAll()
        {
            lock (_syncObj)
            {
                // Every tracer's indent level moves together, so output stays aligned across
                // outputs.
                foreach (zaltevanTracerBase tracer in m_aTracers)
                {
                    tracer?.indent();
                }
            }
        }

        ///
        /// <summary>Desabular los mensajes</summary>
        ///
        /// <remarks>
        /// Esta funcion consigue que todos los mensajes que se escriban pasen
        /// a estar indentados un tabulador menos y con ello se desactiva el indentado
        /// realizado y se ponen los mensajes en la misma posición que hasta ahora.
        /// </remarks>
        public void unindentAll()
        {
            lock (_syncObj)
            {
                foreach (zaltevanTracerBase tracer in m_aTracers)
                {
                    // Indent never drops below 0; extra calls are absorbed by the m_indent setter.
                    tracer?.unindent();
                }
            }
        }
        #endregion
    }
}
