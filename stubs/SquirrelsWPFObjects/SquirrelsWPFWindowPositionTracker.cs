// Stand-in for SquirrelsWPFObjects.SquirrelsWPFWindowPositionTracker of the maker's SquirrelsWPFObjects library (not served by any registry).
using System;
using System.Windows;

namespace SquirrelsWPFObjects
{
    /// <summary>Reports a window's position to a callback whenever it moves (and, with TrackSize, when it is resized).</summary>
    public class SquirrelsWPFWindowPositionTracker
    {
        private readonly Window TrackedWindow;
        private readonly Action<Window, WindowPosition> PositionChanged;

        private SquirrelsWPFWindowPositionTracker(Window window, Action<Window, WindowPosition> positionChanged)
        {
            TrackedWindow = window;
            PositionChanged = positionChanged;
            window.LocationChanged += (sender, e) => Report();
            window.SizeChanged += (sender, e) =>
            {
                if (TrackSize)
                {
                    Report();
                }
            };
        }

        public bool TrackSize { get; set; } = true;

        public static SquirrelsWPFWindowPositionTracker BeginTrackingWindowPosition(Window window, Action<Window, WindowPosition> positionChanged)
        {
            return new SquirrelsWPFWindowPositionTracker(window, positionChanged);
        }

        private void Report()
        {
            // A minimised or maximised window has no position worth keeping.
            if (TrackedWindow.WindowState == WindowState.Normal)
            {
                PositionChanged(TrackedWindow, new WindowPosition(TrackedWindow.Left, TrackedWindow.Top, TrackedWindow.ActualWidth, TrackedWindow.ActualHeight));
            }
        }
    }
}
