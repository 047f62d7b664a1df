using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;

namespace WelnoVia.ZALTEVAN.ExtendedClases
{
    /// <summary>
    /// Cola de mensajes sincronizada, permite método sincronizados de Esperar mensaje para hilos.
    /// </summary>
    public class SyncMessageQueue<T> : IDisposable
    {
        /// <summary>
        /// FIFO store; every access to it is made under lock(this).
        /// </summary>
        private List<T> m_Queue;
        /// <summary>
        /// Auto-reset: each Set releases one waiter, and the signal stays set until a wait consumes
        /// it, so a message queued before the wait still wakes it.
        /// </summary>
        private AutoResetEvent m_WaitMessageEvent;

        /// <summary>
        /// Constructor por defecto
        /// </summary>
        public SyncMessageQueue()
        {
            m_Queue = new List<T>();
            m_WaitMessageEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// Implementación de Dispose para liberar recursos de WaitMessageEvent.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_WaitMessageEvent.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Método para encolar un mensaje.
        /// </summary>
        public void QueueMessage(T message)
        {
            lock (this)
            {
                m_Queue.Add(message);
                // Set after Add and inside the lock, so a woken reader finds the message already
                // in the list.
                m_WaitMessageEvent.Set();
            }
        }

        /// <summary>
        /// Método para esperar a que exista un mensaje en la cola.
        /// </summary>
        public T WaitMessage()
        {
            lock (this)
            {
                if (m_Queue.Count > 0)
                {
                    T msg = m_Queue[0];
                    m_Queue.RemoveAt(0);
                    return msg;
                }
            }

            // Waits outside the lock so producers can enqueue. After waking it checks the list
            // again, because another reader may have taken the message first.
            m_WaitMessageEvent.WaitOne();
            return WaitMessage();
        }

        /// <summary>
        /// Método para esperar a que exista un mensaje en la cola pero con un timeout.
        /// </summary>
        public bool WaitMessage(int timeout, out T message)
        {
            // Measures the time spent, so that a wakeup that finds the queue empty waits only for
            // what is left of the timeout.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            lock (this)
            {
                if (m_Queue.Count > 0)
                {
                    message = m_Queue[0];
                    m_Queue.RemoveAt(0);
                    return true;
                }
            }

            if (m_WaitMessageEvent.WaitOne(timeout))
            {
                sw.Stop();
                // An infinite wait stays infinite.
                if (timeout != Timeout.Infinite)
                    timeout = Math.Max(0, timeout - (int)sw.ElapsedMilliseconds);
                // For example, with a timeout of 1000 ms and a wakeup after 300 ms that finds the
                // queue empty, the retry waits at most 700 ms. Math.Max keeps the value at zero or
                // above.
                return WaitMessage(timeout, out message);
            }

            message = default(T);
            return false;
        }

        /// <summary>
        /// Método para esperar a que exista un mensaje en la cola pero con un timeout y un token
        /// de cancelación.
        /// </summary>
        public bool WaitMessage(int timeout, CancellationToken cToken, out T message)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            lock (this)
            {
                if (m_Queue.Count > 0)
                {
                    message = m_Queue[0];
                    m_Queue.RemoveAt(0);
                    return true;
                }
            }

            // 0 means a message was signalled, 1 means the token was cancelled, and WaitTimeout
            // means time ran out. When both handles are set, WaitAny reports the lowest index, so
            // a pending message wins over cancellation. After cancellation, a last non-blocking
            // look at the queue can still return a message.
            int nRes = WaitHandle.WaitAny(new WaitHandle[] { m_WaitMessageEvent, cToken.WaitHandle }, timeout);
            if (nRes == 0)
            {
                sw.Stop();
                // An infinite wait stays infinite.
                if (timeout != Timeout.Infinite)
                    timeout = Math.Max(0, timeout - (int)sw.ElapsedMilliseconds);
                return WaitMessage(timeout, cToken, out message);
            }
            else if (nRes == 1)
                return WaitMessage(0, out message);

            message = default(T);
            return false;
        }

        /// <summary> 
        /// Método para querer eliminar el mensaje de la cola. Si la cola no nos devuelve el objeto
        /// este método devuelve FALSO, en caso contrario lo elimina de la cola y devuelve VERDADERO. 
        /// </summary>         
        public bool TryDeQueue(T message)
        {
            lock (this)
            {
                // Removes only the first element equal to message under the default equality
                // comparer.
                return m_Queue.Remove(message);
            }
        }

        /// <summary>
        /// Método para establecer un mensaje con preferencia dentro de la cola.
        /// </summary>
        public void SetFirstMessage(T message)
        {
            lock (this)
            {
                // Puts the message ahead of everything already queued; Set wakes one waiter just
                // as QueueMessage does.
                m_Queue.Insert(0, message);
                m_WaitMessageEvent.Set();
            }
        }

        /// <summary>
        /// Método para limpiar la cola.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                // The event is not reset, so a waiter may still wake once and find the list empty;
                // the wait methods then check again and keep waiting.
                m_Queue.Clear();
            }
        }

        /// <summary>
        /// Método para recoger todos los mensajes de la cola y vaciarla al mismo tiempo.
        /// </summary>
        public List<T> GetMessagesAndClear()
        {
            lock (this)
            {
                // Returns a new list, so later enqueues do not change the caller's copy.
                List<T> messages = m_Queue.GetRange(0, m_Queue.Count);
                m_Queue.Clear();
                return messages;
            }
        }
    }
}
