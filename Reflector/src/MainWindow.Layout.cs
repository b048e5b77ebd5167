/*
 * Lays out the open device windows across all monitors, sends frame and recording choices to the
 * server wrapper, keeps the recording and webcam controls in step with device state, reads a
 * registry flag, and handles server wrapper callbacks. The layout pass routes every window read
 * and write through UiThreadDispatcher.Invoke, so that work happens on the UI thread whichever
 * thread calls the pass. The pass first snaps the control window to the nearer of two opposite
 * edges of its monitor. It then turns each monitor into a DPI-converted rectangle minus that
 * strip, describes each visible device window, makes one ComputeLayouts call and writes the
 * results back to the windows. The static IsUpdatingLayout flag is raised for the pass and lowered
 * again before each return that follows it. Each server wrapper callback runs its work through a
 * dispatcher rather than directly.
 */
using Microsoft.Win32;
using RFServerWrapper;
using Squirrels;
using SquirrelsWPFObjects;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using ControlContextMenu = System.Windows.Controls.ContextMenu;
using ControlHorizontalAlignment = System.Windows.HorizontalAlignment;
using ControlImage = System.Windows.Controls.Image;
using Reflector.Properties;
using System.Windows.Markup;
using System.Windows.Shell;
using System.Windows.Media.Effects;

