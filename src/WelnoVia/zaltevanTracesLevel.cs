/*
 * Trace levels as integer constants, plus an enum that mirrors them value for value so a level can
 * be cast between the two forms.
 */
using System;

namespace WelnoVia
{
    // Niveles de trace
    public struct zaltevanTracesLevel
    {
        /// <summary>
        /// Values rise with severity from Debug 0 to Error 4; NONE is 5, above every real level.
        /// </summary>
        public const Int32 Debug = 0;
        public const Int32 Trace = 1;
        public const Int32 Info = 2;
        public const Int32 Warning = 3;
        public const Int32 Error = 4;
        public const Int32 NONE = 5;
    }

    /// <summary>
    /// Trace severity on the same 0..5 scale as zaltevanTracesLevel.
    /// </summary>
    public enum eSeveridadTrace
    {
        Debug = zaltevanTracesLevel.Debug,
        Trace = zaltevanTracesLevel.Trace,
        Info = zaltevanTracesLevel.Info,
        Warning = zaltevanTracesLevel.Warning,
        Error = zaltevanTracesLevel.Error,
        None = zaltevanTracesLevel.NONE
    }
}
