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
        [WelnoVia.StringValue("")]
        [Description("Conector DBR desconocido.")]
        Unknown,
        /// <summary>Conector Tipo Asterisk.Agi</summary>
        [WelnoVia.StringValue("ast")]
        [Description("Conector DBR de tipo Asterisk FastAgi.")]
        AST,
        /// <summary>Conector Tipo WSAPI.</summary>
        [WelnoVia.StringValue("wsapi")]
        [Description("Conector DBR de tipo API WebService.")]
        WSAPI,
        /// <summary>Conector Tipo POP3.</summary>
        [WelnoVia.StringValue("pop3")]
        [Description("Conector DBR de tipo POP3.")]
        POP3,
        /// <summary>Conector Tipo CISCO TAPI.</summary>
        [WelnoVia.StringValue("ciscocm")]
        [Description("Conector DBR de tipo TAPI CISCO CM.")]
        CISCO,
        /// <summary>Conector Tipo Twitter API.</summary>
        [WelnoVia.StringValue("twitter")]
        [Description("Conector DBR de tipo Twitter.")]
        TWITTER,
        /// <summary>Conector Tipo POP3/SSL.</summary>
        [WelnoVia.StringValue("pop3s")]
        [Description("Conector DBR de tipo POP3S.")]
        POP3S,
        /// <summary>Conector Tipo IMAP.</summary>
        [WelnoVia.StringValue("imap")]
        [Description("Conector DBR de tipo IMAP.")]
        IMAP,
        /// <summary>Conector Tipo IMAP/SSL.</summary>
        [WelnoVia.StringValue("imaps")]
        [Description("Conector DBR de tipo IMAP/S.")]
        IMAPS,
        /// <summary>Conector Tipo Facebook Messenger</summary>
        [WelnoVia.StringValue("fbm")]
        [Description("Conector DBR de tipo Facebook Messenger.")]
        FBM,
        /// <summary>Conector Tipo WHATSAPP</summary>
        [WelnoVia.StringValue("whats")]
        [Description("Conector DBR de tipo Whatsapp.")]
        WHATS,
        /// <summary>Conector Tipo TELEGRAM</summary>
        [WelnoVia.StringValue("tgm")]
        [Description("Conector DBR de tipo Telegram.")]
        TGM,
        /// <summary>Conector Tipo messaging generic</summary>
        [WelnoVia.StringValue("gen")]
        [Description("Conector DBR messaging generic.")]
        GEN,
        /// <summary>Conector Tipo Instagram Messenger</summary>
        [WelnoVia.StringValue("itgm")]
        [Description("Conector DBR de tipo Instagram Messenger.")]
        ITGM,
        /// <summary>Conector Tipo messaging chatwidget</summary>
        [WelnoVia.StringValue("chatwidget")]
        [Description("Conector DBR messaging chatwidget.")]
        CHATWIDGET,

    }
}
