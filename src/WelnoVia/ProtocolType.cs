namespace WelnoVia
{
    /// <summary>
    /// Protocolos de Evolution
    /// </summary>
    public enum ProtocolType
    {
        /// <summary>Protocolo de administración</summary>
        admin,

        /// <summary>Protocolo del Agente</summary>
        agent,

        /// <summary>Protocolo de las aplicaciones miscelaneas</summary>
        misc
    }
}