namespace Reflector
{
    public partial class MainWindow : Window, RFServerWrapper.IRFServerWrapperCallback, Squirrels.ISQLicenseValidationCallback
    {
        /// <summary>
        /// forceArrange is only logged and handed to ComputeLayouts; every other value this method
        /// computes is the same whether it is true or false.
        /// </summary>
        private static void UpdateDeviceWindowLayoutDoLayout(bool forceArrange)
        {
            // Side codes for where the control window is snapped. NONE means it takes no part in
            // the layout, and the monitor trim below runs only for values above NONE.
            const int MAIN_WINDOW_DIRECTION_NONE = 0;
            const int MAIN_WINDOW_DIRECTION_LEFT = 1;
            const int MAIN_WINDOW_DIRECTION_TOP = 2;
            const int MAIN_WINDOW_DIRECTION_RIGHT = 3;
            const int MAIN_WINDOW_DIRECTION_BOTTOM = 4;

            // With no open device windows there is nothing to lay out.
            // Returns before IsUpdatingLayout is raised, so a pass with no device windows leaves
            // that flag untouched.
            if (DeviceWindow.OpenDeviceWindows == null || DeviceWindow.OpenDeviceWindows.Count < 1)
            {
                return;
            }
            Logger.V("[UX] [DVCLAYOUT] Updating window layout" + (forceArrange ? " with forced arrangement" : ""));
            // Set flag
            IsUpdatingLayout = true;
            // Capture screen and device window parameters
            List<RFWinLayoutDevice> layoutDevices = new List<RFWinLayoutDevice>();
            // layoutScreens receives one entry per monitor, in Screen.AllScreens order. The device
            // loop relies on that order when it matches a window's monitor by index.
            List<RFWinLayoutScreen> layoutScreens = new List<RFWinLayoutScreen>();
            // Get screen configuration
            var allScreens = Screen.AllScreens;
            // A null screen list ends the pass here, and the flag that was just raised is lowered
            // first.
            if (allScreens == null)
            {
                IsUpdatingLayout = false;
                return;
            }
            // Calculate the layout of the device windows on each monitor.
            ControlWindowLayout mainWindow = new ControlWindowLayout();

            // Look for the control window
            int mainWindowDirection = MAIN_WINDOW_DIRECTION_NONE;
            // NaN and null act as sentinels. If the UI-thread reads below fail to fill them in,
            // the validity check catches it and the control window is left out of the layout.
            mainWindow.controlWindowScreen = null;
            mainWindow.controlWindowWidth = double.NaN;
            mainWindow.controlWindowHeight = double.NaN;
            if (ReflectorSettings.IncludeControlWindowInAutoLayout)
            {
                bool controlWindowIsLoadedAndVisible = false;
                // Loaded and visible state is read on the UI thread first. An unloaded or hidden
                // control window keeps the direction at NONE, so no monitor is trimmed for it.
                UiThreadDispatcher.Invoke(() =>
                {
                    controlWindowIsLoadedAndVisible = MainWindowInstance.IsLoaded && MainWindowInstance.IsVisible;
                });
                if (controlWindowIsLoadedAndVisible == true)
                {
                    double left = double.NaN;
                    double top = double.NaN;
                    Nullable<System.Drawing.Rectangle> controlWindowWorkingArea = null;
                    // Position, actual size and the monitor under the window's handle are all
                    // captured in one UI-thread call.
                    UiThreadDispatcher.Invoke(() =>
                    {
                        left = MainWindowInstance.Left;
                        top = MainWindowInstance.Top;
                        mainWindow.controlWindowWidth = MainWindowInstance.ActualWidth;
                        mainWindow.controlWindowHeight = MainWindowInstance.ActualHeight;
                        System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(MainWindowInstance);
                        if (System.Windows.Forms.Screen.FromHandle(helper.Handle) != null)
                        {
                            mainWindow.controlWindowScreen = System.Windows.Forms.Screen.FromHandle(helper.Handle);
                            controlWindowWorkingArea = mainWindow.controlWindowScreen.WorkingArea;
                        }
                    });

                    // Find which side of the monitor the control window is on: Left, Top, Right or Bottom
                    Logger.V("[UX] [DVCLAYOUT]  BEFORE ControlWindow");
                    Logger.V("[UX] [DVCLAYOUT]      window.Left                         = " + left.ToString());
                    Logger.V("[UX] [DVCLAYOUT]      window.Top                          = " + top.ToString());
                    Logger.V("[UX] [DVCLAYOUT]      window.ActualWidth                  = " + mainWindow.controlWindowWidth.ToString());
                    Logger.V("[UX] [DVCLAYOUT]      window.ActualHeight                 = " + mainWindow.controlWindowHeight.ToString());
                    // Any missing value drops only the control window from the layout. Clearing
                    // controlWindowScreen makes the later trim test fail, and the device windows
                    // are still laid out over whole monitors.
                    if ((double.IsNaN(left)) || (double.IsNaN(top)) || (double.IsNaN(mainWindow.controlWindowWidth)) || (double.IsNaN(mainWindow.controlWindowHeight))
                        || (mainWindow.controlWindowScreen == null) || (controlWindowWorkingArea == null))
                    {
                        Logger.E("[UX] [DVCLAYOUT] Unable to get current control window properties.  Will not adjust its layout.");
                        mainWindow.controlWindowScreen = null;
                    }
                    else
                    {
                        System.Drawing.Rectangle controlWindowScreenWorkingArea = (System.Drawing.Rectangle)controlWindowWorkingArea;
                        Logger.V("[UX] [DVCLAYOUT]      controlWindowScreen.Left            = " + controlWindowScreenWorkingArea.Left.ToString());
                        Logger.V("[UX] [DVCLAYOUT]      controlWindowScreen.Top             = " + controlWindowScreenWorkingArea.Top.ToString());
                        Logger.V("[UX] [DVCLAYOUT]      controlWindowScreen.Right           = " + controlWindowScreenWorkingArea.Right.ToString());
                        Logger.V("[UX] [DVCLAYOUT]      controlWindowScreen.Bottom          = " + controlWindowScreenWorkingArea.Bottom.ToString());
                        Logger.V("[UX] [DVCLAYOUT]      controlWindowScreen.Width           = " + controlWindowScreenWorkingArea.Width.ToString());
                        Logger.V("[UX] [DVCLAYOUT]      controlWindowScreen.Height          = " + controlWindowScreenWorkingArea.Height.ToString());
                        // A working area taller than it is wide snaps the window to the top or
                        // bottom edge; a wider or square one snaps it to the left or right.
                        // Example on a 1080x1920 area at the origin: top=1500 and height=400 give
                        // diffTop=1500 and diffBottom=|1920-1500-400|=20, so the result is BOTTOM.
                        if (controlWindowScreenWorkingArea.Height > controlWindowScreenWorkingArea.Width)
                        {
                            double diffTop = Math.Abs(controlWindowScreenWorkingArea.Top - top);
                            double diffBottom = Math.Abs(controlWindowScreenWorkingArea.Bottom - top - mainWindow.controlWindowHeight);
                            Logger.V("[UX] [DVCLAYOUT]      diffTop                             = " + diffTop.ToString());
                            Logger.V("[UX] [DVCLAYOUT]      diffBottom                          = " + diffBottom.ToString());
                            if (diffTop > diffBottom)
                            {
                                mainWindowDirection = MAIN_WINDOW_DIRECTION_BOTTOM;
                            }
                            else
                            {
                                mainWindowDirection = MAIN_WINDOW_DIRECTION_TOP;
                            }
                        }
                        else
                        {
                            double diffLeft = Math.Abs(controlWindowScreenWorkingArea.Left - left);
                            double diffRight = Math.Abs(controlWindowScreenWorkingArea.Right - left - mainWindow.controlWindowWidth);
                            Logger.V("[UX] [DVCLAYOUT]      diffLeft                            = " + diffLeft.ToString());
                            Logger.V("[UX] [DVCLAYOUT]      diffRight                           = " + diffRight.ToString());
                            // Only a strictly larger gap picks the far edge, so equal gaps fall to
                            // LEFT here and to TOP above. Example on a 1920x1040 area at the
                            // origin: left=1500 and width=400 give diffLeft=1500 and diffRight=20,
                            // so the result is RIGHT.
                            if (diffLeft > diffRight)
                            {
                                mainWindowDirection = MAIN_WINDOW_DIRECTION_RIGHT;
                            }
                            else
                            {
                                mainWindowDirection = MAIN_WINDOW_DIRECTION_LEFT;
                            }
                        }
                        Logger.V("[UX] [DVCLAYOUT]      mainWindowDirection                 = " + mainWindowDirection.ToString());

                        // Calculate the position of the control window, given its actual position on the screen and the direction calculated
                        switch (mainWindowDirection)
                        {
                            case MAIN_WINDOW_DIRECTION_LEFT:    left = controlWindowScreenWorkingArea.Left;                                 break;
                            case MAIN_WINDOW_DIRECTION_TOP:     top = controlWindowScreenWorkingArea.Top;                                   break;
                            case MAIN_WINDOW_DIRECTION_RIGHT:   left = (controlWindowScreenWorkingArea.Right + 2 - mainWindow.controlWindowWidth);  break;
                            case MAIN_WINDOW_DIRECTION_BOTTOM:  top = (controlWindowScreenWorkingArea.Bottom + 2 - mainWindow.controlWindowHeight);  break;
                        }
                        // WindowPosition carries the new position together with the measured size.
                        // The bool from ApplyLocation only decides which log line is written.
                        WindowPosition windowPosition = new WindowPosition(left, top, mainWindow.controlWindowWidth, mainWindow.controlWindowHeight);
                        // The control window's InProcessOfManuallySettingValue is raised from the
                        // calling thread before the UI-thread apply and lowered after it returns.
                        // The same flag on a device window makes a layout pass give up, as the
                        // device loop shows.
                        bool applyLocationResult = false;

                        // Apply the new calculated position to the control window
                        MainWindowInstance.InProcessOfManuallySettingValue = true;
                        UiThreadDispatcher.Invoke(() =>
                        {
                            applyLocationResult = windowPosition.ApplyLocation();
                        });
                        MainWindowInstance.InProcessOfManuallySettingValue = false;
                        if (applyLocationResult == true)
                        {
                            Logger.V("[UX] [DVCLAYOUT]  AFTER ControlWindow");
                            Logger.V("[UX] [DVCLAYOUT]      window.Left                         = " + left.ToString());
                            Logger.V("[UX] [DVCLAYOUT]      window.Top                          = " + top.ToString());
                        }
                        else
                        {
                            Logger.E("[UX] [DVCLAYOUT] Unable to apply layout to control window.");
                        }
                    }
                }
            }

            // Per screen, look for empty spaces available
            for (int j = 0; j < Screen.AllScreens.Length; j++)
            {
                // We get the properties of the window to calculates the empty spaces
                HwndFrameConverter updateLayoutScreen = new HwndFrameConverter();
                // Each monitor gets its own scratch object. Its frame, hwndParams, source, xy and
                // wh fields are filled in this iteration and read only within it.
                updateLayoutScreen.layout = mainWindow;
                RFWinLayoutScreen layoutScreen = new RFWinLayoutScreen();
                // Get plain frame from screen
                // In full-screen mode the whole monitor is used. Otherwise the working area is
                // used, which excludes the taskbar and docked bars.
                updateLayoutScreen.frame = MainWindowInstance.IsFullScreen ? allScreens[j].Bounds : allScreens[j].WorkingArea;
                // Set up connection to WPF so we can use it to get actual screen position (which can account for scaling)
                // The HwndSource is placed one pixel inside the screen's frame so it lands on that
                // screen and its transform picks up that monitor's DPI scaling rather than a
                // neighbouring one's.
                updateLayoutScreen.hwndParams = new HwndSourceParameters
                {
                    PositionX = updateLayoutScreen.frame.X + 1,
                    PositionY = updateLayoutScreen.frame.Y + 1
                };
                // Create HwndSource
                updateLayoutScreen.source = null;
                // These zero defaults remain if the HwndSource has no CompositionTarget, which
                // gives that monitor a zero-sized rectangle.
                updateLayoutScreen.xy = new System.Windows.Point(0, 0);
                updateLayoutScreen.wh = new System.Windows.Point(0, 0);
                UiThreadDispatcher.Invoke(() =>
                {
                    // The temporary HwndSource exists only to read
                    // CompositionTarget.TransformFromDevice and is disposed within the same
                    // UI-thread call. That transform converts device pixels to WPF units; at 150%
                    // scaling, a frame of 2880x1620 at X=2880 becomes 1920x1080 at X=1920.
                    updateLayoutScreen.source = new System.Windows.Interop.HwndSource(updateLayoutScreen.hwndParams);
                    if (updateLayoutScreen.source != null && updateLayoutScreen.source.CompositionTarget != null)
                    {
                        updateLayoutScreen.xy = updateLayoutScreen.source.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(updateLayoutScreen.frame.X, updateLayoutScreen.frame.Y));
                        updateLayoutScreen.wh = updateLayoutScreen.source.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(updateLayoutScreen.frame.Width, updateLayoutScreen.frame.Height));
                    }
                    updateLayoutScreen.source.Dispose();
                });

