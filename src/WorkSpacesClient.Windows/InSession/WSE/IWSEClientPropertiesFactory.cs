/*
 * Factory contract that turns an array of window handles into a WSE client properties object or a
 * WSE client UI properties object.
 */
using System;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Protocol;

namespace InSession.WSE
{
    public interface IWSEClientPropertiesFactory
    {
        WSEClientProperties CreateProperties(IntPtr[] windowHandles);
        WSEClientUIProperties CreateUIProperties(IntPtr[] windowHandles);
    }
}
