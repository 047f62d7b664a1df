namespace WelnoVia
{
    using System;
    using System.Text;
    using System.Threading;
    using WelnoVia.Traces;

    using global::ZALTEVAN.Core.Logging;

    /// <summary>Clase base de los tracers implementación del patrón Iterator</summary>
    public abstract class zaltevanTracerBase : ILogger, IDisposable
    {
        #region VARIABLES GLOBALES
        /// <summary>
        /// Esta clase ha sido destruida?
        /// </summary>
        private bool _bdisposed;
        #endregion

        #region ACCESORS
        #region GET/SET m_bDisposed
        /// <summary>
        /// Set only once the config timer is stopped; it keeps Dispose(bool) from running twice.
        /// </summary>
        protected bool m_bdisposed { get { return _bdisposed; } set { _bdisposed = value; } }
        #endregion
        #region GET/SET m_allowIndent
        /// <summary>
        /// Off for the event log, where tab prefixes are unwanted.
        /// </summary>
        public bool m_allowIndent { get; set; }
        #endregion
        #region GET/SET m_indent
        //**********************************************************************
        // Nivel actual de tabulador (nº de tabs)
        private Int32 _indent;
        /// <summary>
        /// Clamped at 0, so unbalanced unindent calls cannot produce a negative tab count.
        /// </summary>
        protected Int32 m_indent
        {
            get
            {
                return _indent;
            }
            set
            {
                if (value < 0)
                {
                    _indent = 0;
                    return;
                }

                _indent = value;
            }
        }
        #endregion

        #region GET/SET m_NIndentSpaces
        //**********************************************************************
        // nº espacios de indentado (nº de espacios por cada indentado).
        private Int32 _NIndentSpaces;
        /// <summary>
        /// Negative values are stored as 0, which turns indentation off without changing m_indent.
        /// </summary>
        public Int32 m_NIndentSpaces
        {
            get
            {
                return _NIndentSpaces;
            }
            set
            {
                if (value < 0)
                {
                    _NIndentSpaces = 0;
                    return;
                }

                _NIndentSpaces = value;
            }
        }
        #endregion
        #region GET/SET m_dLevel
        //**********************************************************************
        public Int32 m_dLevel
        {
            get
            {
                // Reads the current config object, which the timer can replace at any moment.
                return _zaltevanTracesConfig.Level;
            }
            set
            {
                // Clamps into the Debug..Error range. It writes into the current config object, so
                // the next config refresh can overwrite it.
                if (value < zaltevanTracesLevel.Debug)
                {
                    _zaltevanTracesConfig.Level = zaltevanTracesLevel.Debug;
                }
                else
                {
                    if (value > zaltevanTracesLevel.Error)
                    {
                        _zaltevanTracesConfig.Level = zaltevanTracesLevel.Error;
                    }
                    else
                    {
                        _zaltevanTracesConfig.Level = value;
                    }
                }
            }
        }
        #endregion

        #region GET/SET m_bShowMilliseconds
        /// <summary>
        /// Visualizar MilliSegundos en tiempos de traza
        /// </summary>
        public Boolean m_bShowMilliseconds
        {
            get
            {
                return this._zaltevanTracesConfig.ShowMilliseconds;
            }
            set
            {
                _zaltevanTracesConfig.ShowMilliseconds = value;
            }
        }
        #endregion

        protected object _syncObj = new Object();
        protected zaltevanTracesConfig _zaltevanTracesConfig;
        #endregion

        #region BUILDER/DESTRUCTOR
        ///
        /// <summary>Constructor de la clase</summary>
        ///
        /// <remarks>
        ///		Este constructor inizializa todas la variables miembro de esta clase
        /// con los valores por defecto.
        /// </remarks>
        ///
        public zaltevanTracerBase()
        {
            m_bdisposed = false;
            m_allowIndent = true;
            m_indent = 0;
            m_NIndentSpaces = 1;

            // These defaults apply until SetConfigInterface supplies a source. A refresh then
            // replaces the whole object, including values set by derived constructors.
            _zaltevanTracesConfig = new zaltevanTracesConfig()
            {
                Async = true,
                BufferSize = 60000,
                Level = zaltevanTracesLevel.Debug,
                LogBytes = 10000000,
                MaxLogNum = 10,
                ShowMilliseconds = true,
            };

            lock (_timerLock)
            {
                // One-shot timer, first run after 5 s. GetConfigTimerFn re-arms it on each run, so
                // two refreshes never overlap.
                _checkConfigTimer = new Timer(GetConfigTimerFn, null, CHECK_TIMER_INTERVAL, Timeout.Infinite);
            }
        }

        ///
        /// <summary>Destructor de la clase</summary>
        ///
        /// <remarks>
        ///		Este destructor llama a la funcion privada DISPOSE con el parametro FALSE
        /// para que libere el contenido de las variables de esta clase.
        /// </remarks>
        ///
        ~zaltevanTracerBase()
        {
            // Only stops the config timer. Derived overrides decide what else is released.
            Dispose(false);
        }

        ///
        /// <summary>
        /// Public function Dispose
        /// La funcion Dispose llama a la funcion del propio objeto
        /// que se esta utilizando pasandole el parametro disposing a TRUE,
        /// para que libere la memoria que tuviera reservada y a continuacion
        /// indica al GC que no es necesario llamar al destructor.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Delay in milliseconds between config refreshes.
        /// </summary>
        const int CHECK_TIMER_INTERVAL = 5000;

        Timer _checkConfigTimer;
        object _timerLock = new Object();

        /// <summary>
        /// When null, GetConfig does nothing and the defaults stay in place.
        /// </summary>
        private IZaltevanTracerConfig _cfgBuilder;

        ///
        /// <summary>
        /// Function Dispose
        /// Esta funcion detiene el temporizador de revision de la configuracion,
        /// esperando a que termine, si no se habia hecho ya.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Runs once. m_bdisposed is set last, after the timer has been stopped.
            if (!m_bdisposed)
            {
                var re = new System.Threading.ManualResetEvent(false);
                bool timerOk = false;

                lock (_timerLock)
                {
                    if (_checkConfigTimer != null)
                    {
                        // Dispose(WaitHandle) signals re once any running callback has finished.
                        // Setting the field to null under the lock stops the callback from
                        // re-arming the timer.
                        _checkConfigTimer.Dispose(re);
                        _checkConfigTimer = null;
                        timerOk = true;
                    }
                }

                if (timerOk)
                {
                    // Waits at most 15 s for a running refresh, so a hung config source cannot
                    // block Dispose forever.
                    re.WaitOne(15 * 1000);
                }

                m_bdisposed = true;
            }
        }

        #region METODOS PUBLICOS
        ///
        /// <summary>Fija el origen de la configuracion que se usara</summary>
        ///
        /// <param name="cfgBuilder">Interfaz que devuelve la configuracion que se usara para
        /// inicializar y revisar periodicamente la clase que va a heredar esta</param>
        public void SetConfigInterface(IZaltevanTracerConfig cfgBuilder)
        {
            // Reads the config immediately, so the source is applied before the first timer tick.
            // Exceptions from the source are not caught here.
            _cfgBuilder = cfgBuilder;
            GetConfig();
        }

        ///
        /// <summary>Tabular los mensajes</summary>
        ///
        /// <remarks>
        /// Esta funcion consigue que todos los mensajes que se escriban pasen
        /// a estar indentados un tabulador.
        /// </remarks>
        public void indent()
        {
            m_indent++;
        }

        ///
        /// <summary>Desabular los mensajes</summary>
        ///
        /// <remarks>
        /// Esta funcion consigue que todos los mensajes que se escriban pasen
        /// a estar indentados un tabulador menos y con ello se desactiva el indentado
        /// realizado y se ponen los mensajes en la misma posición que hasta ahora.
        /// </remarks>
        public void unindent()
        {
            m_indent--;
        }
        #endregion

        #region VIRTUAL FUNCS
        #region DEBUG
        ///
        /// <summary>Enviar una traza de control interno (Nivel DEBUG)</summary>
        ///
        /// <param name="message">Mensaje de la traza</param>
        /// <param name="category">Categoria de la traza</param>
        /// <param name="id">Numero de identificador de la traza</param>
        ///
        public void Debug(String message, String category, Int32 id)
        //**********************************************************************
        // Descripción   : Envia una traza de control interno (DEBUG)
        // Parametros IN : mensaje, categoria, ID
        // Valor devuelto: -
        //***********************************************************************
        {
            // A message is written when its level is at or above the configured level. With Level
            // set to Warning, Debug, Trace and Info are dropped.
            if (zaltevanTracesLevel.Debug >= m_dLevel)
            {
                WriteFormatLine(message, zaltevanTracesLevel.Debug, category, id);
            }
        }
        #endregion

        #region TRACE
        ///
        /// <summary>Enviar una traza de traza interna (Nivel TRACE)</summary>
        ///
        /// <param name="message">Mensaje de la traza</param>
        /// <param name="category">Categoria de la traza</param>
        /// <param name="id">Numero de identificador de la traza</param>
        ///
        public void Trace(String message, String category, Int32 id)
        //**********************************************************************
        // Descripción   : Envia una traza de traza interna (TRACE)
        // Parametros IN : mensaje, categoria, ID
        // Valor devuelto: -
        //***********************************************************************
        {
            if (zaltevanTracesLevel.Trace >= m_dLevel)
            {
                WriteFormatLine(message, zaltevanTracesLevel.Trace, category, id);
            }
        }
        #endregion

        #region INFO
        ///
        /// <summary>Enviar una traza de información (Nivel INFO)</summary>
        ///
        /// <param name="message">Mensaje de la traza</param>
        /// <param name="category">Categoria de la traza</param>
        /// <param name="id">Numero de identificador de la traza</param>
        ///
        public void Info(String message, String category, Int32 id)
        //**********************************************************************
        // Descripción   : Envia una traza de información (INFO)
        // Parametros IN : mensaje, categoria, ID
        // Valor devuelto: -
        //***********************************************************************
        {
            if (zaltevanTracesLevel.Info >= m_dLevel)
            {
                WriteFormatLine(message, zaltevanTracesLevel.Info, category, id);
            }
        }
        #endregion

        #region WARNING
        ///
        /// <summary>Enviar una traza de warning (Nivel WARNING)</summary>
        ///
        /// <param name="message">Mensaje de la traza</param>
        /// <param name="category">Categoria de la traza</param>
        /// <param name="id">Numero de identificador de la traza</param>
        ///
        public void Warning(String message, String category, Int32 id)
        //**********************************************************************
        // Descripción   : Envia una traza de warning (warning)
        // Parametros IN : mensaje, categoria, ID
        // Valor devuelto: -
        //***********************************************************************
        {
            if (zaltevanTracesLevel.Warning >= m_dLevel)
            {
                WriteFormatLine(message, zaltevanTracesLevel.Warning, category, id);
            }
        }
        #endregion

        #region ERROR
        ///
        /// <summary>Enviar una traza de error (Nivel ERROR)</summary>
        ///
        /// <param name="message">Mensaje de la traza</param>
        /// <param name="category">Categoria de la traza</param>
        /// <param name="id">Numero de identificador de la traza</param>
        ///
        public void Error(String message, String category, Int32 id)
        //**********************************************************************
        // Descripción   : Envia una traza de error (ERROR)
        // Parametros IN : mensaje, categoria, ID
        // Valor devuelto: -
        //***********************************************************************
        {
            if (zaltevanTracesLevel.Error >= m_dLevel)
            {
                WriteFormatLine(message, zaltevanTracesLevel.Error, category, id);
            }
        }
        #endregion
        #endregion

        #region Traducciones
        #region DEBUG
        public void Debug(String message)
        {
            Debug(message, null, -1);
        }

        public void Debug(String message, String category)
        {
            Debug(message, category, -1);
        }
        #endregion
        #region TRACE
        public void Trace(String message)
        {
            Trace(message, null, -1);
        }

        public void Trace(String message, String category)
        {
            Trace(message, category, -1);
        }
        #endregion
        #region INFO
        public void Info(String message)
        {
            Info(message, null, -1);
        }

        public void Info(String message, String category)
        {
            Info(message, category, -1);
        }
        #endregion
        #region WARNING
        public void Warning(String message)
        {
            Warning(message, null, -1);
        }

        public void Warning(String message, String category)
        {
            Warning(message, category, -1);
        }
        #endregion
        #region ERROR
        public void Error(String message)
        {
            Error(message, null, -1);
        }

        public void Error(String message, String category)
        {
            Error(message, category, -1);
        }
        #endregion
        #endregion

        #region TOSTRING

        /// <summary>
        /// Written as the first Debug line of each tracer, so the log records the settings in
        /// effect.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().ToString() + ": ");
            sb.Append("_zaltevanTracesConfig:" + _zaltevanTracesConfig?.ToString());
            return sb.ToString();
        }

        #endregion
        #region DIRECT FUNCIONS
        ///
        /// <summary>Esta funcion se encarga de escribir una linea</summary>
        ///
        /// <remarks>
        ///		Esta función se encarga de escribir una línea en el lugar que se le diga, 
        /// según el tipo derivado de esta clase implementada. para ello envía un mensaje y lo pinta
        /// el Console, la consola de eventos, un fichero, etc.
        /// </remarks>
        ///
        /// <param name="message">Mensaje con la traza que se quiere enviar</param>
        ///
        /// <returns>Nada</returns>
        ///
        protected virtual void WriteLine(String message)
        //**********************************************************************
        // Descripción   : Funcion que escribe la traza formateada
        // Parametros IN : lo que se escribe
        // Valor devuelto: -
        //***********************************************************************
        {
        }
        #endregion

        #region FUNCIONES PRIVADAS
        ///
        /// <summary>Formateador de mensajes de traza</summary>
        ///
        /// <remarks>
        /// Esta función formatea un mensaje de traza completo con los datos propios
        /// de fecha y nivel y envía la línea a la función virtual para que esta se encargue de escribirlo
        /// según quienes hayan heredado esta clase base.
        /// </remarks>
        ///
        /// <param name="message">Mensaje de la traza</param>
        /// <param name="level">Nivel de la traza</param>
        /// <param name="category">Categoria de la traza</param>
        /// <param name="id">Numero de identificador de la traza</param>
        ///
        private void WriteFormatLine(String message, Int32 level, String category, Int32 id)
        //**********************************************************************
        // Descripción   : formatea la traza
        // Parametros IN : mensaje, level, categoria, ID
        // Valor devuelto: -
        //***********************************************************************
        {
            // Any formatting or writing failure is swallowed, so tracing never throws into the
            // caller.
            try
            {
                if (category == null || category == "")
                {
                    category = "?";
                }

                // mira el nivel de la traza a enviar
                string levelStr;
                // Several levels share the same two-character code in the output line.
                switch (level)
                {
                    case zaltevanTracesLevel.Trace:
                        levelStr = "00";
                        break;

                    case zaltevanTracesLevel.Debug:
                        levelStr = "00";
                        break;

                    case zaltevanTracesLevel.Info:
                        levelStr = "04";
                        break;

                    case zaltevanTracesLevel.Warning:
                        levelStr = "02";
                        break;

                    case zaltevanTracesLevel.Error:
                        levelStr = "01";
                        break;

                    default:
                        levelStr = "00";
                        break;
                }

                // This is the id, not the category: it is zero-padded to 5 characters. For
                // example, 42 gives "00042" and -1 gives "000-1".
                String szCategory = Convert.ToString(id).PadLeft(5, '0');

                // añadimos la indentación si toca
                if (m_allowIndent && m_indent > 0)
                {
                    // Repeats the tab character m_indent * m_NIndentSpaces times, both at the
                    // start and after every newline. For example, indent 2 with 1 space per step
                    // gives two tabs on each line.
                    message = "".PadLeft(m_indent * m_NIndentSpaces, '\t') + message.Replace("\n", "\n" + "".PadLeft(m_indent * m_NIndentSpaces, '\t'));
                }

                // Serialises WriteLine calls and config swaps within one tracer. Derived WriteLine
                // overrides rely on this for their buffers.
                lock (_syncObj)
                {
                    if (_firstTrace)
                    {
                        // Cleared before the recursive Debug call. The lock is re-entrant, so
                        // without this the nested call would recurse forever.
                        _firstTrace = false;
                        Debug(ToString());
                    }

                    // The line looks like: <timestamp>Z code category[id] [threadId]> message. The
                    // timestamp is UTC, from DateTime.UtcNow.
                    WriteLine("<" + DateTime.UtcNow.ToString(_zaltevanTracesConfig.ShowMilliseconds ? "yyyy-MM-ddTHH:mm:ss.fff" : "yyyy-MM-ddTHH:mm:ss") + "Z " + levelStr + " " +
                              category + "[" + szCategory + "] [" + Thread.CurrentThread.ManagedThreadId.ToString() + "]> " + message);
                }
            }
            catch { }
        }

        void GetConfigTimerFn(object o = null)
        {
            lock (_timerLock)
            {
                // A null timer means Dispose has run; returning here keeps the timer from being
                // re-armed.
                if (_checkConfigTimer == null) return;

                try
                {
                    _checkConfigTimer.Dispose();
                }
                catch { }
            }

            try
            {
                // Failures from the config source are ignored; the previous config stays in
                // effect.
                GetConfig();
            }
            catch
            {
            }
            finally
            {
                lock (_timerLock)
                {
                    // Re-arms the timer only if Dispose has not cleared it in the meantime.
                    if (_checkConfigTimer != null)
                    {
                        _checkConfigTimer = new Timer(GetConfigTimerFn, null, CHECK_TIMER_INTERVAL, Timeout.Infinite);
                    }
                }
            }
        }

        private void GetConfig()
        {
            if (_cfgBuilder != null)
            {
                // The config object is built outside the lock, so a slow source does not block
                // tracing.
                zaltevanTracesConfig newT = _cfgBuilder.GetConfig();

                lock (_syncObj)
                {
                    // Replaced as a whole, so a reader sees either the old set of settings or the
                    // new one.
                    _zaltevanTracesConfig = newT;
                }
            }
        }

        /// <summary>
        /// Volatile so that the flag is read fresh on every thread.
        /// </summary>
        volatile bool _firstTrace = true;
        #endregion
    }
}
