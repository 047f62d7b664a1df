/*
 * Exposes the error text under ErrorMessage by reading and writing Error.
 */
using System;

namespace WelnoVia.DataBase.EvolutionDb
{
    public partial class ErrorMsgEventArgs : EventArgs
    {
        public string ErrorMessage { get { return Error; } set { Error = value; } }
    }
}
