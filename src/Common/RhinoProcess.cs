/*
 * Gets the id of the process that owns Rhino's main window through three Windows API calls: one
 * resolves the window to a process handle, one reads the id from that handle, and one closes it.
 */
using Rhino;
using System;
using System.Runtime.InteropServices;

namespace pelrora.Common
{
    internal static class RhinoProcess
    {
        [DllImport("Oleacc.dll")]
        private static extern IntPtr GetProcessHandleFromHwnd(IntPtr hwnd);

        [DllImport("kernel32.dll")]
        private static extern Int32 GetProcessId(IntPtr Handle);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr Handle);

        public static int getRhinoProcessId()
        {
            IntPtr handle = GetProcessHandleFromHwnd(RhinoApp.MainWindowHandle());
            int id = GetProcessId(handle);
            // The handle is closed only after the id has been read from it.
            CloseHandle(handle);
            return id;
        }
    }
}
