namespace WelnoVia.Traces
{
    using System.Text;

    /// <summary>
    /// Estructura de configuración de las trazas ZALTEVAN
    /// </summary>
    public class zaltevanTracesConfig
    {
        /// <summary>
        /// Level is compared against the fixed levels in zaltevanTracesLevel.
        /// </summary>
        public int Level;
        public bool ShowMilliseconds;
        public long BufferSize;
        public bool Async;
        public int LogBytes;
        public int MaxLogNum;
        /// <summary>
        /// Async is left out of this text.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[Level:" + Level.ToString() + ", ");
            sb.Append("ShowMilliseconds:" + ShowMilliseconds.ToString() + ", ");
            sb.Append("BufferSize:" + BufferSize.ToString() + ", ");
            sb.Append("LogBytes:" + LogBytes.ToString() + ", ");
            sb.Append("MaxLogNum:" + MaxLogNum.ToString() + "]");
            return sb.ToString();
        }
    }
}
