/*
 * Extension methods that walk an exception's inner chain. One returns the deepest inner exception,
 * one flattens all messages into a single string, and one searches the chain for an exception of a
 * given type. GetMessage and HasException both treat AggregateException specially and visit every
 * member of InnerExceptions, not just InnerException.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ZALTEVAN.Core
{
    public static class ExceptionExtensionsOriginalExcepton
    {
        /// <summary>
        /// Recurses on InnerException until it is null and returns that last link. It expects a
        /// non-null ex, because the first step reads ex.InnerException.
        /// </summary>
        public static Exception GetOriginalException(this Exception ex)
        {
            if (ex.InnerException == null)
            {
                return ex;
            }
            else
            {
                return GetOriginalException(ex.InnerException);
            }
        }

        public static string GetMessage(this Exception ex)
        {
            if (ex == null)
            {
                return "Exception is null";
            }
            else if (ex is AggregateException)
            {
                var lst = new List<string>();
                var agg_ex = (AggregateException)ex;
                // Each inner exception is formatted recursively and wrapped in brackets, so inners
                // with messages A and B give "[A], [B]". The aggregate's own Message is left out.
                foreach (var e in agg_ex.InnerExceptions)
                {
                    var sb = new StringBuilder("");
                    sb.Append("[");
                    sb.Append(GetMessage(e));
                    sb.Append("]");
                    lst.Add(sb.ToString());
                }
                return string.Join(", ", lst);
            }
            else if (ex.InnerException != null)
            {
                // Messages chain left to right: outer "X" with inner "Y" gives "X. InnerEx: Y".
                return ex.Message + ". InnerEx: " + GetMessage(ex.InnerException);
            }
            else
            {
                return ex.Message;
            }
        }

        public static bool HasException<T>(this Exception ex) where T : Exception
        {
            if (ex == null)
            {
                return false;
            }
            if (ex is T)
            {
                return true;
            }
            if (ex is AggregateException)
            {
                var agg_ex = (AggregateException)ex;
                foreach (var e in agg_ex.InnerExceptions)
                {
                    if (HasException<T>(e))
                    {
                        return true;
                    }
                }
            }
            // This also follows InnerException, which for an AggregateException is its first
            // inner, so that one is checked again. The null test at the top ends the recursion.
            if (HasException<T>(ex.InnerException))
            {
                return true;
            }
            return false;
        }
    }
}
