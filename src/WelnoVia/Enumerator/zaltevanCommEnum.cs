using System.ComponentModel;
using WelnoVia.Localization;
using WelnoVia.ZALTEVAN.Resources;

namespace WelnoVia.Enumerator
{
    /// <summary>
    /// Canales por los que puede llegar una solicitud
    /// </summary>
    [LocalizedResource(typeof(EvnoLorEnumResources))]
    public enum ECanal
    {
        /// <summary>Canales de intercomunicación de voz</summary>
        [Description("Telefónico2")]
        [LocalizedDescription("ECanal_Telefonico")]
        [IsActive(true)]
        Telefonico = 0,
        /// <summary>Canal para el correo electrónico</summary>
        [LocalizedDescription("ECanal_Email")]
        [Description("Email")]
        [IsActive(true)]
        Email = 1,
        /// <summary>Canal de servicio de fax</summary>
        [LocalizedDescription("ECanal_Fax")]
        [Description("Fax")]
        [IsActive(false)]
        Fax = 2,
        /// <summary>Canal de servicio web</summary>
        [LocalizedDescription("ECanal_Web")]
        [Description("Web")]
        [IsActive(false)]
        Web = 3,
        /// <summary>Canal SMS.</summary>
        [LocalizedDescription("ECanal_Sms")]
        [Description("Sms")]
        [IsActive(true)]
        Sms = 4,
        /// <summary>Canal por donde llegan los mensajes de twitter</summary>
        [LocalizedDescription("ECanal_Twitter")]
        [Description("Twitter")]
        [IsActive(true)]
        Twitter = 5,
        /// <summary>Canal por donde llegan los mensajes de chat</summary>
        [LocalizedDescription("ECanal_Chat")]
        [Description("Chat")]
        [IsActive(true)]
        Chat = 6,
        /// <summary>Canal por donde llegan los mensajes Facebook Messenger</summary>
        [LocalizedDescription("ECanal_Facebook_Messenger")]
        [Description("Facebook_Messenger")]
        [IsActive(true)]
        FacebookMessenger = 7,
        /// <summary>Canal por donde llegan los mensajes Whatsapp</summary>
        [LocalizedDescription("ECanal_Whatsapp")]
        [Description("Whatsapp")]
        [IsActive(true)]
        Whatsapp = 8,
        /// <summary>Canal por donde llegan los mensajes Telegram</summary>
        [LocalizedDescription("ECanal_Telegram")]
        [Description("Telegram")]
        [IsActive(true)]
        Telegram = 9,
        /// <summary>Canal por donde llegan los mensajes Instagram Messenger</summary>
        [LocalizedDescription("ECanal_Instagram_Messenger")]
        [Description("Instagram_Messenger")]
        [IsActive(true)]
        InstagramMessenger = 10,
        /// <summary>No se sabe</summary>
        [LocalizedDescription("ECanal_Unknown")]
        [Description("Desconocido")]
        [IsActive(true)]
        Unknown = 98,
        /// <summary>Otros, no contractuales.</summary>
        [LocalizedDescription("ECanal_Other")]
        [Description("Otro")]
        [IsActive(true)]
        Other = 99,
    }

    /// <summary>
    /// Canales por los que Evolution puede auto-responder.
    /// </summary>
    [LocalizedResource(typeof(EvnoLorEnumResources))]
    public enum ECanalCamAutoAnswer
    {
        /// <summary>No se puede autoresponder. El agente debe de responder manualmente.</summary>
        [LocalizedDescription("ECanalCamAutoAnswer_Manual")]
        Manual = 0,

        /// <summary>Se puede autoresponder por configuración mediante el componente evnoLor.</summary>
        [LocalizedDescription("ECanalCamAutoAnswer_Automatico")]
        Automatico = 1,

        /// <summary>
        /// Se puede autoresponder manualmente desde la aplicación utilizando los componentes.
        /// Se utiliza para llamadas presenciales o aplicaciones externas.
        /// </summary>
        [LocalizedDescription("ECanalCamAutoAnswer_Aplicacion")]
        Aplicacion = 2
    }

    /// <summary>
    /// Que indica canales por los que Evolution puede aceptar el presencial.
    /// </summary>
    [LocalizedResource(typeof(EvnoLorEnumResources))]
    public enum ECanalCamPresencial
    {
        /// <summary>No se puede aceptar la llamada presencial.</summary>
        [LocalizedDescription("ECanalCamPresencial_Permitir")]
        Permitir = 0,

        /// <summary>Si se puede aceptar la llamada presencial.</summary>
        [LocalizedDescription("ECanalCamPresencial_NoPermitir")]
        NoPermitir = 1
    }

    /// <summary>
    /// Si el canal da soporte a campañas
    /// </summary>
    [LocalizedResource(typeof(EvnoLorEnumResources))]
    public enum ECanalCampanya
    {
        /// <summary>Ninguno</summary>
        [LocalizedDescription("ECanalCampanya_Ninguno")]
        Ninguno = -1,

        /// <summary>Teléfonico</summary>
        [LocalizedDescription("ECanalCampanya_Telefonico")]
        Telefonico = ECanal.Telefonico,
    }

    /// <summary>
    /// Clases de alarmas
    /// </summary>
    [LocalizedResource(typeof(EvnoLorEnumResources))]
    public enum EClaseAlarma
    {
        /// <summary>Alarma Null</summary>
        [LocalizedDescription("EClaseAlarma_Nula")]
        Nula = -1,
        /// <summary>Alarma de tipo informativo</summary>
        [LocalizedDescription("EClaseAlarma_Informacion")]
        Informacion = 0,
        /// <summary>Alarma por si momento se produce un aviso</summary>
        [LocalizedDescription("EClaseAlarma_Aviso")]
        Aviso = 1,
        /// <summary>Alarma de temática crítica</summary>
        [LocalizedDescription("EClaseAlarma_Critico")]
        Critico = 2,
        /// <summary>Alarma por si se ha producido un error</summary>
        [LocalizedDescription("EClaseAlarma_Error")]
        Error = 3,
    }

    /// <summary>
    /// Algoritmos que puede aplicar la cola para asignar a un agente la solicitud.
    /// </summary>
    [LocalizedResource(typeof(EvnoLorEnumResources))]
    public enum ColaPolicyType
    {
        /// <summary>
        /// Sends the request to the agent that has been idle longest.
        /// </summary>
        [LocalizedDescription("ColaPolicyType_AgenteMasOcioso")]
        AgenteMasOcioso = 0,

        /// <summary>
        /// Sends the request to the agent with the highest skill.
        /// </summary>
        [LocalizedDescription("ColaPolicyType_AgenteMayorSkill")]
        AgenteMayorSkill = 1,

        /// <summary>
        /// Sends the request to the agent with the lowest skill.
        /// </summary>
        [LocalizedDescription("ColaPolicyType_AgenteMenorSkill")]
        AgenteMenorSkill =2,

    }
}
