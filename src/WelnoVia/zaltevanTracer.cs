/*
 * Routes log messages at five levels to one static zaltevanTracerContainer shared by the whole
 * process. The static zaltevanTracer overloads fill a missing category with null and a missing id
 * with -1 before reaching the container. They also expose calls that register, remove, indent and
 * unindent the tracers it holds. zaltevanTracerHelper is an instance logger bound to one category
 * and id, and CreateContext derives child loggers whose categories are joined with dots.
 */
using System;
using ZALTEVAN.Core.Logging;

namespace WelnoVia
{
    /// <summary>
    /// ILogger adapter that prefixes messages with the managed thread id and passes them to the
    /// static zaltevanTracer with a fixed category and id; -1 means no id.
    /// </summary>
    public class zaltevanTracerHelper : IContextLogger
    {
        #region Implementación de la clase

        /// <summary>
        /// These defaults match the static overloads: null category and id -1.
        /// </summary>
        public zaltevanTracerHelper()
        {
            m_sCategory = null;
            m_dId = -1;
        }

        public zaltevanTracerHelper(string sCategory)
        {
            m_sCategory = sCategory;
            m_dId = -1;
        }

        public zaltevanTracerHelper(int dId)
        {
            m_sCategory = null;
            m_dId = dId;
        }

        public zaltevanTracerHelper(string sCategory, int dId)
        {
            m_sCategory = sCategory;
            m_dId = dId;
        }
        #endregion

        #region Implementación de ILogger

        public void Trace(string texto)
        {
            // Example: on managed thread 7, Trace("hola") sends "[7] hola" with this logger's
            // category and id.
            zaltevanTracer.Trace(string.Format("[{0}] {1}", System.Threading.Thread.CurrentThread.ManagedThreadId, texto), m_sCategory, m_dId);
        }

        public void Trace(string texto, params object[] args)
        {
            // The text is a composite format string; placeholders that do not match args throw
            // FormatException before anything is logged.
            zaltevanTracer.Trace(string.Format("[{0}] {1}", System.Threading.Thread.CurrentThread.ManagedThreadId, string.Format(texto, args)), m_sCategory, m_dId);
        }

        /// <summary>
        /// Only the message is logged, without stack trace or inner exceptions; a null exception
        /// logs nothing.
        /// </summary>
        public void Trace(Exception ex)
        {
            if (ex != null)
                Trace(ex.Message);
        }

        public void Debug(string texto)
        {
            zaltevanTracer.Debug(string.Format("[{0}] {1}", System.Threading.Thread.CurrentThread.ManagedThreadId, texto), m_sCategory, m_dId);
        }

        public void Debug(string texto, params object[] args)
        {
            zaltevanTracer.Debug(string.Format("[{0}] {1}", System.Threading.Thread.CurrentThread.ManagedThreadId, string.Format(texto, args)), m_sCategory, m_dId);
        }

        public void Debug(Exception ex)
        {
            if (ex != null)
                Debug(ex.Message);
        }

        public void Error(string texto)
        {
            zaltevanTracer.Error(string.Format("[{0}] {1}", System.Threading.Thread.CurrentThread.ManagedThreadId, texto), m_sCategory, m_dId);
        }

        public void Error(string texto, params object[] args)
        {
            zaltevanTracer.Error(string.Format("[{0}] {1}", System.Threading.Thread.CurrentThread.ManagedThreadId, string.Format(texto, args)), m_sCategory, m_dId);
        }

        public void Error(Exception ex)
        {
            if (ex != null)
                Error(ex.Message);
        }

        public void Info(string texto)
        {
            zaltevanTracer.Info(string.Format("[{0}] {1}", System.Threading.Thread.CurrentThread.ManagedThreadId, texto), m_sCategory, m_dId);
        }

        public void Info(string texto, params object[] args)
        {
            // Only Info replaces a null args array with an empty one before formatting.
            zaltevanTracer.Info(string.Format("[{0}] {1}", System.Threading.Thread.CurrentThread.ManagedThreadId, string.Format(texto, args ?? new object[0])), m_sCategory, m_dId);
        }

        public void Info(Exception ex)
        {
            if (ex != null)
                Info(ex.Message);
        }

        public void Warning(string texto)
        {
            zaltevanTracer.Warning(string.Format("[{0}] {1}", System.Threading.Thread.CurrentThread.ManagedThreadId, texto), m_sCategory, m_dId);
        }

        public void Warning(string texto, params object[] args)
        {
            zaltevanTracer.Warning(string.Format("[{0}] {1}", System.Threading.Thread.CurrentThread.ManagedThreadId, string.Format(texto, args)), m_sCategory, m_dId);
        }

