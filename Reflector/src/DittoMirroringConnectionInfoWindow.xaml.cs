/*
 * Keeps one info bar per screen showing a custom URL and room code, pinned to the corner a
 * WinDTReceiverConnectionInfoPosition names. ShowDittoMirroringConnectionInfoWindows pairs the
 * static list of open bars with Forms.Screen.AllScreens by index and hands each bar its screen
 * through ShowInfo. UpdatePosition turns that screen's pixel bounds into WPF units and places the
 * bar against the chosen edges, again whenever its size changes. A closed bar leaves the shared
 * list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using RFServerWrapper;
using Forms = System.Windows.Forms;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for DittoMirroringConnectionInfoWindow.xaml: one bar per screen with the address and room code, shown over mirrored devices.
    /// </summary>
    public partial class DittoMirroringConnectionInfoWindow : Window
    {
        #region Variables
        /// <summary>
        /// Every bar made by ShowDittoMirroringConnectionInfoWindows; on each show, entry i is
        /// paired with AllScreens[i].
        /// </summary>
        private static List<DittoMirroringConnectionInfoWindow> OpenInfoWindows = new List<DittoMirroringConnectionInfoWindow>();
        private Forms.Screen Screen;
        private WinDTReceiverConnectionInfoPosition Position;
        #endregion
        #region Constructors
        public DittoMirroringConnectionInfoWindow()
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME;
        }
        #endregion
        #region Event Handlers
        private void DittoMirroringConnectionInfoWindow_Closed(object sender, EventArgs e)
        {
            OpenInfoWindows.Remove(this);
        }
        /// <summary>
        /// The bar's size is only known after layout, so each size change reruns placement;
        /// otherwise a bar anchored right or bottom would stay offset by its old width or height.
        /// </summary>
        private void DittoMirroringConnectionInfoWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdatePosition();
        }
        #endregion
        #region Static Methods
        internal static void CloseDittoMirroringConnectionInfoWindows()
        {
            // Each window leaves the list as it closes.
            foreach (DittoMirroringConnectionInfoWindow window in OpenInfoWindows.ToArray())
            {
                window.Close();
            }
        }
        /// <summary>
        /// Turning Topmost off and on again lifts the bars above windows made topmost after them.
        /// </summary>
        internal static void ReapplyTopmostOnDittoMirroringConnectionInfoWindows(bool activate)
        {
            foreach (DittoMirroringConnectionInfoWindow window in OpenInfoWindows)
            {
                window.Topmost = false;
                window.Topmost = true;
                if (activate == true)
                {
                    window.Activate();
                }
            }
        }
        /// <summary>
        /// The bars are made again only when the number of screens changed; otherwise they are updated in place.
        /// </summary>
        internal static void ShowDittoMirroringConnectionInfoWindows(string customUrl, string roomCode, WinDTReceiverConnectionInfoPosition position)
        {
            Forms.Screen[] screens = Forms.Screen.AllScreens;
            // Once the old bars have closed and left the list, the new ones line up with the
            // screens from index 0.
            if (OpenInfoWindows.Count != screens.Length)
            {
                CloseDittoMirroringConnectionInfoWindows();
                foreach (Forms.Screen screen in screens)
                {
                    // Fresh windows are made because a closed WPF window cannot be shown again.
                    OpenInfoWindows.Add(new DittoMirroringConnectionInfoWindow());
                }
            }
            // With equal counts a bar may get a different screen than before; ShowInfo just moves
            // it there.
            for (int i = 0; i < screens.Length; i++)
            {
                OpenInfoWindows[i].ShowInfo(screens[i], customUrl, roomCode, position);
            }
        }
        /// <summary>
        /// The screen's bounds in WPF units, converted with the DPI of the visual's window.
        /// </summary>
        internal static Rect GetScreenBounds(Visual visual, Forms.Screen screen)
        {
            PresentationSource source = PresentationSource.FromVisual(visual);
            // Before the window has a presentation source there is no DPI to apply, so pixels are
            // taken as WPF units. At 150% scaling, a 1920×1080 screen at the origin becomes 0,0 to
            // 1280,720.
            Matrix fromDevice = (source == null) ? Matrix.Identity : source.CompositionTarget.TransformFromDevice;
            return new Rect(fromDevice.Transform(new Point(screen.Bounds.Left, screen.Bounds.Top)), fromDevice.Transform(new Point(screen.Bounds.Right, screen.Bounds.Bottom)));
        }
        /// <summary>
        /// The corner a position names; an unknown position means bottom-left.
        /// </summary>
        internal static void GetCorner(WinDTReceiverConnectionInfoPosition position, out bool right, out bool top)
        {
            right = (position == WinDTReceiverConnectionInfoPosition.WinDTReceiverSignageConnectionInfoPositionTopRight || position == WinDTReceiverConnectionInfoPosition.WinDTReceiverSignageConnectionInfoPositionBottomRight);
            top = (position == WinDTReceiverConnectionInfoPosition.WinDTReceiverSignageConnectionInfoPositionTopLeft || position == WinDTReceiverConnectionInfoPosition.WinDTReceiverSignageConnectionInfoPositionTopRight);
        }
        #endregion
        #region Methods
        private void ShowInfo(Forms.Screen screen, string customUrl, string roomCode, WinDTReceiverConnectionInfoPosition position)
        {
            Screen = screen;
            Position = position;
            CustomUrlRun.Text = customUrl;
            RoomCodeRun.Text = roomCode;
            // Show comes before placement so the DPI conversion can use the window's own
            // presentation source.
            Show();
            UpdatePosition();
        }
        private void UpdatePosition()
        {
            // A bar with no screen yet has nothing to be placed against.
            if (Screen == null)
            {
                return;
            }
            Rect bounds = GetScreenBounds(this, Screen);
            bool right;
            bool top;
            GetCorner(Position, out right, out top);
            // For top-right on bounds 0 to 1280 wide with a 300-unit bar, Left = 1280 − 300 = 980
            // and Top = bounds.Top; bottom-left instead puts Top at bounds.Bottom − ActualHeight.
            Left = right ? (bounds.Right - ActualWidth) : bounds.Left;
            Top = top ? bounds.Top : (bounds.Bottom - ActualHeight);
        }
        #endregion
    }
}
