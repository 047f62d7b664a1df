using System;
using System.Text.RegularExpressions;

namespace WelnoVia
{
    /// <summary>
    /// Every constructor writes the message to zaltevanTracer as an Error, so creating one logs it
    /// even if it is never thrown.
    /// </summary>
    [Serializable]
    public class zaltevanException : Exception
    {
        public zaltevanException(string message) : base(message)
        {
            zaltevanTracer.Error(message);
        }

        public zaltevanException(string message, int nIdInstancia) : base(message)
        {
            zaltevanTracer.Error(message, nIdInstancia);
        }

        public zaltevanException(string message, Exception innerException) : base(message, innerException)
        {
            Match m;

            // Right-to-left matching picks the last "   at Method(" frame of the inner stack
            // trace, which is passed to the tracer as the origin. An exception that was never
            // thrown has no stack trace, so nothing matches.
            m = Regex.Match(innerException.StackTrace ?? "", @".*(\n   at )(?<value>.*?)(\()", RegexOptions.RightToLeft);
            if (m.Success)
            {
                zaltevanTracer.Error(message + ":" + innerException.Message.Replace("WelnoVia.", ""), m.Groups["value"].Value);
            }
            else
            {
                zaltevanTracer.Error(message + ":" + innerException.Message.Replace("WelnoVia.", ""));
            }
        }

        public zaltevanException(string message, Exception innerException, int nIdInstancia) : base(message, innerException)
        {
            Match m;

            m = Regex.Match(innerException.StackTrace ?? "", @".*(\n   at )(?<value>.*?)(\()", RegexOptions.RightToLeft);
            if (m.Success)
            {
                // This overload strips the namespace from the frame name rather than from the
                // message, unlike the two-argument overload.
                zaltevanTracer.Error(message + ":" + innerException.Message, m.Groups["value"].Value.Replace("WelnoVia.", ""), nIdInstancia);
            }
            else
            {
                zaltevanTracer.Error(message + ":" + innerException.Message.Replace("WelnoVia.", ""), nIdInstancia);
            }
        }
    }
}
