/*
 * Shows one alert window on every screen, each stretched to cover its screen once it has a native
 * handle, and keeps them all in a static list shared by every alert. ShowAlertWindows first closes
 * whatever the last call opened and then builds and shows a fresh window per screen.
 * CloseAlertWindows closes every window in the list and empties it, so the list only ever holds
 * the windows of the alert now on screen.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using RFServerWrapper;
using Squirrels;
using Forms = System.Windows.Forms;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for DittoAlertWindow.xaml: an emergency alert covering one screen.
    /// </summary>
    public partial class DittoAlertWindow : Window
    {
        #region Variables
        private const string TAG = "DTALERTWND";
        /// <summary>
        /// Holds every window opened by the last ShowAlertWindows call until CloseAlertWindows
        /// empties it.
        /// </summary>
        private static List<DittoAlertWindow> OpenAlertWindows = new List<DittoAlertWindow>();
        private Forms.Screen Screen;
        #endregion
        #region Constructors
        private DittoAlertWindow(Forms.Screen screen, string title, string affectedArea, string description, string instruction)
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = title;
            Screen = screen;
            TitleText.Text = title;
            AffectedAreaText.Text = affectedArea;
            DescriptionText.Text = description;
            InstructionText.Text = instruction;
        }
        #endregion
        #region Event Handlers
        private void DittoAlertWindow_SourceInitialized(object sender, EventArgs e)
        {
            // Runs in SourceInitialized, once the window has a native handle, and sizes it to the
            // bounds of the screen passed to the constructor rather than the one it opened on.
            Rect bounds = DittoMirroringConnectionInfoWindow.GetScreenBounds(this, Screen);
            Left = bounds.Left;
            Top = bounds.Top;
            Width = bounds.Width;
            Height = bounds.Height;
        }
        #endregion
        #region Static Methods
        internal static void CloseAlertWindows()
        {
            // The list is cleared only after this loop, because removing entries while enumerating
            // it would throw.
            foreach (DittoAlertWindow window in OpenAlertWindows)
            {
                window.Close();
            }
            OpenAlertWindows.Clear();
        }
        /// <summary>
        /// Covers every screen with the alert, replacing one already shown; the event name stands in for a missing title.
        /// Returns whether the alert is on screen.
        /// </summary>
        internal static bool ShowAlertWindows(string id, string language, string identifier, WinDTAlertStatus status, WinDTAlertMessageType messageType, string scope, string note, string eventString,
            string title, string responseType, string affectedArea, WinDTAlertCategory category, WinDTAlertUrgency urgency, WinDTAlertSeverity severity, string description, string instruction,
            string updatedAtString, string expirationTimeString)
        {
            // Closing first means at most one alert's windows are ever shown at once.
            CloseAlertWindows();
            Logger.I(TAG, "[ALERTS] Showing alert " + (string.IsNullOrWhiteSpace(id) ? "[null]" : id));
            foreach (Forms.Screen screen in Forms.Screen.AllScreens)
            {
                // A title that is null, empty or only spaces is replaced by the event name; for
                // example, a blank title with event "Flood Warning" shows "Flood Warning" as both
                // window title and heading.
                DittoAlertWindow window = new DittoAlertWindow(screen, string.IsNullOrWhiteSpace(title) ? eventString : title, affectedArea, description, instruction);
                OpenAlertWindows.Add(window);
                window.Show();
            }
            // This is false only when no screen is reported.
            return OpenAlertWindows.Count > 0;
        }
        #endregion
    }
}
