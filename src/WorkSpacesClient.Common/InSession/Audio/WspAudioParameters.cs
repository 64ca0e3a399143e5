namespace WorkSpacesClient.Common.InSession.Audio
{
    /// <summary>
    /// Audio tweaks for WSP sessions; an empty value keeps the engine's default.
    /// </summary>
    public static class WspAudioParameters
    {
        public static string AudioBufferSizeMilliSeconds { get; set; }
    }
}
