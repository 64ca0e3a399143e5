using WorkSpacesClient.Common.InSession.Plugins;

namespace WorkSpacesClient.Windows.InSession.Highlander
{
	public class PluginSummary
	{
		public int ChannelId { get; }
		public string ChannelName { get; }

		public bool AutoStart { get; }

		/// <summary>
		/// AutoStart defaults to true, so the plugin starts as soon as the core calls its init.
		/// </summary>
		public PluginSummary(int channelId, string channelName, bool autoStart = true)
		{
			ChannelId = channelId;
			ChannelName = channelName;
			AutoStart = autoStart;
		}

        /// <summary>
        /// Creates the appropriate object for this channel type.
        /// If there is a special wrapper (ie. USB), it will use that.
        /// </summary>
        public PluginDetails ConstructDetails()
        {
            // The Usb channel gets the UsbPlugin subclass; every other channel id gets the generic
            // details.
            return ChannelId == (int)PluginType.Usb ? new UsbPlugin(this) : new PluginDetails(this);
        }
    }
}
