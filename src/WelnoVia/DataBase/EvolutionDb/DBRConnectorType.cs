using System.ComponentModel;

namespace WelnoVia.DataBase.EvolutionDb
{
    /// <summary>
    /// Distintos tipos de conectores
    /// </summary>
    /// <remarks></remarks>
    public enum DBRConnectorType
    {
        /// <summary>Conector Desconocido</summary>
        [StringValue("")]
        [Description("Conector DBR desconocido.")]
        Unknown,
        /// <summary>Conector Tipo Asterisk.Agi</summary>
        [StringValue("ast")]
        [Description("Conector DBR de tipo Asterisk FastAgi.")]
        AST,
        /// <summary>Conector Tipo WSAPI.</summary>
        [StringValue("wsapi")]
        [Description("Conector DBR de tipo API WebService.")]
        WSAPI,
        /// <summary>Conector Tipo POP3.</summary>
        [StringValue("pop3")]
        [Description("Conector DBR de tipo POP3.")]
        POP3,
        /// <summary>Conector Tipo CISCO TAPI.</summary>
        [StringValue("ciscocm")]
        [Description("Conector DBR de tipo TAPI CISCO CM.")]
        CISCO,
        /// <summary>Conector Tipo Twitter API.</summary>
        [StringValue("twitter")]
        [Description("Conector DBR de tipo Twitter.")]
        TWITTER,
        /// <summary>Conector Tipo POP3/SSL.</summary>
        [StringValue("pop3s")]
        [Description("Conector DBR de tipo POP3S.")]
        POP3S,
        /// <summary>Conector Tipo IMAP.</summary>
        [StringValue("imap")]
        [Description("Conector DBR de tipo IMAP.")]
        IMAP,
        /// <summary>Conector Tipo IMAP/SSL.</summary>
        [StringValue("imaps")]
        [Description("Conector DBR de tipo IMAP/S.")]
        IMAPS,
        /// <summary>Conector Tipo Facebook Messenger</summary>
        [StringValue("fbm")]
        [Description("Conector DBR de tipo Facebook Messenger.")]
        FBM,
        /// <summary>Conector Tipo WHATSAPP</summary>
        [StringValue("whats")]
        [Description("Conector DBR de tipo Whatsapp.")]
        WHATS,
        /// <summary>Conector Tipo TELEGRAM</summary>
        [StringValue("tgm")]
        [Description("Conector DBR de tipo Telegram.")]
        TGM,
        /// <summary>Conector Tipo messaging generic</summary>
        [StringValue("gen")]
        [Description("Conector DBR messaging generic.")]
        GEN,
        /// <summary>Conector Tipo Instagram Messenger</summary>
        [StringValue("itgm")]
        [Description("Conector DBR de tipo Instagram Messenger.")]
        ITGM,
        /// <summary>Conector Tipo messaging chatwidget</summary>
        [StringValue("chatwidget")]
        [Description("Conector DBR messaging chatwidget.")]
        CHATWIDGET,

    }
}
