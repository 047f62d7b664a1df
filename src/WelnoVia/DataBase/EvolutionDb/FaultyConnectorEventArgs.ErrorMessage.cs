/*
 * Builds the event arguments from an error text, which ErrorMessage stores in Message.
 */
using System;

namespace WelnoVia.DataBase.EvolutionDb
{
    public partial class FaultyConnectorEventArgs : EventArgs
    {
        public FaultyConnectorEventArgs(string errorMsg)
        {
            ErrorMessage = errorMsg;
        }

        public string ErrorMessage { get { return Message; } set { Message = value; } }
    }
}
