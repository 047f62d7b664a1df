/*
 * Lets one thread wait for a response string that another thread supplies. SetResponse stores the
 * message and signals an auto-reset event, and WaitResponse blocks up to the timeout, then returns
 * the stored message or, on timeout, logs a warning and returns an empty string. The other classes
 * only hold constants: an error return value and string cause codes for queue conditions.
 */
using System;
using System.Data.SqlClient;
using System.Threading;

namespace WelnoVia
{
    public class ReturnValues
    {
        public const int Error = -1;
    }

    public class RequestSyncObj : IDisposable
    {
        public string m_sResponse;
        public object m_oPreResponseDataObj;
        private AutoResetEvent m_SyncEvent;
        private int m_nResponseTimeout;
        
        public RequestSyncObj(int nResponseTimeout)
        {
            m_sResponse = string.Empty;
            // The event starts unsignalled, so WaitResponse blocks until SetResponse. Being
            // auto-reset, each signal releases one wait.
            m_SyncEvent = new AutoResetEvent(false);

            // This is passed to WaitOne as milliseconds.
            m_nResponseTimeout = nResponseTimeout;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_SyncEvent.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void SetResponse(string message)
        {
            lock (this)
            {                
                m_sResponse = message;
                // If this runs before WaitResponse, the event stays signalled and the later wait
                // returns at once.
                m_SyncEvent.Set();
            }
        }

        public string WaitResponse()
        {
            if (m_SyncEvent.WaitOne(m_nResponseTimeout, false))
            {
                return m_sResponse;
            }
            else
            {
                zaltevanTracer.Warning("RequestSyncObj::WaitResponse TIMEOUT.");
                // On timeout the result is the same as an empty response.
                return string.Empty;
            }
        }
    }

    public class ECodigoCausa
    {
        public const string ECC_UQUEUE_CLOSED = "171";
        public const string ECC_UQUEUE_SATURATED_POSITION = "172";
        public const string ECC_UQUEUE_SATURATED_TIMEOUT = "173";
        public const string ECC_UQUEUE_READY_TO_ROUTE_TIMEOUT = "194";
        public const string ECC_UQUEUE_ROUTING_TIMEOUT = "226";
        public const string ECC_UQUEUE_LICENSE_LIMIT_REACHED = "196";
    }
}
