/*
 * Captures microphone audio from input device 0 and forwards each recorded buffer to the native
 * layer through cgcl_send_audio. Start, on the main thread, hooks the main window's message
 * procedure and then opens the recorder. Device-change messages and recorder failures both lead
 * back to SwitchAudioInChannel, which tears down any existing WaveInEvent before building a new
 * one. _currentDevice holds the id of the device being recorded, and the hook compares against it
 * to decide whether a restart is needed. Stop undoes both halves, and Cleanup also deregisters the
 * channel.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using NAudio;
using NAudio.Wave;
using System.Windows.Interop;
using System.Windows;
using WorkSpacesClient.Binding.Windows.Highlander;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.InSession.Plugins;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Utils;

namespace WorkSpacesClient.Windows.InSession.Highlander
{
    public class AudioInProtocolPlugin : IPluginDetails
    {
        private readonly IMainThread _mainThread;
        private string _currentDevice;
        /// <summary>
        /// Null whenever no recorder is open; only DisposeWaveInEvent and SwitchAudioInChannel
        /// assign it.
        /// </summary>
        private WaveInEvent _waveInEvent;

        public AudioInProtocolPlugin(IMainThread mainThread)
        {
            _mainThread = mainThread;
        }

        public bool AutoStart => true;

        public void Start()
        {
            // The hook is installed before the recorder is opened, and both steps run on the main
            // thread because the hook needs the main window's handle.
            _mainThread.ExecuteOnMainThread(
                () =>
                {
                    ListenToEventsInternal();
                    SwitchAudioInChannel();
                });
        }

        public void Stop()
        {
            StopListenToEventsInternal();
            DisposeWaveInEvent();
        }

        public void Cleanup()
        {
            Log.Info($"Stop plugin with type: {PluginType.ToString()} and channel_id: {ChannelId}");
            Stop();
            Log.Info($"Deregister plugin with type: {PluginType.ToString()} and channel_id: {ChannelId}");
            // Runs after Stop, by which point the recorder's handlers have been detached.
            HighlanderWrapper.plugin_deregister(ChannelId);
            Log.Info($"Completed Cleanup of plugin with type: {PluginType.ToString()} and channel_id: {ChannelId}");
        }

        public PluginType PluginType => PluginType.AudioIn;

        /// <summary>
        /// This plugin exposes no device list or device choice: callers get NotSupportedException,
        /// and recording always uses device index 0.
        /// </summary>
        public Task<System.Collections.Generic.IEnumerable<PluginDevice>> GetDevices()
        {
            throw new NotSupportedException();
        }

        public bool UseDevice(string device)
        {
            throw new NotSupportedException();
        }

        public string Name => "audio_in";
        public int ChannelId => (int)PluginType.AudioIn;

        private void waveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            // An empty callback is dropped, so the native side is never called with a zero length.
            if (e.BytesRecorded == 0 || e.Buffer == null)
            {
                return;
            }

            // Pin the byte array so it's not moved by the GC while we are copying it,
            // then free it up once we're done.
            var pinnedArray = GCHandle.Alloc(e.Buffer, GCHandleType.Pinned);
            try
            {
                // Only BytesRecorded bytes are sent, not the whole buffer. The native call
                // receives a raw pointer, so the array stays pinned until it returns. Failures are
                // logged at debug level and go no further than this callback.
                HighlanderWrapper.cgcl_send_audio(pinnedArray.AddrOfPinnedObject(), (uint)e.BytesRecorded);
            }
            catch (Exception exception)
            {
                Log.Debug($"Exception while sending audio input: {exception.Message}");
            }
            finally
            {
                pinnedArray.Free();
            }
        }

        private void waveIn_RecordingStopped(object sender, StoppedEventArgs e)
        {
            // A normal stop, such as the one StopRecording causes in DisposeWaveInEvent, carries
            // no exception and is ignored; only a failed stop triggers a restart.
            if (e.Exception != null)
            {
                TrySwitchAudioInChannel();
            }
        }

        private void DisposeWaveInEvent()
        {
            if (_waveInEvent == null)
            {
                return;
            }

            try
            {
                // The metric records 0 for a clean stop and 1 for a failed one. Either way the
                // finally block detaches both handlers and disposes the recorder, so _waveInEvent
                // is null afterwards.
                _waveInEvent.StopRecording();
                Metric.Emit(Operation.MarchHareDisableAudioInAudio, MetricName.Error, 0);
            }
            catch (MmException e)
            {
                Log.Error($"WaveInEvent.StopRecording with device {_currentDevice} failed", e);
                Metric.Emit(Operation.MarchHareDisableAudioInAudio, MetricName.Error, 1);
            }
            finally
            {
                _waveInEvent.DataAvailable -= waveIn_DataAvailable;
                _waveInEvent.RecordingStopped -= waveIn_RecordingStopped;
                _waveInEvent.Dispose();
                _waveInEvent = null;
            }
        }

        private void SwitchAudioInChannel()
        {
            DisposeWaveInEvent();

            // With no devices at all, the plugin only clears _currentDevice and stays idle until a
            // device-change message arrives.
            var deviceIndex = 0;
            if (WaveIn.DeviceCount == 0)
            {
                _currentDevice = null;
                return;
            }

            _waveInEvent = new WaveInEvent();
            _waveInEvent.DeviceNumber = deviceIndex;

            // With 50 ms buffers at 44100 Hz, stereo, 32-bit float, each buffer holds about 44100
            // × 0.05 × 2 × 4 = 17640 bytes.
            _waveInEvent.BufferMilliseconds = 50;
            _waveInEvent.DataAvailable += waveIn_DataAvailable;
            _waveInEvent.RecordingStopped += waveIn_RecordingStopped;

            var sampleRate = 44100;
            var channels = 2;

            // The id of device 0 is stored so that CheckAudioDeviceNeedsUpdate can tell whether a
            // later change replaced that device.
            _currentDevice = WaveIn.GetCapabilities(0).GetId();
            _waveInEvent.WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channels);

            try
            {
                _waveInEvent.StartRecording();
                Metric.Emit(Operation.MarchHareEnableAudioInAudio, MetricName.Error, 0);
            }
            catch (MmException e)
            {
                Log.Error($"WaveInEvent.StartRecording with device {_currentDevice} failed", e);
                Metric.Emit(Operation.MarchHareEnableAudioInAudio, MetricName.Error, 1);
                // Rethrown after logging and the metric, so a direct caller such as Start sees the
                // failure; _waveInEvent stays assigned.
                throw;
            }
        }

        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVNODES_CHANGED = 0x0007;

        /// <summary>
        /// Arrival, removal-complete and node-change notifications all lead to the same check.
        /// handled is never set, so the message still reaches the window's normal processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE)
            {
                switch ((int) wParam)
                {
                    case DBT_DEVNODES_CHANGED:
                    case DBT_DEVICEARRIVAL:
                    case DBT_DEVICEREMOVECOMPLETE:
                        CheckAudioDeviceNeedsUpdate();
                        break;
                }
            }

            return IntPtr.Zero;
        }

        private void ListenToEventsInternal()
        {
            _mainThread.ExecuteOnMainThread(
                () =>
                    HwndSource.FromHwnd(new WindowInteropHelper(Application.Current.MainWindow).Handle)
                        .AddHook(WndProc));
        }

        private void StopListenToEventsInternal()
        {
            _mainThread.ExecuteOnMainThread(
                () =>
                    HwndSource.FromHwnd(new WindowInteropHelper(Application.Current.MainWindow).Handle)
                        .RemoveHook(WndProc));
        }

        private void CheckAudioDeviceNeedsUpdate()
        {
            // Only _currentDevice is cleared here. Since null never equals a real id, the next
            // device that appears at index 0 forces a restart.
            if (WaveIn.DeviceCount == 0)
            {
                if (_currentDevice != null)
                {
                    _currentDevice = null;
                }

                return;
            }

            var candidateDevice = WaveIn.GetCapabilities(0).GetId();
            // A change elsewhere in the device list that leaves device 0's id unchanged does not
            // restart recording.
            if (candidateDevice != _currentDevice)
            {
                TrySwitchAudioInChannel();
            }
        }

        // Called from the recorder's events and the window hook: a failed restart stays logged and is not thrown there.
        private void TrySwitchAudioInChannel()
        {
            try
            {
                SwitchAudioInChannel();
            }
            catch (MmException)
            {
            }
        }
    }
}