                // If the control window is on the monitor, we need to remove its space from the layout calculations
                if ((mainWindow.controlWindowScreen != null) && (allScreens[j].Equals(mainWindow.controlWindowScreen)) && (mainWindowDirection > MAIN_WINDOW_DIRECTION_NONE))
                {
                    // Only the monitor the control window is on is trimmed, by the control
                    // window's width or height on the side it was snapped to. Example: RIGHT on a
                    // 1920x1040 area with a 400-wide control window keeps x=0 and sets width=1520,
                    // leaving device windows the space to its left.
                    switch (mainWindowDirection)
                    {
                        // LEFT also moves x right by the control width, so the usable rectangle
                        // starts where the control window ends.
                        case MAIN_WINDOW_DIRECTION_LEFT:
                            layoutScreen.rect.x = updateLayoutScreen.xy.X + mainWindow.controlWindowWidth;
                            layoutScreen.rect.y = updateLayoutScreen.xy.Y;
                            layoutScreen.rect.width = updateLayoutScreen.wh.X - mainWindow.controlWindowWidth;
                            layoutScreen.rect.height = updateLayoutScreen.wh.Y;
                            break;
                        // TOP also moves y down by the control height, for the same reason LEFT
                        // moves x.
                        case MAIN_WINDOW_DIRECTION_TOP:
                            layoutScreen.rect.x = updateLayoutScreen.xy.X;
                            layoutScreen.rect.y = updateLayoutScreen.xy.Y + mainWindow.controlWindowHeight;
                            layoutScreen.rect.width = updateLayoutScreen.wh.X;
                            layoutScreen.rect.height = updateLayoutScreen.wh.Y - mainWindow.controlWindowHeight;
                            break;
                        // RIGHT and BOTTOM keep the monitor's origin and only shrink the size on
                        // their axis.
                        case MAIN_WINDOW_DIRECTION_RIGHT:
                            layoutScreen.rect.x = updateLayoutScreen.xy.X;
                            layoutScreen.rect.y = updateLayoutScreen.xy.Y;
                            layoutScreen.rect.width = updateLayoutScreen.wh.X - mainWindow.controlWindowWidth;
                            layoutScreen.rect.height = updateLayoutScreen.wh.Y;
                            break;
                        // NONE never reaches this switch because of the direction test above, so
                        // default is reached only by BOTTOM.
                        default: // MAIN_WINDOW_DIRECTION_BOTTOM:
                            layoutScreen.rect.x = updateLayoutScreen.xy.X;
                            layoutScreen.rect.y = updateLayoutScreen.xy.Y;
                            layoutScreen.rect.width = updateLayoutScreen.wh.X;
                            layoutScreen.rect.height = updateLayoutScreen.wh.Y - mainWindow.controlWindowHeight;
                            break;
                    }
                }
                else
                {
                    // Monitors without the control window, and passes that left it out, use the
                    // whole converted frame.
                    layoutScreen.rect.x = updateLayoutScreen.xy.X;
                    layoutScreen.rect.y = updateLayoutScreen.xy.Y;
                    layoutScreen.rect.width = updateLayoutScreen.wh.X;
                    layoutScreen.rect.height = updateLayoutScreen.wh.Y;
                }
                layoutScreens.Add(layoutScreen);

