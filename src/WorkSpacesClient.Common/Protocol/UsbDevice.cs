/*
 * Turns the WSP USB plugin's strings into a device entry: the class string is parsed to a class
 * code, which picks the device type and HID flag, and the state string sets the redirected and
 * disabled flags. A second constructor builds an entry from known values with type Other.
 * Redirected and Disabled stay settable after construction.
 */
using System.Globalization;

namespace WorkSpacesClient.Common.Protocol
{
    public class UsbDevice
    {
        /// <summary>
        /// Standard USB base-class codes; only these decide the type, and any other code maps to
        /// Other.
        /// </summary>
        private const int UsbClassAudio = 0x01;
        private const int UsbClassHid = 0x03;
        private const int UsbClassImage = 0x06;
        private const int UsbClassStorage = 0x08;
        private const int UsbClassHub = 0x09;
        private const int UsbClassSmartCard = 0x0B;
        private const int UsbClassVideo = 0x0E;

        public string Name { get; }

        public string Id { get; }

        public string DeviceClass { get; }

        public RedirectedDeviceType DeviceType { get; }

        public bool Redirected { get; set; }

        public bool Disabled { get; set; }

        public bool IsHID { get; }

        /// <summary>
        /// A device as the WSP USB plugin enumerates it: class and state are the plugin's strings
        /// (a USB class code in decimal or 0x-hex; a state of redirected, disabled or available, by name or as 1, 2, 0).
        /// </summary>
        public UsbDevice(string name, string deviceClass, string id, string state)
        {
            Name = name;
            Id = id;
            DeviceClass = deviceClass;
            // "0x0E" and "14" both parse to 14 and give Camera; "3" sets IsHID but the type stays
            // Other, since ToDeviceType has no HID case.
            var classCode = ParseClassCode(deviceClass);
            DeviceType = ToDeviceType(classCode);
            IsHID = classCode == UsbClassHid;
            // A null or unknown state leaves both flags false, as do "0" and "available".
            Redirected = IsState(state, "1", "redirected");
            Disabled = IsState(state, "2", "disabled");
        }

        /// <summary>
        /// DeviceClass stays null and Disabled false here.
        /// </summary>
        public UsbDevice(string name, string id, bool redirected, bool isHid)
        {
            Name = name;
            Id = id;
            Redirected = redirected;
            IsHID = isHid;
            DeviceType = RedirectedDeviceType.Other;
        }

        private static int? ParseClassCode(string deviceClass)
        {
            var text = deviceClass?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // The hex branch returns only when valid digits follow 0x; "0x" or "0xZZ" fall through
            // to the decimal parse, which also fails and yields null.
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                && int.TryParse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var hex))
            {
                return hex;
            }

            // Integer style allows a sign, so "-1" parses and then maps to Other.
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var code) ? code : null;
        }

        /// <summary>
        /// A null code, from an empty or unparsable class, matches no case and gives Other.
        /// </summary>
        private static RedirectedDeviceType ToDeviceType(int? classCode)
        {
            switch (classCode)
            {
                case UsbClassAudio:
                    return RedirectedDeviceType.Audio;
                case UsbClassImage:
                    return RedirectedDeviceType.Scanner;
                case UsbClassStorage:
                    return RedirectedDeviceType.Storage;
                case UsbClassHub:
                    return RedirectedDeviceType.Hub;
                case UsbClassSmartCard:
                    return RedirectedDeviceType.SmartCard;
                case UsbClassVideo:
                    return RedirectedDeviceType.Camera;
                default:
                    return RedirectedDeviceType.Other;
            }
        }

        /// <summary>
        /// The numeric code must match exactly while the name ignores case: "1" and "Redirected"
        /// both match, and " 1 " matches after trimming.
        /// </summary>
        private static bool IsState(string state, string code, string name)
        {
            var text = state?.Trim();
            return string.Equals(text, code, StringComparison.Ordinal)
                || string.Equals(text, name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
