/*
 * Gives each instance a numeric id from a static counter shared by every subclass, an optional
 * object-type label, a dispose pattern that runs an overridable release hook at most once, and
 * logging methods. Each logging call puts the managed thread id in brackets before the message and
 * passes a category and the instance id to zaltevanTracer. The category is the object-type label
 * if one was set, otherwise the runtime type name, and in both cases ends with "." and the result
 * of getMetodoEjecutado.
 */
using System;
using System.Threading;

namespace WelnoVia
{
    public class zaltevanBase : IDisposable
    {
        private bool _bdisposed;
        protected bool m_bdisposed { get { return _bdisposed; } set { _bdisposed = value; } }        

        public static int m_idGlobal 
        { 
            get { return _idGlobal; } 
            set { _idGlobal = value; } 
        }        
        private static int _idGlobal;

        public int m_id 
        { 
            get { return _id; } 
            set { _id = value; } 
        }        
        private int _id;

        // Tipo de objeto
        public string m_sObjType
        {
            get { return _sObjType; }
            set { _sObjType = value; }
        }
        private string _sObjType = "";


        #region Dispose
        public zaltevanBase()
        {
            try
            {
                m_bdisposed = false;

                // Ids run from 1 to 100000 and then wrap. For example, a counter at 99999 gives
                // the id 100000, and the next instance finds 100000, so the counter resets and it
                // gets id 1.
                if (m_idGlobal < 100000)
                {
                    m_idGlobal++;
                }
                else
                {
                    m_idGlobal = 1;
                }
                m_id = m_idGlobal;
            }
            catch (Exception ex)
            {
                // Any failure while assigning the id is wrapped in zaltevanException, with the
                // constructor's name as context.
                throw new zaltevanException("zaltevanBase()", ex);
            }
        }
        /// <summary>
        /// Chaining to the parameterless constructor assigns the id before the object type is set.
        /// </summary>
        public zaltevanBase(string objType) : this()
        {
            m_sObjType = objType;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~zaltevanBase()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag means LiberarRecursos runs only once, whichever of Dispose() or the
            // finalizer comes first. The disposing argument is not checked, so the finalizer path
            // also calls the hook.
            if (!m_bdisposed)
            {
                m_bdisposed = true;
                GC.SuppressFinalize(this);

                LiberarRecursos();
            }
        }

        /// <summary>
        /// Override this to release resources. The base version does nothing.
        /// </summary>
        protected virtual void LiberarRecursos()
        {
        }
        #endregion

        private string getMetodoEjecutado()
        {
            return "?";
        }

        #region Métodos de trazabilidad
        private string Categoria()
        {
            string sCategory;

            // Example: a subclass WelnoVia.Foo with no objType gets the category "Foo.?", because
            // getMetodoEjecutado always returns "?".
            if (m_sObjType != "")
            {
                sCategory = m_sObjType;
            }
            else
            {
                // Replace strips every occurrence of "WelnoVia.", not only the leading one.
                sCategory = GetType().ToString().Replace("WelnoVia.", "");
            }


            sCategory += "." + getMetodoEjecutado();

            return sCategory;
        }

        public void Debug(string message)
        {
            // For example, "hello" logged on thread 12 is sent as "[12]hello".
            zaltevanTracer.Debug("[" + Thread.CurrentThread.ManagedThreadId.ToString() + "]" + message, Categoria(), this.m_id);
        }
        public void Trace(string message)
        {
            zaltevanTracer.Trace("[" + Thread.CurrentThread.ManagedThreadId.ToString() + "]" + message, Categoria(), this.m_id);
        }
        public void Info(string message)
        {
            zaltevanTracer.Info("[" + Thread.CurrentThread.ManagedThreadId.ToString() + "]" + message, Categoria(), this.m_id);
        }
        public void Warning(string message)
        {
            zaltevanTracer.Warning("[" + Thread.CurrentThread.ManagedThreadId.ToString() + "]" + message, Categoria(), this.m_id);
        }
        public void Error(string message)
        {
            zaltevanTracer.Error("[" + Thread.CurrentThread.ManagedThreadId.ToString() + "]" + message, Categoria(), this.m_id); 
        }
        #endregion
    }
}
