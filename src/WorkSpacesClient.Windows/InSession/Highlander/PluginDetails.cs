/*
 * Wraps one native channel plugin DLL. SetupPlugin loads "<channel_name>_client.dll", turns its
 * exported functions into CLR delegates, and registers a managed init callback plus the plugin's
 * inbound export with the Highlander core. When the core later calls CoreInitCallback, the
 * plugin's own init runs and its returned handle is kept in _thunk; if AutoStart is set, the
 * plugin is also started. Start, Stop, Configure, Enumerate and DeInit all pass _thunk, so they
 * only do work after that callback; Start, Stop and DeInitialize return early while _thunk is
 * zero. Teardown is Cleanup (stop, deinit, deregister), then Dispose (unload and release the
 * pinned delegate).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using WorkSpacesClient.Binding.Windows.Highlander;
using WorkSpacesClient.Common.InSession.Plugins;
using WorkSpacesClient.Common.Protocol;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using System.Text;

namespace WorkSpacesClient.Windows.InSession.Highlander
{
	/// <summary>
	/// This class is the Win-side representation of a single Plugin
	/// Focused around transformations between clr-type function calls and direct native calls
	/// </summary>
	public class PluginDetails : IDisposable, IPluginDetails
	{
        /// <summary>
        /// Module handle from LoadLibrary; released by FreeLibrary in Dispose.
        /// </summary>
        private IntPtr _libraryPointer;
        /// <summary>
        /// Opaque handle returned by the plugin's init export, passed as the first argument to
        /// every native call. IntPtr.Zero means the core has not called back yet, or DeInitialize
        /// has already run. Protected so UsbPlugin can use it.
        /// </summary>
        protected IntPtr _thunk;

        /// <summary>
        /// Property index given to Enumerate by GetDevices.
        /// </summary>
        private const int DeviceNameProperty = 0; //Enumerate each device by it's name
        /// <summary>
        /// Set true only in CoreInitCallback and cleared in DeInitialize, not by SetupPlugin
        /// itself.
        /// </summary>
        private bool _initialized;
		private bool _started;

		public bool LoadedInControlChannel;

		/// <summary>
		/// Used to prevent the CoreInit Delegate from being garbage collected
		/// </summary>
		private GCHandle _coreInitGcHandle;

        public Plugin Plugin { get; private set; }
		public bool AutoStart { get; private set; }

        public PluginType PluginType { get; private set; }

		public bool Started => _started;

		/// <summary>
		/// Exports are held in two forms: SWIG pointer wrappers handed to the native registration
		/// calls, and CLR delegates for calling from managed code.
		/// </summary>
		public SWIGTYPE_p_f_p_q_const__PluginClientCallbacks_unsigned_char__p_void InitSwig { get; private set; }
        public CsCallback_PluginInit Init { get; private set; }
		public SWIGTYPE_p_f_p_q_const__PluginClientCallbacks_unsigned_char__p_void CoreInitSwig { get; private set; }
		public CsCallback_PluginInit CoreInit { get; private set; }

        public SWIGTYPE_p_f_p_void_p_q_const__unsigned_char_unsigned_int__void InboundSwig { get; private set; }
        public CsCallback_PluginInbound Inbound { get; private set; }

        private CsCallback_PluginStart InternalStart { get; set; }
        private CsCallback_PluginStop InternalStop { get; set; }

        public CsCallback_PluginDeInit DeInit { get; private set; }

        public CsCallback_PluginConfigure Configure { get; private set; }

        public CsCallback_PluginEnumerate Enumerate { get; private set; }
        /// <summary>
        /// Property codes for Configure; they match UsbPlugin's EnableDevice and DisableDevice enum
        /// values.
        /// </summary>
        private const int EnableDevice = 0;
        private const int DisableDevice = 1;

        /// <summary>
        /// Only copies the channel id and name into Plugin and casts the id to PluginType; nothing
        /// is loaded until SetupPlugin.
        /// </summary>
        public PluginDetails(PluginSummary pluginSummary)
		{
			Plugin = new Plugin
			{
				channel_id = pluginSummary.ChannelId,
				channel_name = pluginSummary.ChannelName
			};

            PluginType = (PluginType) pluginSummary.ChannelId;
			AutoStart = pluginSummary.AutoStart;
		}

        /// <summary>
        /// Two-call pattern: the first Enumerate call passes a null builder to get the required
        /// length in maxLength, and the second fills a builder of that capacity. For example, a
        /// reported length of 32 gives a 32-character buffer. value stays "" if either call fails.
        /// </summary>
        protected bool TryGetInfoForProperty(int index, int property, out string value)
		{
			var builder = new StringBuilder();
			value = "";

            int maxLength;
            if (!Enumerate(_thunk, property, index, null, out maxLength))
            {
                return false;
            }

            builder.Capacity = maxLength;
            var success = Enumerate(_thunk, property, index, builder, out maxLength);
            if (success)
            {
                value = builder.ToString();
            }
            return success;
		}

        /// <summary>
        /// Reads device names by index from 0 upward until Enumerate fails. Empty names are
        /// skipped, duplicates are removed by Distinct, and each name becomes a PluginDevice using
        /// the name for both arguments. The task is already complete when returned. Other plugin
        /// types throw.
        /// </summary>
        public Task<IEnumerable<PluginDevice>> GetDevices()
        {
            if (PluginType != PluginType.Mmr && PluginType != PluginType.SmartCard)
            {
                throw new ArgumentException($"Plugin {PluginType} does not support device enumeration");
            }

            var names = new List<string>();

			int index = 0;
            bool success;
			do
            {
                string name;
                // Post-increment, so the log line subtracts 1 to show the index actually queried.
                // The failing last call leaves name "" and adds nothing.
                success = TryGetInfoForProperty(index++, DeviceNameProperty, out name);
                if (!string.IsNullOrEmpty(name))
                {
                    names.Add(name);
					Log.Debug($"Enumerate success: {success}; Device Name: {name}; Index: {index - 1}");
                }
            } while (success);

            return Task.FromResult(names.Distinct().Select(p => new PluginDevice(p, p)).ToList().AsEnumerable());
        }

        public string Name => Plugin.channel_name;
        public int ChannelId => Plugin.channel_id;

        /// <summary>
        /// Sends the same EnableDevice code as EnableUsbDevice; only the log text differs.
        /// </summary>
        public bool UseDevice(string deviceName)
        {
            bool ok = Configure(_thunk, EnableDevice, deviceName);
            Log.Debug($"Configure Success: {ok}; Device Name: {deviceName}");
            return ok;
        }
        
        public bool EnableUsbDevice(string deviceName)
        {
            bool ok = Configure(_thunk, EnableDevice, deviceName);
            Log.Debug($"RedirectDevice - Enable Success: {ok}; Device Name: {deviceName}");
            return ok;
        }

        public bool DisableUsbDevice(string deviceName)
        {
            bool ok = Configure(_thunk, DisableDevice, deviceName);
            Log.Debug($"RedirectDevice - Disable Success: {ok}; Device Name: {deviceName}");
            return ok;
        }

        /// <summary>
        /// Load the plugin library, wrap the core init method,
        /// and submit it to the Highlander Core to begin the plugin
        /// </summary>
        public bool SetupPlugin(bool isControlRegister = false)
		{
			// Any exception ends as false, including GetDelegateForFunctionPointer rejecting a
			// zero pointer when GetProcAddress finds no such export.
			try
			{
				// Every name is built from channel_name: a channel "x" loads "x_client.dll" and
				// looks up "x_init", "x_inbound", "x_start" and so on.
				_libraryPointer = ExternalApis.LoadLibrary(Plugin.channel_name + "_client.dll");
				if (_libraryPointer == IntPtr.Zero)
				{
					var errorCode = ExternalApis.GetLastError();
					Log.Warning($"Failed to load Plugin {Plugin.channel_name}, id {Plugin.channel_id}, errorcode {errorCode} ( https://docs.microsoft.com/en-us/windows/desktop/Debug/system-error-codes )");
					return false;
				}

				// Hold the delegate object's address with _coreInitGcHandle 
				// so it is not moved or garbage collected
				CoreInit = CoreInitCallback;
				_coreInitGcHandle = GCHandle.Alloc(CoreInit);

				// This pointer, not the plugin's init, is what the core receives. The core
				// therefore calls CoreInitCallback, which lets the managed side capture the thunk.
				// The GC handle is freed in Dispose.
				var coreInitCallbackPointer = Marshal.GetFunctionPointerForDelegate(CoreInit);
				CoreInitSwig = new SWIGTYPE_p_f_p_q_const__PluginClientCallbacks_unsigned_char__p_void(coreInitCallbackPointer, true);

                var initPointer = ExternalApis.GetProcAddress(_libraryPointer, Plugin.channel_name + "_init");
				Init = Marshal.GetDelegateForFunctionPointer<CsCallback_PluginInit>(initPointer);
                InitSwig = new SWIGTYPE_p_f_p_q_const__PluginClientCallbacks_unsigned_char__p_void(initPointer, true);

                var inboundPointer = ExternalApis.GetProcAddress(_libraryPointer, Plugin.channel_name + "_inbound");
                Inbound = Marshal.GetDelegateForFunctionPointer<CsCallback_PluginInbound>(inboundPointer);
                InboundSwig = new SWIGTYPE_p_f_p_void_p_q_const__unsigned_char_unsigned_int__void(inboundPointer, true);

                var startPointer = ExternalApis.GetProcAddress(_libraryPointer, Plugin.channel_name + "_start");
				InternalStart = Marshal.GetDelegateForFunctionPointer<CsCallback_PluginStart>(startPointer);

                var stopPointer = ExternalApis.GetProcAddress(_libraryPointer, Plugin.channel_name + "_stop");
				InternalStop = Marshal.GetDelegateForFunctionPointer<CsCallback_PluginStop>(stopPointer);

                var deinitPointer = ExternalApis.GetProcAddress(_libraryPointer, Plugin.channel_name + "_deinit");
                DeInit = Marshal.GetDelegateForFunctionPointer<CsCallback_PluginDeInit>(deinitPointer);

                var configurePointer = ExternalApis.GetProcAddress(_libraryPointer, Plugin.channel_name + "_configure");
                Configure = Marshal.GetDelegateForFunctionPointer<CsCallback_PluginConfigure>(configurePointer);

                var enumeratePointer = ExternalApis.GetProcAddress(_libraryPointer, Plugin.channel_name + "_enumerate");
                Enumerate = Marshal.GetDelegateForFunctionPointer<CsCallback_PluginEnumerate>(enumeratePointer);

                // Both registration paths pass the managed init wrapper and the plugin's own
                // inbound function pointer.
                if (isControlRegister)
				{
					HighlanderWrapper.control_plugin_register(Plugin, CoreInitSwig, InboundSwig);
				}
				else
				{
					HighlanderWrapper.plugin_register(Plugin, CoreInitSwig, InboundSwig);
				}

                Log.Debug($"SetupPlugin {Plugin.channel_name}, id {Plugin.channel_id} Successful]");
				return true;
			}
			catch (Exception e)
			{
				Log.Debug($"Failed to load Plugin {Plugin.channel_name}, id {Plugin.channel_id}. Exception[{e.Message}]");
				return false;
			}
		}

        /// <summary>
        /// Stop the corresponding worker thread
        /// </summary>
        public void Stop()
		{
			// _started is cleared before the thunk check, so Stop always marks the plugin as not
			// started, even when no native call is made.
			_started = false;
			Log.Debug("Stopping Plugin " + PluginType.ToString());
			if (_thunk == IntPtr.Zero)
			{
				Log.Debug("Stopping Plugin " + PluginType.ToString() + ", Thunk Null");
				return;
			}
			InternalStop(_thunk);
			Log.Debug("Stopped Plugin " + PluginType.ToString());
        }

		/// <summary>
		/// Start the corresponding worker thread
		/// Protected by checks for null thunks
		/// </summary>
		public void Start()
		{
			// A repeated Start does nothing. _started takes the native result, so a failed start
			// leaves it false and a later Start tries again.
			if (_started)
			{
				return;
			}
			Log.Debug("Starting Plugin " + PluginType.ToString());
			if (_thunk == IntPtr.Zero)
			{
				Log.Debug("Starting Plugin " + PluginType.ToString() + ", Thunk Null");
				return;
			}
			var started = InternalStart(_thunk);
			Log.Debug("Started Plugin " + PluginType.ToString());
			_started = started;
		}

		/// <summary>
		/// Called before destroying the plugin object, performs several checks
		/// Stops the plugin, deinitializes the plugin, and then deregisters it from Highlander.
		/// </summary>
		public void Cleanup()
		{
			// Stop must come before DeInitialize, because DeInitialize zeroes _thunk and Stop
			// returns early without it. Deregistration comes after both.
			Log.Info($"Stop plugin with type: {PluginType.ToString()} and channel_id: {Plugin.channel_id}");
			Stop();

			Log.Info($"DeInitialize plugin with type: {PluginType.ToString()} and channel_id: {Plugin.channel_id}");
			DeInitialize();

			Log.Info($"Deregister plugin with type: {PluginType.ToString()} and channel_id: {Plugin.channel_id}");
			HighlanderWrapper.plugin_deregister(Plugin.channel_id);
			Log.Info($"Completed Cleanup of plugin with type: {PluginType.ToString()} and channel_id: {Plugin.channel_id}");
		}

		/// <summary>
		/// Returns false when already initialized. Because _initialized is only set once the core
		/// calls CoreInitCallback, this guard takes effect only after that callback.
		/// </summary>
		public bool Initialize()
		{
			if (_initialized)
				return false;
			return SetupPlugin();
		}

		/// <summary>
		/// The native deinit is called only when the plugin is initialized and _thunk is non-zero.
		/// Zeroing _thunk afterwards turns later Start and Stop calls into logged no-ops.
		/// </summary>
		public void DeInitialize()
		{
			if (!_initialized)
			{
				Log.Debug($"Already not Initialized: Plugin - {PluginType}");
				return;
			}

			if (_thunk == IntPtr.Zero)
            {
				Log.Debug($"Already not Initialized Due to Thunk: Plugin - {PluginType}");
				return;
			}

			_initialized = false;
			Log.Debug($"DeInitializing Begin for Plugin - {PluginType}");
            DeInit(_thunk);
            Log.Debug($"DeInitializing Successful for Plugin - {PluginType}");
            _thunk = IntPtr.Zero;
		}

		/// <summary>
		/// Called by the native core with its callbacks table and the channel id. It forwards both
		/// to the plugin's init export, keeps the returned handle, and hands that same handle back
		/// to the core. With AutoStart (true by default in PluginSummary), the plugin starts
		/// immediately.
		/// </summary>
		public IntPtr CoreInitCallback(IntPtr callbacks, byte channel_id)
		{
			Log.Debug("In Plugin Init for plugin " + PluginType.ToString());
			_thunk = Init(callbacks, channel_id);
			_initialized = true;

			if (!AutoStart)
			{
				return _thunk;
			}
			var started = InternalStart(_thunk);
			_started = started;
			Log.Debug($"Plugin {Plugin.channel_name} start result: {started}");
			return _thunk;
		}

        /// <summary>
        /// The IsAllocated check lets Dispose run without throwing on an object whose setup stopped
        /// before the GC handle was allocated.
        /// </summary>
        public void Dispose()
        {
            Plugin?.Dispose();
            ExternalApis.FreeLibrary(_libraryPointer);
            if (_coreInitGcHandle.IsAllocated)
            {
                _coreInitGcHandle.Free();
            }
        }
    }
}