                Logger.V(TAG, $"[UX] [DVCLAYOUT] Screen {j}");
                Logger.V(TAG, $"[UX] [DVCLAYOUT] screen.x = {layoutScreen.rect.x}");
                Logger.V(TAG, $"[UX] [DVCLAYOUT] screen.y = {layoutScreen.rect.y}");
                Logger.V(TAG, $"[UX] [DVCLAYOUT] screen.width = {layoutScreen.rect.width}");
                Logger.V(TAG, $"[UX] [DVCLAYOUT] screen.height = {layoutScreen.rect.height}");
            }
            
            // We gather all the properties of the device windows
            if (DeviceWindow.OpenDeviceWindows == null || DeviceWindow.OpenDeviceWindows.Count < 1)
            {
                Logger.V("[UX] [DVCLAYOUT] Not updating window layout.  No open device windows.");
                IsUpdatingLayout = false;
                return;
            }
            // The keys are copied into a list, and each one is looked up again before use. A key
            // that has gone by the time it is reached ends the whole pass instead of skipping that
            // window.
            List<int> keys = DeviceWindow.OpenDeviceWindows.Keys.ToList();
            for (int i = 0; i < keys.Count; i++)
            {
                // DeviceLayoutState holds the values read on the UI thread for this one window.
                DeviceLayoutState deviceWindow = new DeviceLayoutState();
                deviceWindow.layout = mainWindow;
                if (!DeviceWindow.OpenDeviceWindows.ContainsKey(keys[i]))
                {
                    IsUpdatingLayout = false;
                    return;
                }
                deviceWindow.window = DeviceWindow.OpenDeviceWindows[keys[i]];
                // Only windows whose client is visible and not streaming audio only are described
                // to the engine. The rest get no layout update in this pass, since only described
                // windows are applied later.
                if (deviceWindow.window.Device.ClientIsVisibleAndIsNotStreamingAudioOnly)
                {
                    // A window that is already having its values set from code aborts the entire
                    // pass, so no device window is moved this time. Any change already made to the
                    // control window stays.
                    if (deviceWindow.window.InProcessOfManuallySettingValue)
                    {
                        IsUpdatingLayout = false;
                        return;
                    }
                    var layoutDevice = new RFWinLayoutDevice();
                    // context keeps the dictionary key, so each result can be matched back to its
                    // window after ComputeLayouts.
                    layoutDevice.context = keys[i];
                    // Prepopulate with defaults
                    deviceWindow.left = double.NaN;
                    deviceWindow.top = double.NaN;
                    deviceWindow.width = double.NaN;
                    deviceWindow.height = double.NaN;
                    UiThreadDispatcher.Invoke(() =>
                    {
                        // Current frame size/position
                        deviceWindow.left = deviceWindow.window.Left;
                        deviceWindow.top = deviceWindow.window.Top;
                        deviceWindow.width = deviceWindow.window.ActualWidth;
                        deviceWindow.height = deviceWindow.window.ActualHeight;
                    });
                    Logger.V("[UX] [DVCLAYOUT]  BEFORE " + i.ToString());
                    Logger.V("[UX] [DVCLAYOUT]      window.Left                         = " + deviceWindow.left.ToString());
                    Logger.V("[UX] [DVCLAYOUT]      window.Top                          = " + deviceWindow.top.ToString());
                    Logger.V("[UX] [DVCLAYOUT]      window.ActualWidth                  = " + deviceWindow.width.ToString());
                    Logger.V("[UX] [DVCLAYOUT]      window.ActualHeight                 = " + deviceWindow.height.ToString());
                    Logger.V("[UX] [DVCLAYOUT]      window.HeaderHeight                 = " + deviceWindow.window.HeaderHeight.ToString());
                    Logger.V("[UX] [DVCLAYOUT]      window.IsFrameShown                 = " + deviceWindow.window.IsFrameShown.ToString());
                    Logger.V("[UX] [DVCLAYOUT]      window.SelectedDeviceFrame          = " +  (deviceWindow.window.SelectedDeviceFrame == null ? "[null]" : deviceWindow.window.SelectedDeviceFrame.ToString()));
                    Logger.V("[UX] [DVCLAYOUT]      window.IsOrientationLandscape       = " + deviceWindow.window.IsOrientationLandscape.ToString());

                    // currentRect is the window's present frame, in the units WPF reports for
                    // Left, Top, ActualWidth and ActualHeight.
                    layoutDevice.currentRect.x = deviceWindow.left;
                    layoutDevice.currentRect.y = deviceWindow.top;
                    layoutDevice.currentRect.width = deviceWindow.width;
                    layoutDevice.currentRect.height = deviceWindow.height;
                    // In the scaling layout algo, the top-left values should be non-negative.
                    // The topmost logical screen will start at y=0 and
                    // the next screen will start at y=(y of height of logical first screen)
                    layoutDevice.desiredRect.x = 0.0;
                    layoutDevice.desiredRect.y = 0.0;
                    // The desired size starts from the client's current width and height.
                    double desiredWidth = deviceWindow.window.Device.ClientCurrentWidth;
                    double desiredHeight = deviceWindow.window.Device.ClientCurrentHeight;
                    // With a frame shown, the height grows by ClientCurrentHeight divided by the
                    // frame image's width (landscape) or height (portrait) minus its insets, and
                    // the width is then derived from AspectRatio. Example: client height 1000,
                    // image height 1300 and insets 300 give 1000/1000=1, so the height is 1001;
                    // AspectRatio 0.5 then gives a width of 500.5.
                    if ((deviceWindow.window.IsFrameShown == true) && (deviceWindow.window.SelectedDeviceFrame != null))
                    {
                        if (deviceWindow.window.IsOrientationLandscape)
                        {
                            desiredHeight += deviceWindow.window.Device.ClientCurrentHeight / (deviceWindow.window.SelectedDeviceFrame.FrameImageSource.Width - deviceWindow.window.SelectedDeviceFrame.InsetMarginsTotalWidth);
                        }
                        else
                        {
                            desiredHeight += deviceWindow.window.Device.ClientCurrentHeight / (deviceWindow.window.SelectedDeviceFrame.FrameImageSource.Height - deviceWindow.window.SelectedDeviceFrame.InsetMarginsTotalHeight);
                        }
                        desiredWidth = (deviceWindow.window.AspectRatio * desiredHeight);
                        layoutDevice.fixedTopSpace = 0;
                    }
                    else
                    {
                        // A framed window reserves no fixed top space. An unframed one reserves
                        // its header height, truncated by the int cast, so 32.7 becomes 32.
                        layoutDevice.fixedTopSpace = (int)deviceWindow.window.HeaderHeight;
                    }
                    // BoundingSize caps the longer side and keeps the proportions. Example:
                    // 1080x1920 with BoundingSize 800 gives a scale of 800/1920 ≈ 0.4167, so the
                    // size becomes 450x800. A BoundingSize of zero or less leaves the size
                    // unscaled.
                    if (deviceWindow.window.BoundingSize > 0.0)
                    {
                        double largestSide = Math.Max(desiredHeight, desiredWidth);
                        double scale = deviceWindow.window.BoundingSize / largestSide;
                        desiredHeight *= scale;
                        desiredWidth *= scale;
                    }
                    layoutDevice.desiredRect.height = desiredHeight;
                    layoutDevice.desiredRect.width = desiredWidth;
                    // bestRect starts as the current frame, and it is the field read back after
                    // ComputeLayouts.
                    layoutDevice.bestRect = (layoutDevice.currentRect);
                    layoutDevice.emphasizeFactor = (deviceWindow.window.Device.IsDeviceEmphasized ? 2.0 : 1.0);
                    layoutDevice.scaleMode = deviceWindow.window.SelectedDeviceScaling.Scaling;
                    // emphasizeFactor and scaleMode come from the window and device; fixedScale is
                    // passed as 1.0 for every window.
                    layoutDevice.fixedScale = 1.0;
                    // Set initial value for screen (current screen)
                    deviceWindow.dScreen = null;
                    // The window's monitor is found from its HwndSource handle on the UI thread.
                    // dScreen stays null when no source is returned.
                    UiThreadDispatcher.Invoke(() =>
                    {
                        System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(((System.Windows.Interop.HwndSource)PresentationSource.FromVisual(deviceWindow.window)).Handle);
                        if (source != null)
                        {
                            deviceWindow.dScreen = System.Windows.Forms.Screen.FromHandle(source.Handle);
                        }
                    });
                    // Add device screen to list for native layout engine
                    layoutDevice.screen = null;
                    // The index k lines up between allScreens and layoutScreens because both
                    // follow the same monitor order. When no monitor matches, screen stays null.
                    for (int k = 0; k < layoutScreens.Count; k++)
                    {
                        if (allScreens[k].Equals(deviceWindow.dScreen))
                        {
                            layoutDevice.screen = layoutScreens[k];
                            break;
                        }
                    }
                    // Add to list for native layout engine
                    layoutDevices.Add(layoutDevice);
                }
            }

