namespace WelnoVia
{
    using System;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using System.Configuration;

    /// <summary>Iterador de trazas a ficheros</summary>
    public class zaltevanTracerToFile : zaltevanTracerBase
    {
        /// <summary>
        /// Used as the identity for duplicate checks and equality.
        /// </summary>
        private String _sLogFile;
        ///
        /// <summary>Fichero donde se va a escribir el contenido de la traza</summary>
        ///
        public String m_sLogFile { get { return _sLogFile; } set { _sLogFile = value; } }
        private Boolean _bBorrarFichero;
        ///
        /// <summary>Indica si el fichero de trazas se ha de borrar cuando se empieza</summary>
        ///
        protected Boolean m_bBorrarFichero { get { return _bBorrarFichero; } set { _bBorrarFichero = value; } }

        /// <summary>Nº de caracteres que se espera capturar para enviar al fichero</summary>
        public long m_bufferSize { get { return _zaltevanTracesConfig.BufferSize; } set { _zaltevanTracesConfig.BufferSize = value; } }
        /// <summary>Si se envían a fichero con hilo de fondo o no</summary>
        public bool m_bAsync { get { return _zaltevanTracesConfig.Async; } set { _zaltevanTracesConfig.Async = value; } }

        /// <summary>
        /// Environment.TickCount value at or after which a time-based flush is due.
        /// </summary>
        private int _tNextFlush;
        protected int m_tNextFlush { get { return _tNextFlush; } set { _tNextFlush = value; } }

        Dispatcher m_disp { get; set; }
        /// <summary>Buffer intermedio donde se van guardando las trazas enviadas</summary>
        protected StringBuilder m_sBuffer;

        /// <summary>
        /// Two file tracers are == when their paths match, even if they are different objects.
        /// </summary>
        public static bool operator ==(zaltevanTracerToFile a, zaltevanTracerToFile b)
        {
            // Si los dos objetos estan apuntando al mismo objeto... son iguales
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // Si alguno de los dos objetos es null pueden ser iguales (o los dos null o alguno de ellos null y el otro no)
            if ((a as object) == null || (b as object) == null)
            {
                return false;
            }

            // son iguales si el nombre del objeto es el mismo
            return a.m_sLogFile == b.m_sLogFile;
        }

