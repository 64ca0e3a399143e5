/*
 * Plays session audio on the default Windows output device through NAudio. AddFrames copies each
 * native block of 32-bit float stereo samples at 44.1 kHz into a bounded buffer and starts
 * playback on the first block accepted. If the output device cannot be opened, the engine stays
 * silent and ignores every later call.
 */
using System;
using System.Runtime.InteropServices;
using NAudio;
using NAudio.Wave;
using WorkSpacesClient.Common.InSession.Audio;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;

namespace WorkSpacesClient.Windows.InSession.Highlander.Audio
{
    public class OutputAudioEngine : IOutputAudioEngine
    {
        private readonly bool _engineInitializationFailed;
        private readonly BufferedWaveProvider _waveProvider;
        private readonly WaveOutEvent _outputWaveEvent;
        private readonly WaveFormat _waveFormat;

        public bool IsPlaying { get; private set; }
        public double SampleRate => 44100;
        public int Channels => 2;
        public int BitDepth => 32;
        public PCMFormat Format => PCMFormat.FLOAT_32;

        public OutputAudioEngine()
        {
            _engineInitializationFailed = false;
            _waveFormat = WaveFormat.CreateIeeeFloatWaveFormat((int)SampleRate, Channels);

            _waveProvider = new BufferedWaveProvider(_waveFormat);

            // Buffer default size is 200 ms (Average Bytes per Second / 5)
            var bufferSize = _waveFormat.AverageBytesPerSecond / 5;

            // Read audio buffer size from the audio parameters to allow some environment tweaks if required. Defaults to what ever formula produces (200 ms)
            if (!string.IsNullOrWhiteSpace(WspAudioParameters.AudioBufferSizeMilliSeconds))
            {
                var result = 0;
                if (int.TryParse(WspAudioParameters.AudioBufferSizeMilliSeconds, out result))
                {
                    Log.Debug($"Audio buffer modified to be {result} ms");
                    // With these fixed formats a second holds 352800 bytes, so the default is
                    // 70560 bytes. A setting of "500" gives 500 * 352800 / 1000 = 176400 bytes.
                    // Text that does not parse as an int keeps the default.
                    bufferSize = (int)((double)result * _waveFormat.AverageBytesPerSecond / 1000.0);
                }
            }

            // The byte size is turned back into a duration, e.g. 176400 / 352800 = 0.5 s.
            _waveProvider = new BufferedWaveProvider(_waveFormat, TimeSpan.FromSeconds((double)bufferSize / _waveFormat.AverageBytesPerSecond));

            _outputWaveEvent = new WaveOutEvent();
            try
            {
                _outputWaveEvent.Init(_waveProvider);
            }
            catch (MmException mmEx)
            {
                Log.Error($"Unable to start Sound Engine with Default Audio Device, likely due to the audio service being turned off. {mmEx}");
                // Once set, AddFrames and Play return at once, so no samples are queued.
                _engineInitializationFailed = true;
            }

            IsPlaying = false;
        }

        public void AddFrames(IntPtr frames, int size)
        {
            if (_engineInitializationFailed)
            {
                return;
            }

            var buffer = new byte[size];
            Marshal.Copy(frames, buffer, 0, size);
            // A block that does not fit in the free space is discarded whole rather than partly
            // queued, so playback lags by at most the buffer length.
            if ((_waveProvider.BufferLength - _waveProvider.BufferedBytes) < size)
            {
                return;
            }

            _waveProvider.AddSamples(buffer, 0, size);

            // Playback starts with the first block accepted; IsPlaying is never reset here, so
            // Play runs once.
            if (!IsPlaying)
            {
                Play();
            }
        }

        private void Play()
        {
            if (_engineInitializationFailed)
            {
                return;
            }

            _outputWaveEvent.Play();
            IsPlaying = true;
        }
    }
}
