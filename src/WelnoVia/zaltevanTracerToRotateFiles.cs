namespace WelnoVia
{
    using System;
    using System.IO;

    /// <summary>Destino a ficheros rotativos las trazas</summary>
    public class zaltevanTracerToRotateFiles : zaltevanTracerToFile
    {
        /// <summary>Tamaño máximo del fichero de trazas</summary>
        protected int m_dLogBytes { get { return this._zaltevanTracesConfig.LogBytes; } set { if (value < 1) { _zaltevanTracesConfig.LogBytes = 1; return; } _zaltevanTracesConfig.LogBytes = value; } }
        /// <summary>Número máximo de ficheros de traza</summary>
        protected int m_dMaxLogNum { get { return _zaltevanTracesConfig.MaxLogNum; } set { if (value < 1) { _zaltevanTracesConfig.MaxLogNum = 1; return; } _zaltevanTracesConfig.MaxLogNum = value; } }

        ///
        /// <summary>Constructor de la clase</summary>
        ///
        /// <param name="logFile">Path del fichero donde se están enviando las trazas</param>
        ///
        /// <remarks>
        ///		Para el funcionamiento por defecto de rotación se se define 
        /// el tamaño de fichero maximo como 1024 bytes y el numero de ficheros 10,
        /// crea el fichero, si existia con trazas previas las deja.
        /// </remarks>
        public zaltevanTracerToRotateFiles(String logFile)
            : this(logFile, 1024, 10, false)
        {
        }

        ///
        /// <summary>Constructor de la clase</summary>
        ///
        /// <param name="logFile">Path del fichero donde se están enviando las trazas</param>
        /// <param name="logBytes">Tamaño máximo si un fichero para rotar los ficheros</param>
        /// <param name="maxLogNum">Número máximo de ficheros para rotar</param>
        ///
        /// <remarks>
        ///		Este constructor crea el fichero, si existia con trazas previas las deja.
        /// en el fichero que se le pasa por parámetro.
        /// </remarks>
        ///
        public zaltevanTracerToRotateFiles(String logFile, Int32 logBytes, Int32 maxLogNum)
            : this(logFile, logBytes, maxLogNum, false)
        {
        }

        ///
        /// <summary>Constructor de la clase</summary>
        ///
        /// <param name="logFile">Path del fichero donde se están enviando las trazas</param>
        /// <param name="logBytes">Tamaño máximo si un fichero para rotar los ficheros</param>
        /// <param name="maxLogNum">Número máximo de ficheros para rotar</param>
        /// <param name="BorrarFichero">Flag de si se debe borrar el fichero cuando se empieza, si existiera</param>
        ///
        /// <remarks>
        ///		Este constructor crea el fichero, si existia con trazas previas las deja. o
        /// borra el fichero si existia con trazas previas dependiendo del valor del campo del parámetro
        /// determina si se borrara el fichero o no y en el fichero que se le pasa por parámetro.
        /// </remarks>
        ///
        public zaltevanTracerToRotateFiles(String logFile, Int32 logBytes, Int32 maxLogNum, Boolean BorrarFichero)
            : base(logFile, BorrarFichero)
        {
            // These values are written into the current config object, so a later config refresh
            // replaces them.
            this.m_sLogFile = logFile;
            this.m_dLogBytes = logBytes;
            this.m_dMaxLogNum = maxLogNum;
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
        /// es enviar la petición de escritura en un fichero rotativo, en caso de que 
        /// se supere el tamaño máximo permitido del fichero,
        /// cambiando el nombre de los ficheros, si fuera necesario,
        /// del mensaje que se le envía.
        /// 
        /// Los nombres de los ficheros van con número de 2 cifras con el 01 el último y 
        /// el número máximo el más viejo.
        /// </remarks>
        ///
        /// <param name="message">Mensaje de la traza</param>
        ///
        /// <returns>Nada</returns>
        ///
        protected override void WriteLine(String message)
        //**********************************************************************
        // Descripción   : Formatea la traza y pasa el mensaje a trazar,
        //                 rotando los ficheros si es precesario
        // Parametros IN : mensaje a trazar
        // Valor devuelto: -
        //***********************************************************************
        {
            // Size is checked against the file on disk, not the buffered text, so the file can
            // exceed LogBytes by up to one buffer.
            FileInfo fi = new FileInfo(m_sLogFile);
            if (fi.Exists && fi.Length > m_dLogBytes)
            {
                // Rotation happens before the new line is buffered, so the line goes into the
                // fresh file.
                RotaFichero();
            }

            m_sBuffer.AppendLine(message);
            TryFlush();
        }
        #endregion
        #region FUNCIONES PRIVADAS
        ///
        /// <summary>Rotar el fichero actual</summary>
        ///
        /// <remarks>
        /// Esta función rota el fichero actual de trazas, y determina si lo añade al final
        /// o lo pone al principio, o lo elimina o vacia dependiendo del número de ficheros
        /// que ya hubiera descargado y del número máximo que está configurado.
        /// </remarks>
        private void RotaFichero()
        //**********************************************************************
        // Descripción   : Rotamos los ficheros de log
        // Parametros IN : -
        // Valor devuelto: -
        //***********************************************************************
        {
            // Seguid el orden de rotación que el la documentacion
            // con reference_source.mono-project.com\system_System\IO\File.cs.html, entenderéis que lo que se hace con
            // la rotación de ficheros, evita excepciones.

            //Eliminamos el Más antiguo
            if (File.Exists(m_sLogFile + FileExt(m_dMaxLogNum - 1)))
            {
                try
                {
                    // With MaxLogNum 10 this deletes the "09.log" file, freeing the slot for the
                    // next move.
                    File.Delete(m_sLogFile + FileExt(m_dMaxLogNum - 1));
                }
                catch
                {
                    // No se elimina, se queda el fichero.
                }
            }

            // Works from oldest to newest, so each move targets a slot already freed. For example,
            // with MaxLogNum 10, 08 moves to 09, then 07 to 08, and so on down to 01 to 02.
            for (int j = m_dMaxLogNum - 2; j > 0; j--)
            {
                if (File.Exists(m_sLogFile + FileExt(j)))
                {
                    try
                    {
                        File.Move(m_sLogFile + FileExt(j), m_sLogFile + FileExt(j + 1));
                    }
                    catch
                    {
                        // If the target still exists, the file is saved under a ".copy" name
                        // instead. A failure of this move escapes to WriteLine.
                        File.Move(m_sLogFile + FileExt(j), m_sLogFile + FileExt(j + 1) + ".copy");
                    }
                }
            }

            // El actual pasa a ser el primero o se borra
            if (m_dMaxLogNum > 1)
            {
                try
                {
                    // The current log becomes "01.log", and the next flush recreates the base
                    // file.
                    File.Move(m_sLogFile, m_sLogFile + FileExt(1));
                }
                catch
                {
                    File.Move(m_sLogFile, m_sLogFile + FileExt(1) + ".copy");
                }
            }
            else
            {
                try
                {
                    // With MaxLogNum 1 the log is simply deleted and started again.
                    File.Delete(m_sLogFile);
                }
                catch
                {
                    // No se borra el log.
                }
            }
        }

        private String FileExt(int num)
        {
            // Two-digit suffix appended directly to the full path. For example, "app.log" with 3
            // gives "app.log03.log".
            return num.ToString().PadLeft(2, '0') + ".log";
        }
        #endregion
    }
}