            // This is the one and only time the layout engine is called.  It calculates the best position for each window within its given monitor space
            ServerWrapper.ComputeLayouts(layoutDevices, layoutScreens, forceArrange);
            // Results are applied in the order the devices were added, and each window is found
            // again by its context key. A window closed since it was described comes back null and
            // is skipped.
            for (int i = 0; i < layoutDevices.Count; i++)
            {
                // We update each of the windows after looking for the best position given the previous calculations
                DeviceWindowFader deviceWindow = new DeviceWindowFader();
                deviceWindow.layout = mainWindow;

                if (DeviceWindow.OpenDeviceWindows != null)
                {
                    DeviceWindow.OpenDeviceWindows.TryGetValue(layoutDevices[i].context, out deviceWindow.window);
                }

                // This test uses ClientIsVisible alone, not the audio-only condition that decided
                // which windows were described.
                if ((deviceWindow.window != null) && (deviceWindow.window.Device.ClientIsVisible))
                {
                    try
                    {
                        DeviceLayoutApplier deviceWindowLayout = new DeviceLayoutApplier();
                        deviceWindowLayout.fade = deviceWindow;
                        deviceWindowLayout.layout = mainWindow;
                        // Updated values
                        deviceWindowLayout.left = layoutDevices[i].bestRect.x;
                        deviceWindowLayout.top = layoutDevices[i].bestRect.y;
                        deviceWindowLayout.width = layoutDevices[i].bestRect.width;
                        deviceWindowLayout.height = layoutDevices[i].bestRect.height;

                        // The flag is raised before the UI-thread writes. While it is set, any
                        // layout pass that reaches its own check for this window gives up.
                        deviceWindow.window.InProcessOfManuallySettingValue = true;
                        UiThreadDispatcher.Invoke(() =>
                        {
                            // Left and Top are always written. Width and height are written only
                            // when the engine returned a value other than NaN.
                            deviceWindow.window.Left = deviceWindowLayout.left;
                            deviceWindow.window.Top = deviceWindowLayout.top;
                            if (!double.IsNaN(deviceWindowLayout.width))
                            {
                                // With a frame, the client is narrowed by the frame image's inset
                                // share before the window width is set. Example: width 500 with
                                // insets of 100 on a 1000-wide image gives a client width of
                                // 500-50=450. In portrait the height-based inset ratio is applied
                                // to the width.
                                if (deviceWindow.window.SelectedDeviceFrame != null)
                                {
                                    if (deviceWindow.window.IsOrientationLandscape)
                                    {
                                        deviceWindow.window.Client.Width = deviceWindowLayout.width - (deviceWindow.window.SelectedDeviceFrame.InsetMarginsTotalWidth / deviceWindow.window.SelectedDeviceFrame.FrameImageSource.Width) * deviceWindowLayout.width;
                                        deviceWindow.window.ResetEclipseSize();
                                        deviceWindow.window.Width = deviceWindowLayout.width;
                                    }
                                    else
                                    {
                                        deviceWindow.window.Client.Width = deviceWindowLayout.width - (deviceWindow.window.SelectedDeviceFrame.InsetMarginsTotalHeight / deviceWindow.window.SelectedDeviceFrame.FrameImageSource.Height) * deviceWindowLayout.width;
                                        deviceWindow.window.ResetEclipseSize();
                                        deviceWindow.window.Width = deviceWindowLayout.width;
                                    }
                                }
                                else
                                {
                                    // Without a frame, the window width is set first and the
                                    // eclipse size is reset afterwards, the reverse of the framed
                                    // order.
                                    deviceWindow.window.Width = deviceWindowLayout.width;
                                    deviceWindow.window.ResetEclipseSize();
                                }
                            }
                            if (!double.IsNaN(deviceWindowLayout.height))
                            {
                                deviceWindow.window.Height = deviceWindowLayout.height;
                            }
                            // UpdateLayout makes WPF measure and arrange the window immediately,
                            // so the following UpdateMinMaxSizes(false) call runs after the new
                            // size is laid out.
                            deviceWindow.window.UpdateLayout();
                            deviceWindow.window.UpdateMinMaxSizes(false);
                        });
                        // If the UI-thread update throws, the catch below lowers the flag instead.
                        deviceWindow.window.InProcessOfManuallySettingValue = false;

                        // Logging
                        Logger.V("[UX] [DVCLAYOUT]  AFTER " + i.ToString());
                        Logger.V("[UX] [DVCLAYOUT]      window.Left                         = " + deviceWindowLayout.left.ToString());
                        Logger.V("[UX] [DVCLAYOUT]      window.Top                          = " + deviceWindowLayout.top.ToString());
                        Logger.V("[UX] [DVCLAYOUT]      window.Width                        = " + deviceWindowLayout.width.ToString());
                        Logger.V("[UX] [DVCLAYOUT]      window.Height                       = " + deviceWindowLayout.height.ToString());
                    }
                    catch (Exception ex)
                    {
                        deviceWindow.window.InProcessOfManuallySettingValue = false;
                        Logger.E("[UX] [DVCLAYOUT] Exception while updating device window " + i.ToString() + " with layout engine: " + ex.Message);
                    }

                    // Update header
                    // Header repositioning and fade-in still run even if applying the layout
                    // threw.
                    deviceWindow.window.UpdateHeaderPositionAsync();
                    // A window hidden for the UI update is faded in on the UI thread after its
                    // header update starts, and only then has the flag cleared.
                    if (deviceWindow.window.IsHiddenForUiUpdate == true)
                    {
                        UiThreadDispatcher.Invoke(new Action(deviceWindow.FadeInWindow));
                        deviceWindow.window.IsHiddenForUiUpdate = false;
                    }
                }
            }

