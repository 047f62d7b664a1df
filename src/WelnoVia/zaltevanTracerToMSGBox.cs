namespace WelnoVia
{
    using System;
    using System.Windows.Forms;

    /// <summary>Iterador de trazas a ventana de mensaje</summary>
    public class zaltevanTracerToMSGBox : zaltevanTracerBase
    {
        ///
        /// <summary>Constructor de la clase</summary>
        ///
        public zaltevanTracerToMSGBox()
        {
            // Only Warning and Error show a box by default.
            this.m_dLevel = zaltevanTracesLevel.Warning;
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
        /// es enviar la petición de escritura en una ventana de mensaje
        /// </remarks>
        ///
        /// <param name="message">Mensaje de la traza</param>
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
            // MessageBox.Show blocks the calling thread, and the tracer lock is held until the
            // user closes the box.
            MessageBox.Show(message);
        }
        #endregion
    }
}
