namespace WelnoVia
{
    using System;

    /// <summary>Iterador de trazas a Consola</summary>
    public class zaltevanTracerToConsole : zaltevanTracerBase
    {
        ///
        /// <summary>Constructor de la clase</summary>
        ///
        /// <remarks>
        ///		Este constructor deja todas las variables miembro de esta clase
        /// con los valores por defecto.
        /// </remarks>
        ///
        public zaltevanTracerToConsole()
        {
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
        /// es enviar la petición de escritura por consola del mensaje que se le envía.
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
            // Console writes are synchronous and unbuffered by this class.
            Console.WriteLine(message);
        }
        #endregion
    }
}
