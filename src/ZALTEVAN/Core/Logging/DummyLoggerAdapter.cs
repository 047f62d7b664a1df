/*
 * An ILogger whose methods discard every message, for places that need a logger but want no
 * output.
 */
namespace ZALTEVAN.Core.Logging
{
    public class DummyLoggerAdapter : ILogger
    {
        public void Trace(string sTexto)
        {
        }

        public void Debug(string sTexto)
        {
        }

        public void Error(string sTexto)
        {
        }

        public void Info(string sTexto)
        {
        }

        public void Warning(string sTexto)
        {
        }

        public DummyLoggerAdapter()
        {
        }
    }
}
