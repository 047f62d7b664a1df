namespace WelnoVia.Traces
{
    /// <summary>
    /// Obtiene una copia de la configuración de trazas a partir del origen de configuración
    /// </summary>
    public static class IZaltevanTracerConfig_ext
    {
        /// <summary>
        /// Returns a new object on every call, so a refresh never shares mutable state with the
        /// source.
        /// </summary>
        public static zaltevanTracesConfig GetConfig(this IZaltevanTracerConfig itc)
        {
            return new zaltevanTracesConfig
            {
                BufferSize = itc.BufferSize,
                Async = itc.Async,
                LogBytes = itc.LogBytes,
                MaxLogNum = itc.MaxLogNum,
                Level = itc.Level,
                ShowMilliseconds = itc.ShowMilliseconds
            };
        }
    }
}
