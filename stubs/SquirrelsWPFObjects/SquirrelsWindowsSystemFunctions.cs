// Stand-in for SquirrelsWPFObjects.SquirrelsWindowsSystemFunctions of the maker's SquirrelsWPFObjects library (not served by any registry).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace SquirrelsWPFObjects
{
    /// <summary>Keeps the system and display awake, and reports when another user signs on.</summary>
    public static class SquirrelsWindowsSystemFunctions
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;
        private const int NOTIFY_FOR_ALL_SESSIONS = 1;
        private const int WM_WTSSESSION_CHANGE = 0x02B1;
        private const int WTS_SESSION_LOGON = 0x5;
        private static readonly Dictionary<Window, HwndSourceHook> SessionHooks = new Dictionary<Window, HwndSourceHook>();

        public static bool SleepDisabled { get; private set; }

        public static void DisableSleep()
        {
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
            SleepDisabled = true;
        }

        public static void EnableSleep()
        {
            SetThreadExecutionState(ES_CONTINUOUS);
            SleepDisabled = false;
        }

        /// <summary>Calls handler when a user signs on in another session; false when the window cannot be registered.</summary>
        public static bool RegisterSessionChangeHandler(Window window, RoutedEventHandler handler)
        {
            IntPtr windowHandle = new WindowInteropHelper(window).Handle;
            HwndSource source = HwndSource.FromHwnd(windowHandle);
            if (source == null || !WTSRegisterSessionNotification(windowHandle, NOTIFY_FOR_ALL_SESSIONS))
            {
                return false;
            }

            int ownSessionId = Process.GetCurrentProcess().SessionId;
            HwndSourceHook hook = (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
            {
                if (msg == WM_WTSSESSION_CHANGE && wParam.ToInt32() == WTS_SESSION_LOGON && lParam.ToInt32() != ownSessionId)
                {
                    handler(window, new RoutedEventArgs());
                }
                return IntPtr.Zero;
            };
            source.AddHook(hook);
            SessionHooks[window] = hook;
            return true;
        }

        public static void UnregisterSessionChangeHandler(Window window)
        {
            HwndSourceHook hook;
            if (!SessionHooks.TryGetValue(window, out hook))
            {
                return;
            }

            SessionHooks.Remove(window);
            IntPtr windowHandle = new WindowInteropHelper(window).Handle;
            WTSUnRegisterSessionNotification(windowHandle);
            HwndSource source = HwndSource.FromHwnd(windowHandle);
            if (source != null)
            {
                source.RemoveHook(hook);
            }
        }

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint flags);

        [DllImport("wtsapi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool WTSRegisterSessionNotification(IntPtr window, int flags);

        [DllImport("wtsapi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool WTSUnRegisterSessionNotification(IntPtr window);
    }
}
