using System.Net.Cache;

namespace WelnoVia.Net
{
    /// <summary>
    /// Member names match the HTTP method tokens, so ToString() gives the method name.
    /// </summary>
    public enum HttpVerb
    {
        GET,
        POST,
        PUT,
        DELETE
    }

}
