/*
 * Event data for reporting an error through ErrorMsgEventHandler: the error text plus an optional
 * stack trace and connector id, each fixed at construction.
 */
using System;

namespace WelnoVia.DataBase.EvolutionDb
{
    public delegate void ErrorMsgEventHandler(object sender, ErrorMsgEventArgs e);

    public partial class ErrorMsgEventArgs : EventArgs
    {
        /// <summary>Descripción del error</summary>
        public string Error { get; private set; }
        /// <summary>Traza con la excepción</summary>
        public string StackTrace { get; private set; }
        /// <summary>Identificador del connector DBR</summary>
        public int IdConnector { get; private set; }


        /// <summary>
        /// Properties not given to a constructor keep their defaults, so StackTrace stays null and
        /// IdConnector stays 0.
        /// </summary>
        public ErrorMsgEventArgs(string err)
        {
            Error = err;
        }

        public ErrorMsgEventArgs(string err, string stackTrace)
        {
            Error = err;
            StackTrace = stackTrace;
        }

        public ErrorMsgEventArgs(string err, string stackTrace, int idConnector)
        {
            Error = err;
            StackTrace = stackTrace;
            IdConnector = idConnector;
        }
    }
}
