using NAudio.Wave;

namespace WorkSpacesClient.Utils
{
    public static class WaveInCapabilitiesExtensions
    {
        /// <summary>
        /// Identifies a recording device across device-list changes (WinMM device numbers shift when devices come and go).
        /// </summary>
        public static string GetId(this WaveInCapabilities capabilities)
        {
            return $"{capabilities.ProductName}|{capabilities.ManufacturerGuid}|{capabilities.ProductGuid}|{capabilities.NameGuid}";
        }
    }
}