            // Unset flag
            IsUpdatingLayout = false;
        }

        internal static void UpdateServerWithSelectedFrame(Device device, int clientIndex)
        {
            // A device with no Frame counts as having no color and an Unknown type, which later
            // produces the name "No Frame".
            DeviceFrame.DeviceColors deviceColor = device.Frame != null ? device.Frame.DeviceColor : DeviceFrame.DeviceColors.DeviceColorsNone;
            Device.DeviceTypes deviceType = device.Frame != null ? device.Frame.DeviceType : Device.DeviceTypes.Unknown;
            string castDeviceSuffix = "";
            // The ratio suffix is added only for cast device types, and only when the ratio string
            // is not empty.
            if ((device.Frame != null) && (Device.IsCastDeviceType(device.Frame.DeviceType)))
            {
                Device.CastDeviceRatio castRatio = Device.GetCastDeviceRatioByClientDeviceType(device.ClientConnectionDeviceType);
                string ratioString = Device.GetCastRatioString(castRatio);
                if ((ratioString != null) && (ratioString.Length > 0))
                {
                    castDeviceSuffix = " " + ratioString;
                }
            }
            // A framed cast device gives "<type> <ratio>: <color>", other framed devices give
            // "<type>: <color>", and an Unknown type gives "No Frame".
            string frameName = (deviceType != Device.DeviceTypes.Unknown)
                ? Device.GetDeviceTypeName(deviceType, false) + castDeviceSuffix + ": " + DeviceFrame.GetDeviceColorName(deviceColor)
                : "No Frame";
            ServerWrapper.SendClientFrameSelected(frameName, clientIndex);   // Send a token with the client and with the frame

            // Also send token that contains the frame name only so it can be retrieved later on
            ServerWrapper.AddFrameToFrameDictionary(clientIndex, frameName);
        }

        /// <summary>
        /// An explicit size wins. When requestedWidth is given, it and requestedHeight are converted with Convert.ToInt32,
        /// which rounds halves to even (1279.5 becomes 1280) and turns a null requestedHeight into 0. Only when
        /// requestedWidth is null does the selected resolution preset fill in the size.
        /// </summary>
        internal static void UpdateServerWithRecordingSettings(object requestedWidth, object requestedHeight)
        {
            // Zero width, height and frame rate are what is sent when no case below sets them.
            int width = 0;
            int height = 0;
            float frameRate = 0;
            bool isAutomatic = false;

            // isAutomatic is true exactly when requestedWidth is null; requestedHeight is ignored
            // in that case.
            if (requestedWidth != null)
            {
                width = System.Convert.ToInt32(requestedWidth);
                height = System.Convert.ToInt32(requestedHeight);
                isAutomatic = false;
            }
            else {
                isAutomatic = true;
            }

            // Presets apply only in automatic mode, so with an explicit size every case leaves the
            // size alone. Example: a null requestedWidth with the 720p setting gives 1280x720.
            switch (ReflectorSettings.RecordingResolution)
            {
                case ReflectorSettings.RFRecordingResolution.RFRecordingFourEightyP:
                    if (isAutomatic == true)
                    {
                        width = 640;
                        height = 480;
                    }
                    break;

                case ReflectorSettings.RFRecordingResolution.RFRecordingFourK:
                    if (isAutomatic == true)
                    {
                        width = 3840;
                        height = 2160;
                    }
                    break;

                case ReflectorSettings.RFRecordingResolution.RFRecordingSevenTwentyP:
                    if (isAutomatic == true)
                    {
                        width = 1280;
                        height = 720;
                    }
                    break;

                case ReflectorSettings.RFRecordingResolution.RFRecordingTenEightyP:
                    if (isAutomatic == true)
                    {
                        width = 1920;
                        height = 1080;
                    }
                    break;

                case ReflectorSettings.RFRecordingResolution.RFRecordingiPhone4s:
                    if (isAutomatic == true)
                    {
                        width = 640;
                        height = 960;
                    }
                    break;

                case ReflectorSettings.RFRecordingResolution.RFRecordingiPhone5s:
                    if (isAutomatic == true)
                    {
                        width = 640;
                        height = 1136;
                    }
                    break;

                case ReflectorSettings.RFRecordingResolution.RFRecordingiPhone6:
                    if (isAutomatic == true)
                    {
                        width = 750;
                        height = 1334;
                    }
                    break;

                case ReflectorSettings.RFRecordingResolution.RFRecordingiPhone6Plus:
                    if (isAutomatic == true)
                    {
                        width = 1080;
                        height = 1920;
                    }
                    break;

                case ReflectorSettings.RFRecordingResolution.RFRecordingiPad:
                    if (isAutomatic == true)
                    {
                        width = 1024;
                        height = 768;
                    }
                    break;

                // The automatic preset sends 0x0, the same size as a setting that falls through to
                // default.
                case ReflectorSettings.RFRecordingResolution.RFRecordingAutomatic:
                    if (isAutomatic == true)
                    {
                        width = 0;
                        height = 0;
                    }
                    break;
                default:
                    break;
            }

            // The frame rate is chosen apart from the size. A value not listed here leaves it at
            // 0.
            switch (ReflectorSettings.RecordingFrameRate)
            {
                case ReflectorSettings.RFRecordingFrameRate.RFRecordingFifteenFramesPerSecond:
                    {
                        frameRate = 15.0f;
                    }
                    break;

                case ReflectorSettings.RFRecordingFrameRate.RFRecordingThirtyFramesPerSecond:
                    {
                        frameRate = 30.0f;
                    }
                    break;

                case ReflectorSettings.RFRecordingFrameRate.RFRecordingSixtyFramesPerSecond:
                    {
                        frameRate = 60.0f;
                    }
                    break;

                case ReflectorSettings.RFRecordingFrameRate.RFRecordingTwentyFourFramesPerSecond:
                    {
                        frameRate = 24.0f;
                    }
                    break;

                case ReflectorSettings.RFRecordingFrameRate.RFRecordingTwentyNinePointNineSevenFramesPerSecond:
                    {
                        frameRate = 29.97f;
                    }
                    break;
                default:
                    break;
            }

            // ColorConverter must be able to parse RecordingBackground as a color; if it cannot,
            // this line throws and no recording properties are sent.
            Color bgColor = (Color)ColorConverter.ConvertFromString(ReflectorSettings.RecordingBackground);
            // The enum settings go over as ints. The background then follows as separate R, G and
            // B values, each 0 to 255, with alpha left out.
            ServerWrapper.SetRecordingProperties(
                ((int)ReflectorSettings.RecordingMode),
                ((int)ReflectorSettings.RecordingQuality),
                width,
                height,
                frameRate,
                ((int)ReflectorSettings.RecordingResolution),
                ((int)ReflectorSettings.RecordingMode),
                ((int)ReflectorSettings.RecordingQuality)
                );
            ServerWrapper.SetRecordingBackgroundColor(
                ((int)bgColor.R),
                ((int)bgColor.G),
                ((int)bgColor.B)
                );
        }

        /// <summary>
        /// Recomputes whether any open device is recording and changes the record controls only
        /// when that answer changes. It sets WPF control properties directly, so it has to run on
        /// the UI thread.
        /// </summary>
        private static void UpdateRecordingState()
        {
            bool anyDevicesRecording = false;
            // The loop stops at the first recording device. An empty collection counts as not
            // recording.
            foreach (DeviceWindow window in DeviceWindow.OpenDeviceWindows.Values)
            {
                if (window.Device.IsRecording == true)
                {
                    anyDevicesRecording = true;
                    break;
                }
            }

            // Returning early when nothing changed leaves the button text and mode selector
            // untouched on repeated calls.
            if (IsRecording == anyDevicesRecording) { return; }

            IsRecording = anyDevicesRecording;
            if (IsRecording == true)
            {
                MainWindowInstance.RecordModeButtonTextBlock.Text = Properties.Resources.Stop;
                MainWindowInstance.RecordModeSelectionViewbox.IsEnabled = false;
            }
            else
            {
                MainWindowInstance.RecordModeButtonTextBlock.Text = "Record All";
                MainWindowInstance.RecordModeSelectionViewbox.IsEnabled = true;
            }
        }

        internal static void UpdateWebcamDevices()
        {
            // Below the minimum Windows version checked here, all three webcam header controls are
            // disabled and hidden, and the server wrapper is not queried.
            if (SquirrelsWindowsEnvironment.CheckOsVersionMeetsMinimum(SquirrelsWindowsEnvironment.WindowsVersions.Windows10, 1) == false)
            {
                MainWindowInstance.HeaderWebcamButton.IsEnabled = false;
                MainWindowInstance.HeaderWebcamButton.Visibility = Visibility.Hidden;

                MainWindowInstance.HeaderWebcamButtonWebcamOnImage.IsEnabled = false;
                MainWindowInstance.HeaderWebcamButtonWebcamOnImage.Visibility = Visibility.Collapsed;

                MainWindowInstance.HeaderWebcamSelectionButton.IsEnabled = false;
                MainWindowInstance.HeaderWebcamSelectionButton.Visibility = Visibility.Hidden;
                return;
            }

            // A single timestamp marks every device in this report. Entries whose time differs
            // from it afterwards are the ones the report no longer contains.
            DateTime now = DateTime.Now;
            List<RFWinWebcamDevice> webcamDevices = ServerWrapper.GetWebcamDevices();
            if ((webcamDevices != null) && (webcamDevices.Count > 0))
            {
                foreach (RFWinWebcamDevice d in webcamDevices)
                {
                    // A known id keeps its existing object, with name, bus and time refreshed; a
                    // new id is added with the reported object.
                    if (WebcamDevices.ContainsKey(d.Id) == false)
                    {
                        d.LastUpdated = now;
                        WebcamDevices.Add(d.Id, d);
                    }
                    else
                    {
                        RFWinWebcamDevice existingDevice = WebcamDevices[d.Id];
                        existingDevice.Name = d.Name;
                        existingDevice.Bus = d.Bus;
                        existingDevice.LastUpdated = now;
                    }
                }
                // Removals are gathered first because removing from WebcamDevices while
                // enumerating its Values would throw.
                List<RFWinWebcamDevice> devicesToRemove = new List<RFWinWebcamDevice>();
                foreach (RFWinWebcamDevice d in WebcamDevices.Values)
                {
                    if (d.LastUpdated != now)
                    {
                        devicesToRemove.Add(d);
                    }
                }
                if (devicesToRemove.Count > 0)
                {
                    foreach (RFWinWebcamDevice d in devicesToRemove)
                    {
                        WebcamDevices.Remove(d.Id);
                    }
                }

                if ((webcamDevices != null) && (webcamDevices.Count > 0))
                {
                    // The selection button is shown only when more than one webcam is reported.
                    if (webcamDevices.Count == 1)
                    {
                        MainWindowInstance.HeaderWebcamSelectionButton.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        MainWindowInstance.HeaderWebcamSelectionButton.Visibility = Visibility.Visible;
                    }
                    MainWindowInstance.HeaderWebcamButton.IsEnabled = true;
                }
                MainWindowInstance.HeaderWebcamButton.ToolTip = Reflector.Properties.Resources.EnableWebcam;
            }
            else
            {
                // A null or empty report clears the cache outright instead of ageing the entries
                // out.
                Logger.P("No webcam devices");
                WebcamDevices.Clear();
                MainWindowInstance.HeaderWebcamSelectionButton.Visibility = Visibility.Hidden;
                MainWindowInstance.HeaderWebcamButton.IsEnabled = false;
                MainWindowInstance.HeaderWebcamButton.ToolTip = Reflector.Properties.Resources.NoWebcamDetected;
            }
        }

        /// <summary>
        /// Returns true only when the value under the HKLM key reads back as an int equal to 1. A
        /// missing key or value, a value of another type, or any exception gives false.
        /// </summary>
        public bool IsMiracastProjectToEnabled()
        {
            bool result = false;
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(MiracastPlayToReceiverKey);
                object valueObj = null;
                if (key != null)
                {
                    valueObj = key.GetValue(MiracastPlayToReceiverAutoEnabledValue);
                    key.Close();
                }
                if ((valueObj != null) && (valueObj is int))
                {
                    int value = (int)valueObj;
                    result = (value == 1);
                }
            }
            catch (Exception ex)
            {
                Logger.E("Failed to read Miracast Project To settings: " + ex);
            }
            return result;
        }


        //RFServerWrapper Callbacks
        public void RFServerWrapperHasVoiceRating(int voiceRating)
        {
            // BeginInvoke queues the work at DataBind priority, so the server wrapper's thread
            // does not wait on the UI. Every open window receives the same rating.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                if ((DeviceWindow.OpenDeviceWindows == null) || (DeviceWindow.OpenDeviceWindows.Count() < 1))
                {
                    return;
                }

                foreach (DeviceWindow window in DeviceWindow.OpenDeviceWindows.Values)
                {
                    window.SetVolumeLevel(voiceRating, 15);
                }
            }));
        }
        public void RFServerWrapperAudioInputDeviceUpdated()
        {
            // Unlike the other callbacks, this one uses a synchronous Invoke on this window's
            // dispatcher, so the calling thread waits until the audio input list is refreshed.
            this.Dispatcher.Invoke((Action)(() =>
            {
                UpdateAudioInputDevices();
            }));
        }
        public void RFServerWrapperSystemDeviceStateChanged()
        {
            // A system device change reruns the webcam refresh asynchronously, on the application
            // dispatcher.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                UpdateWebcamDevices();
            }));
        }
        public void RFServerWrapperClientDidConnect(RFWinClientConnection clientConnection)
        {
            // Clients of the Windows device type return before any UI work is queued.
            if ((clientConnection.DeviceType == RFWinDeviceType.RFWinDeviceTypeWindows))
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(() =>
            {
                // If we don't have the device ID, retrieve. This is being added because of ANDROIDADMIN-852
                // The connection proceeds even if no Id could be retrieved.
                if (string.IsNullOrEmpty(clientConnection.Id))
                {
                    Logger.P("Device doesn't have ID. Attempt to retrieve");
                    clientConnection.UpdateClientId();
                    if (string.IsNullOrEmpty(clientConnection.Id))
                    {
                        Logger.P("Device still doesn't have ID");
                    }
                }
                // Update screensaver state (Android and iOS only, no Windows or macOS)
                // Refreshing sleep state has been optimized to avoid PowerSetRequest if
                // the current request and desired request haven't changed.
                if (!ReflectorSettings.DisableScreensaver)
                {
                    RefreshSleepState(true);
                }
                // Attempt to connect
                AttemptToConnectDevice(clientConnection);
            }));
        }
        public void RFServerWrapperClientWantsVisibilityPermission(RFWinClientConnection clientConnection)
        {
            // Only the ask-on-connection setting leads to a prompt; under any other setting this
            // callback does nothing. The setting is read on the calling thread, and the prompt is
            // queued at Background priority, below the DataBind priority of the other callbacks.
            if (ReflectorSettings.OnConnection == RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityAskRepresenter)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Squirrels.Logger.P("[UX] [APRVPRMT] Client " + clientConnection.Index.ToString() + " wants visibility permission");
                    CheckDeviceStartupVisibility(clientConnection);
                }));
            }
        }
    }
}
