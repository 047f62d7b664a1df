using System;

namespace WelnoVia.DataBase.EvolutionDb
{
    /// <summary>
    /// Event data carrying an error text.
    /// </summary>
    public class ErrorMsgEventArgs : EventArgs
    {
        public ErrorMsgEventArgs(string errorMsg)
        {
            ErrorMessage =  errorMsg;
        }
        public string ErrorMessage { get; set; }
    }
}
