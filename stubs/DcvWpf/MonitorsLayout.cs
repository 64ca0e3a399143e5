// Stand-in for the DCV streaming client SDK for WPF (DcvWpf): a monitor layout and its monitors.
namespace DcvWpf
{
    public sealed class MonitorsLayout
    {
        public MonitorsLayout(Monitor[] monitors)
        {
            Monitors = monitors ?? Array.Empty<Monitor>();
        }

        public Monitor[] Monitors { get; }

        public override string ToString() => string.Join("; ", Monitors.Select(m => m.ToString()));
    }

    public sealed class Monitor
    {
        public Monitor(string name, uint width, uint height, uint x, uint y, bool isPrimary, uint dpi = 96)
        {
            Name = name;
            Width = width;
            Height = height;
            X = x;
            Y = y;
            IsPrimary = isPrimary;
            Dpi = dpi;
        }

        public string Name { get; }

        public uint Width { get; }

        public uint Height { get; }

        public uint X { get; }

        public uint Y { get; }

        public bool IsPrimary { get; }

        public uint Dpi { get; }

        public override string ToString() =>
            $"{Name}: {Width}x{Height}@{X},{Y}{(IsPrimary ? " primary" : string.Empty)} ({Dpi} dpi)";
    }

    public enum ScalingMode
    {
        Fit,
        Real
    }

    public sealed class Scaling
    {
        public Scaling(ScalingMode mode)
        {
            Mode = mode;
        }

        public ScalingMode Mode { get; }

        public override string ToString() => Mode.ToString();
    }
}