        public void Warning(Exception ex)
        {
            if (ex != null)
                Warning(ex.Message);
        }

        #endregion

        #region Implementación de IContextLoggerBuilder

        /// <summary>
        /// The child category joins this one with a dot: parent Db and category Query give
        /// Db.Query, and a null parent gives .Query. The correlation and tab values are not used,
        /// and id defaults to 0 rather than -1.
        /// </summary>
        public IContextLogger CreateContext(string category, int id = 0, string correlation = "", bool tab = false)
        {
            return new zaltevanTracerHelper(m_sCategory + "." + category, id);
        }
        #endregion

        /// <summary>
        /// Public setters let a caller change the category or id later; every following call uses
        /// the new values.
        /// </summary>
        public string m_sCategory { get; set; }
        public int m_dId { get; set; }
    }

    public class zaltevanTracer
    {
        #region implementación de la interfaz
        /// <summary>
        /// Returns the shared static container, so every zaltevanTracer instance hands out the same
        /// logger.
        /// </summary>
        public ILogger GetLogger()
        {
            return (m_xZaltevanTracer);
        }
        #endregion

        public zaltevanTracer()
        {
        }

        #region Funciones estáticas

        /// <summary>
        /// Created once, when the class is first used; all static methods and GetLogger go through
        /// this field, and since it is public, assigning it redirects every later call.
        /// </summary>
        public static zaltevanTracerContainer m_xZaltevanTracer = new zaltevanTracerContainer();

        public static void Debug(string message, string category, int id)
        {
            m_xZaltevanTracer.Debug(message, category, id);
        }

        public static void Trace(string message, string category, int id)
        {
            m_xZaltevanTracer.Trace(message, category, id);
        }

        public static void Info(string message, string category, int id)
        {
            m_xZaltevanTracer.Info(message, category, id);
        }

        public static void Warning(string message, string category, int id)
        {
            m_xZaltevanTracer.Warning(message, category, id);
        }

        public static void Error(string message, string category, int id)
        {
            m_xZaltevanTracer.Error(message, category, id);
        }

        /// <summary>
        /// The shorter overloads fill the missing category with null and the missing id with -1,
        /// then reach the three-argument form.
        /// </summary>
        public static void Debug(string message, string category)
        {
            Debug(message, category, -1);
        }

        public static void Trace(string message, string category)
        {
            Trace(message, category, -1);
        }

        public static void Info(string message, string category)
        {
            Info(message, category, -1);
        }

        public static void Warning(string message, string category)
        {
            Warning(message, category, -1);
        }

        public static void Error(string message, string category)
        {
            Error(message, category, -1);
        }

        public static void Debug(string message, int id)
        {
            Debug(message, null, id);
        }
		
        public static void Trace(string message, int id)
        {
            Trace(message, null, id);
        }

        public static void Info(string message, int id)
        {
            Info(message, null, id);
        }

        public static void Warning(string message, int id)
        {
            Warning(message, null, id);
        }

        public static void Error(string message, int id)
        {
            Error(message, null, id);
        }

        public static void Debug(string message)
        {
            Debug(message, null, -1);
        }

        public static void Trace(string message)
        {
            Trace(message, null, -1);
        }

        public static void Info(string message)
        {
            Info(message, null, -1);
        }

        public static void Warning(string message)
        {
            Warning(message, null, -1);
        }

        public static void Error(string message)
        {
            Error(message, null, -1);
        }

        public static bool ValidFileTracer(string szRutaFile)
        {
            // Passes the path to the container and returns its answer unchanged.
            return (m_xZaltevanTracer.ValidFileTracer(szRutaFile));
        }
        /// <summary>
        /// Añade el tracer que se le pasa como parámetro al generador de trazas.
        /// </summary>
        /// <param name="zaltevan_tracer"></param>
        /// <returns></returns>
        public static int addTracer(zaltevanTracerBase zaltevan_tracer)
        {
            return m_xZaltevanTracer.addTracer(zaltevan_tracer);
        }

        /// <summary>
        /// Elimina todos los tracers asociados al Tracer global.
        /// </summary>
        public static void removeAllTracers()
        {
            m_xZaltevanTracer.removeAllTracers();
        }

        /// <summary>
        /// Identa a todos los tracers asignados al tracer global.
        /// </summary>
        public static void indentAll()
        {
            // Calls are meant to be paired with unindentAll, as GetXmlConfig does in a finally
            // block, so that an indent is undone even on failure.
            m_xZaltevanTracer.indentAll();
        }

        /// <summary>
        /// Desidenta a todos los tracers asignados al tracer global.
        /// </summary>
        public static void unindentAll()
        {
            m_xZaltevanTracer.unindentAll();
        }

        #endregion
    }
}
