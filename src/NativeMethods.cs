/*
 * Declares the user32 calls and sequential-layout structures needed to find the monitor nearest a
 * window and read that monitor's full and work-area rectangles. A helper also copies native memory
 * into a managed structure such as MINMAXINFO.
 */
using System;
using System.Runtime.InteropServices;

namespace NGMasterPresenation
{
    /// <summary>
    /// The Win32 calls and structures that the borderless main window uses to fit a maximised
    /// window to the monitor's work area.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// With this flag, MonitorFromWindow returns the nearest monitor even for a window that
        /// lies on no monitor.
        /// </summary>
        public const int MONITOR_DEFAULTTONEAREST = 0x00000002;

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;
        }

        /// <summary>
        /// As a class, MONITORINFO is passed by reference, and [In, Out] copies the filled fields
        /// back after the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class MONITORINFO
        {
            /// <summary>
            /// GetMonitorInfo needs cbSize set to the structure's size before the call, so it is
            /// filled in when the object is built.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFO));
            public RECT rcMonitor = new RECT();
            public RECT rcWork = new RECT();
            public int dwFlags = 0;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMonitorInfo(IntPtr hMonitor, [In, Out] MONITORINFO lpmi);

        public static object PtrToStructure(IntPtr ptr, Type structureType)
        {
            return Marshal.PtrToStructure(ptr, structureType);
        }
    }
}
