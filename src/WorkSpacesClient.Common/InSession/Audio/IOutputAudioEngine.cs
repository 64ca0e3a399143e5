namespace WorkSpacesClient.Common.InSession.Audio
{
    /// <summary>
    /// Plays the audio frames a streaming protocol receives from the workspace.
    /// </summary>
    public interface IOutputAudioEngine
    {
        bool IsPlaying { get; }

        double SampleRate { get; }

        int Channels { get; }

        int BitDepth { get; }

        PCMFormat Format { get; }

        void AddFrames(IntPtr frames, int size);
    }
}
