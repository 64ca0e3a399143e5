// Stand-in for the DCV viewer's monitor naming helper (ViewerWPF): the friendly name Windows gives a display.
using System.Runtime.InteropServices;

namespace ViewerWPF
{
    /// <summary>
    /// Maps a screen (anything with a GDI DeviceName such as "\\.\DISPLAY1", e.g. a Windows Forms Screen) to the
    /// monitor's friendly name through QueryDisplayConfig; where Windows has no name for it, the device name.
    /// </summary>
    public static class MonitorFriendlyNamer
    {
        private const uint QdcOnlyActivePaths = 2;
        private const uint GetSourceName = 1;
        private const uint GetTargetName = 2;

        public static string DeviceFriendlyName(object screen)
        {
            var deviceName = screen?.GetType().GetProperty("DeviceName")?.GetValue(screen) as string;
            if (string.IsNullOrEmpty(deviceName) || !OperatingSystem.IsWindows())
            {
                return deviceName;
            }

            try
            {
                return FindFriendlyName(deviceName) ?? deviceName;
            }
            catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
            {
                return deviceName;
            }
        }

        private static string FindFriendlyName(string gdiDeviceName)
        {
            if (GetDisplayConfigBufferSizes(QdcOnlyActivePaths, out var pathCount, out var modeCount) != 0)
            {
                return null;
            }

            var paths = new DisplayConfigPathInfo[pathCount];
            var modes = new DisplayConfigModeInfo[modeCount];
            if (QueryDisplayConfig(QdcOnlyActivePaths, ref pathCount, paths, ref modeCount, modes, IntPtr.Zero) != 0)
            {
                return null;
            }

            for (var i = 0; i < pathCount; i++)
            {
                var source = new DisplayConfigSourceDeviceName
                {
                    Header = Header<DisplayConfigSourceDeviceName>(GetSourceName, paths[i].SourceAdapterId, paths[i].SourceId)
                };
                if (DisplayConfigGetDeviceInfo(ref source) != 0 ||
                    !string.Equals(source.ViewGdiDeviceName, gdiDeviceName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var target = new DisplayConfigTargetDeviceName
                {
                    Header = Header<DisplayConfigTargetDeviceName>(GetTargetName, paths[i].TargetAdapterId, paths[i].TargetId)
                };
                if (DisplayConfigGetDeviceInfo(ref target) == 0 && !string.IsNullOrEmpty(target.MonitorFriendlyDeviceName))
                {
                    return target.MonitorFriendlyDeviceName;
                }
            }

            return null;
        }

        private static DisplayConfigDeviceInfoHeader Header<T>(uint type, Luid adapterId, uint id) => new DisplayConfigDeviceInfoHeader
        {
            Type = type,
            Size = (uint)Marshal.SizeOf<T>(),
            AdapterId = adapterId,
            Id = id
        };

        [DllImport("user32.dll")]
        private static extern int GetDisplayConfigBufferSizes(uint flags, out uint numPathArrayElements,
            out uint numModeInfoArrayElements);

        [DllImport("user32.dll")]
        private static extern int QueryDisplayConfig(uint flags, ref uint numPathArrayElements,
            [Out] DisplayConfigPathInfo[] pathArray, ref uint numModeInfoArrayElements,
            [Out] DisplayConfigModeInfo[] modeInfoArray, IntPtr currentTopologyId);

        [DllImport("user32.dll")]
        private static extern int DisplayConfigGetDeviceInfo(ref DisplayConfigSourceDeviceName requestPacket);

        [DllImport("user32.dll")]
        private static extern int DisplayConfigGetDeviceInfo(ref DisplayConfigTargetDeviceName requestPacket);

        [StructLayout(LayoutKind.Sequential)]
        private struct Luid
        {
            public uint LowPart;
            public int HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DisplayConfigPathInfo
        {
            public Luid SourceAdapterId;
            public uint SourceId;
            public uint SourceModeInfoIdx;
            public uint SourceStatusFlags;
            public Luid TargetAdapterId;
            public uint TargetId;
            public uint TargetModeInfoIdx;
            public uint OutputTechnology;
            public uint Rotation;
            public uint Scaling;
            public uint RefreshRateNumerator;
            public uint RefreshRateDenominator;
            public uint ScanLineOrdering;
            public int TargetAvailable;
            public uint TargetStatusFlags;
            public uint Flags;
        }

        [StructLayout(LayoutKind.Sequential, Size = 64)]
        private struct DisplayConfigModeInfo
        {
            public uint InfoType;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DisplayConfigDeviceInfoHeader
        {
            public uint Type;
            public uint Size;
            public Luid AdapterId;
            public uint Id;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DisplayConfigSourceDeviceName
        {
            public DisplayConfigDeviceInfoHeader Header;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string ViewGdiDeviceName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DisplayConfigTargetDeviceName
        {
            public DisplayConfigDeviceInfoHeader Header;
            public uint Flags;
            public uint OutputTechnology;
            public ushort EdidManufactureId;
            public ushort EdidProductCodeId;
            public uint ConnectorInstance;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string MonitorFriendlyDeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string MonitorDevicePath;
        }
    }
}
