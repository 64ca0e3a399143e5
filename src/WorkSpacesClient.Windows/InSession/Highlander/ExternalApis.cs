/*
 * Static P/Invoke wrappers over kernel32 that load a native library, look up an exported function
 * address, unload the library and read the last Win32 error code.
 */
using System;
using System.Runtime.InteropServices;

namespace WorkSpacesClient.Windows.InSession.Highlander
{
    public static class ExternalApis
    {
        //imports DLLs
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// Returns IntPtr.Zero when the module has no export with that name.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        //error checking
        [DllImport("kernel32.dll")]
        public static extern uint GetLastError();
    }
}
