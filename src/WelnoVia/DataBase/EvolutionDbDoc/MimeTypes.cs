/*
 * Holds one MIME type string constant for a mail message format.
 */
namespace WelnoVia.DataBase.EvolutionDbDoc
{
    public class MimeTypes
    {
        public const string ZaltevanMailMessage1 = "message/icrmailmessage1";
    }
}
