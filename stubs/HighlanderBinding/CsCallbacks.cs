// Stands in for the SWIG-generated callback delegates of the WSP (Highlander) client SDK binding.
using System.Runtime.InteropServices;
using System.Text;

namespace WorkSpacesClient.Binding.Windows.Highlander
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_ImageDeltaCallback(int index, IntPtr data, IntPtr dirtyRectangles, int numberOfRectangles);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_AudioDataCallback(IntPtr data, int sampleSetSize);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_ConnectionCallback();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_MouseIconChangedCallback(byte format, uint cursorId, IntPtr data, uint hotSpotX, uint hotSpotY, uint width, uint height, uint dataSize);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_ScreenLayoutChangedCallback(IntPtr screenLayout, IntPtr frameBuffers);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_ScreenDeltaCallback(int index, IntPtr data, IntPtr dirtyRectangles, int numberOfRectangles);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_DisconnectionCallback(int reasonCode);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_NetworkStateCallback(int networkState);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_HostStateCallback(int hostState);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_NotificationCallback(int notificationType, string message);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_CGCLProposeAudioPropertiesCallback(IntPtr audioProperties);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_CGCLConfirmAudioPropertiesCallback(IntPtr audioProperties);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public delegate bool CsCallback_CGCLAcquireActuatedAudioInCallback();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_CGCLReleaseActuatedAudioInCallback();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_CGCLRescindActuatedAudioInCallback();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_CGCLProposeVideoPropertiesCallback(IntPtr videoProperties);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_CGCLConfirmVideoPropertiesCallback(IntPtr videoProperties);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public delegate bool CsCallback_CGCLAcquireActuatedVideoInCallback();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_CGCLReleaseActuatedVideoInCallback();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_CGCLRescindActuatedVideoInCallback();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate IntPtr CsCallback_PluginInit(IntPtr callbacks, byte channelId);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_PluginInbound(IntPtr thunk, IntPtr data, uint size);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public delegate bool CsCallback_PluginStart(IntPtr thunk);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_PluginStop(IntPtr thunk);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CsCallback_PluginDeInit(IntPtr thunk);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    [return: MarshalAs(UnmanagedType.I1)]
    public delegate bool CsCallback_PluginConfigure(IntPtr thunk, int property, string value);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
    [return: MarshalAs(UnmanagedType.I1)]
    public delegate bool CsCallback_PluginEnumerate(IntPtr thunk, int property, int index, StringBuilder value, out int maxLength);
}
