/*
 * Memory and processor-time readings, released through Dispose.
 */
namespace WorkSpacesClient.Common.Infrastructure.Diagnostics
{
    public interface IPerformanceCounter : IDisposable
    {
        float PrivateByte { get; }
        float ProcessorTime { get; }
        float IdleProcessorTime { get; }
    }
}
