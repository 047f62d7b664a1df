namespace WelnoVia
{
    #region Interfaz con Misc como base

    /// <summary>
    /// Base for connections to the misc protocol: Start opens the link and IsConnectionStarted
    /// reports whether it is up.
    /// </summary>
    public interface IicrCommMiscBase
    {
        /// <summary>
        /// Metodo inicializacion de la conexion con Misc
        /// </summary>
        /// <param name="useCharReader">Utilizar el lector de caracteres.</param>
        void Start(bool useCharReader = false);

        /// <summary>
        /// Si la conexión está iniciada.
        /// </summary>
        /// <returns>Si está corriendo la aplicación.</returns>
        bool IsConnectionStarted();
    }

    /// <summary>
    /// Interfaz que tienen los misc chat
    /// </summary>
    public interface IicrCommMiscChat : IicrCommMiscBase
    {
        /// <summary>
        /// Inicia la conversacion
        /// </summary>
        /// <param name="idRequest">Identificador de la llamada</param>       
        /// <param name="idAgente">Identificador del agente</param>       
        /// <param name="sURL">Url origen</param>       
        /// <param name="sCausa">Indica el motivo del evento</param>           
        /// <param name="nCodigoCausa">indica la causa del evento</param>             
        /// <returns></returns>
        long BeginChat(string idRequest, long idAgente, string sURL, out long nCodigoCausa, out string sCausa);

        /// <summary>
        /// Cierre de la conversacion
        /// </summary>
        /// <param name="idRequest">Identificador de la llamada</param> 
        /// <param name="nCodigoCausaIn">indica la causa del cierre</param>              
        /// <param name="sCausaIn">Indica motivo del cierre</param>    
        /// <param name="sCausaOut">indica la causa de la operacion</param>           
        /// <param name="nCodigoCausaOut">Indica motivo de la operacion</param>             
        /// <returns></returns>
        long CloseChat(string idRequest, long nCodigoCausaIn, string sCausaIn, out long nCodigoCausaOut, out string sCausaOut);
    }
    #endregion
}
