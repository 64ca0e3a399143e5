/*
 * Builds WSE client and client UI property objects from window handle arrays. Both methods pass
 * the handles through one copy helper, log the count and store the copy, so later changes to the
 * caller's array do not reach the properties.
 */
using System;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Protocol;

namespace InSession.WSE
{
    public class WSEClientPropertiesFactory : IWSEClientPropertiesFactory
    {
        public WSEClientProperties CreateProperties(IntPtr[] windowHandles)
        {
            var handles = CopyHandles(windowHandles);
            Log.Debug($"WSE client properties created for {handles.Length} window(s)");
            return new WSEClientProperties { WindowHandles = handles };
        }

        public WSEClientUIProperties CreateUIProperties(IntPtr[] windowHandles)
        {
            var handles = CopyHandles(windowHandles);
            Log.Debug($"WSE client UI properties created for {handles.Length} window(s)");
            return new WSEClientUIProperties { WindowHandles = handles };
        }

        private static IntPtr[] CopyHandles(IntPtr[] windowHandles)
        {
            // A null input becomes an empty array and logs a count of 0. Clone is a shallow copy,
            // which is a full copy for IntPtr values.
            return windowHandles == null ? Array.Empty<IntPtr>() : (IntPtr[])windowHandles.Clone();
        }
    }
}
