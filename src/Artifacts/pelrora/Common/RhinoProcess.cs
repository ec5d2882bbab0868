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

        public static int getRhinoProcessId()
        {
            return GetProcessId(GetProcessHandleFromHwnd(RhinoApp.MainWindowHandle()));
        }
    }
}
