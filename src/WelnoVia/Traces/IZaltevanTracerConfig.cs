/*
 * Declares read-only tracer settings: level, millisecond display, buffer size, async mode, log
 * byte size and maximum log count.
 */
namespace WelnoVia.Traces
{
    public interface IZaltevanTracerConfig
    {
        int Level { get; }
        bool ShowMilliseconds { get; }
        long BufferSize { get; }
        bool Async { get; }
        int LogBytes { get; }
        int MaxLogNum { get; }
    }
}