        public static bool operator !=(zaltevanTracerToFile a, zaltevanTracerToFile b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Equals and GetHashCode keep reference identity; only the operators compare by path.
        /// </summary>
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
        /// <remarks>
        ///		Este constructor deja todas las variables miembro de esta clase
        /// con los valores por defecto.
        /// </remarks>
        ///
        /// <param name="logFile">Path del fichero donde se están enviando las trazas</param>
        ///
        public zaltevanTracerToFile(String logFile)
            : this(logFile, false)
        {
        }

        /// <summary>Constructor de la clase</summary>
        public zaltevanTracerToFile(String logFile, Boolean BorrarFichero)
            : base()
        {
            this.m_sLogFile = logFile;
            this.m_sBuffer = new StringBuilder();
            // A refreshed config can later turn background writing off.
            this._zaltevanTracesConfig.Async = true;
            long bufferSize;

            try
            {
                // Missing setting gives 60000 characters. An unparseable or negative value gives
                // 0, which makes every write flush.
                string setting = ConfigurationManager.AppSettings["zaltevanTracer.BufferSize"];
                if (setting == null)
                {
                    bufferSize = 60000;
                }
                else
                {
                    bufferSize = Convert.ToInt64(setting);
                }
            }
            catch (Exception)
            {
                bufferSize = -1;
            }

            if (bufferSize < 0)
            {
                bufferSize = 0;
            }

            _zaltevanTracesConfig.BufferSize = bufferSize;
            this.m_bBorrarFichero = BorrarFichero;
            // The first time-based flush falls due 1 s after construction.
            this.m_tNextFlush = Environment.TickCount + 1000;

            if (m_bBorrarFichero)
            {
                // Runs before the writer thread starts, so nothing from this instance can be
                // appended yet.
                BorraFichero();
            }

            ManualResetEvent mre = new System.Threading.ManualResetEvent(false);
            System.Windows.Threading.Dispatcher disp = null;
            // Dedicated dispatcher thread that runs the background appends one at a time, in the
            // order they were queued.
            this._dispatcherThread = new Thread(new ThreadStart(() =>
            {
                try
                {
                    disp = Dispatcher.CurrentDispatcher;
                    // Signals as soon as the dispatcher exists. The finally block also signals if
                    // startup fails, so the constructor never hangs.
                    mre.Set();
                    Dispatcher.PushFrame(new DispatcherFrame());
                }
                finally
                {
                    mre.Set();
                }
            }));

            // A background thread, so it does not keep the process alive.
            this._dispatcherThread.IsBackground = true;
            this._dispatcherThread.Start();
            // Blocks until disp has been captured, so m_disp is set before any flush can use it.
            mre.WaitOne();
            this.m_disp = disp;
            // Starts the one-second watchdog that flushes text left in the buffer when no further
            // writes arrive.
            m_xTimer = new Timer(WatchDog, null, 1000, Timeout.Infinite);
        }

        protected override void Dispose(Boolean b)
        //**********************************************************************
        // Descripción   : Destructor de la clase
        // Parametros IN : -
        // Valor devuelto: -
        //***********************************************************************
        {
            // Upper bound in milliseconds for each wait during shutdown.
            Int32 timeout = 30000;
            if (!m_bdisposed)
            {
                lock (_syncObj)
                {
                    var re = new System.Threading.ManualResetEvent(false);
                    // Waits for a running WatchDog to finish before the final flush.
                    m_xTimer.Dispose(re);
                    re.WaitOne(timeout);
                    m_xTimer = null;
                    // The forced flush waits until the dispatcher has written the data, so the
                    // data reaches the file before shutdown.
                    TryFlush(true);
                }

                if (m_disp != null)
                {
                    // Shutdown runs after the final flush has been queued and completed.
                    m_disp.BeginInvoke(DispatcherPriority.Normal, new Action(m_disp.InvokeShutdown));
                }

                if (_dispatcherThread != null)
                {
                    _dispatcherThread.Join(timeout);
                }

                base.Dispose(b);
                m_bdisposed = true;
            }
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
        /// es enviar la petición de escritura en un fichero del mensaje que se le envía.
        /// </remarks>
        ///
        /// <param name="message">Mensaje con la traza que se quiere enviar</param>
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
            // Buffers the line; disk writes happen only when TryFlush decides a flush is due.
            m_sBuffer.AppendLine(message);
            TryFlush();
        }
        #endregion

        #region PRIVATE FUNCS
        Timer m_xTimer;
        Thread _dispatcherThread;
        ///
        /// <summary>Necesitamos posibilidad de forzar el guardado de la traza en el fichero</summary>
        ///
        protected void TryFlush(Boolean ForceFlush = false)
        //**********************************************************************
        // Descripción   : Hago flush del fichero si hay datos y se fuerza, se ha
        //                 llenado el buffer o ha pasado 1 seg
        // Parametros IN : -
        // Valor devuelto: -
        //***********************************************************************
        {
            StringBuilder tmpBuffer;
            // An empty buffer is never written, even when the flush is forced.
            if (m_sBuffer.Length <= 0)
            {
                return;
            }

            //Si es Forzado o el buffer ha superado el tamaño permitido o ha pasado mas de 1s, volcamos
            if (ForceFlush || m_sBuffer.Length >= m_bufferSize || System.Environment.TickCount - m_tNextFlush >= 0)
            {
                //Hacemos un flush del buffer; sin hilo de fondo (al salir el proceso) se escribe aquí
                if (_zaltevanTracesConfig.Async && _dispatcherThread.IsAlive)
                {
                    try
                    {
                        // The buffer is handed over to the dispatcher and a new one replaces it,
                        // so the caller never appends to text that is being written.
                        tmpBuffer = m_sBuffer;
                        if (ForceFlush)
                        {
                            var mre = new System.Threading.ManualResetEvent(false);
                            m_disp.BeginInvoke(DispatcherPriority.Normal, new Action(() => { try { SyncFlush(m_sLogFile, tmpBuffer); } finally { mre.Set(); } }));
                            // Waits without a timeout until the append has run on the dispatcher
                            // thread.
                            mre.WaitOne();
                        }
                        else
                        {
                            m_disp.BeginInvoke(DispatcherPriority.Normal, new Action(() => { SyncFlush(m_sLogFile, tmpBuffer); }));
                        }
                    }
                    finally
                    {
                        m_sBuffer = new StringBuilder();
                    }
                }
                else
                {
                    // Writes on the calling thread, which holds the tracer lock.
                    SyncFlush();
                }

                //Fijamos Tick del siguiente flush
                m_tNextFlush = System.Environment.TickCount + 1000;
            }
        }

        private void SyncFlush()
        {
            try
            {
                File.AppendAllText(m_sLogFile, m_sBuffer.ToString());
            }
            catch (Exception)
            {
                //Nos quedamos la traza
                try
                {
                    // On failure the text goes to a ".lost" file beside the log. For example,
                    // "app.log" becomes "app.log.lost".
                    File.AppendAllText(m_sLogFile + ".lost", m_sBuffer.ToString());
                }
                catch
                {
                    //No hay acceso ni siquiera al lost, no podemos hacer mas
                }
            }
            finally
            {
                // The buffer is cleared even when both writes fail, so that text is dropped.
                m_sBuffer.Clear();
            }
        }

        /// <summary>
        /// Static and given its own buffer, so a queued flush never touches the live m_sBuffer.
        /// </summary>
        static private void SyncFlush(String fileName, StringBuilder buffer)
        {
            try
            {
                File.AppendAllText(fileName, buffer.ToString());
            }
            catch (Exception)
            {
                //Nos quedamos la traza
                try
                {
                    File.AppendAllText(fileName + ".lost", buffer.ToString());
                }
                catch
                {
                    //No hay acceso ni siquiera al lost, no podemos hacer mas
                }
            }
        }

        ///
        /// <summary>Borrar el fichero de trazas</summary>
        ///
        private void BorraFichero()
        //**********************************************************************
        // Descripción   : Borramos el fichero de trazas.
        // Parametros IN : -
        // Valor devuelto: -
        //***********************************************************************
        {
            //Intentamos borrar el fichero. Si no podemos, seguimos sin borrarlo
            try
            {
                // A missing file, or one that cannot be deleted, leaves the constructor to carry
                // on.
                File.Delete(this.m_sLogFile);
            }
            catch
            {
                return;
            }
        }

        void WatchDog(object state)
        {
            lock (_syncObj)
            {
                // Null means Dispose has taken the timer. Returning here stops the watchdog for
                // good.
                if (m_xTimer == null) return;

                try
                {
                    // Each run disposes the current one-shot timer and creates a new one, so runs
                    // never overlap.
                    m_xTimer.Dispose();
                    TryFlush();
                }
                finally
                {
                    m_xTimer = new Timer(WatchDog, null, 1000, Timeout.Infinite);
                }
            }
        }
        #endregion
    }
}
