using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Net.NetworkInformation;
using Squirrels;
using SquirrelsWPFObjects;
using SquirrelsWPFControls;

namespace Reflector
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, RFServerWrapper.IRFServerWrapperCallback
	{
		private void ReflectorMainWindow_Closing(object sender, CancelEventArgs e)
		{
			// Once CloseReflector has started, the window's own Close() call comes back through
			// this handler; returning early keeps that call from asking the user again or hiding
			// the menu.
			if (IsReflectorClosing == true) return;
			// The quit prompt appears only when devices are still connected and the close did not
			// come from CloseReflector, which sets AllowToClose first.
			if (AllowToClose == false && HasConnectedDevices == true)
			{
				MessageWindow dialog = new MessageWindow("There are devices currently connected.  Are you sure you would like to quit Ditto Receiver?", "Quit Ditto Receiver", "Yes", "Cancel");
				// An owner can only be set when this window is visible; a hidden window passed as
				// owner would make ShowDialog throw.
				if (IsVisible == true)
				{
					dialog.Owner = this;
				}

				bool? dialogResult = dialog.ShowDialog();
				// Closing the dialog without choosing (null) is treated the same as Cancel.
				if ((dialogResult == null) || (dialogResult == false))
				{
					e.Cancel = true;
					return;
				}

			}
			HideMenu();
		}

		private void SettingsButton_Click(object sender, RoutedEventArgs e)
		{
			Logger.I(TAG, "[UX] User clicked settings button");
			ShowSettingsButtonContextMenu();
		}

		private void ShowHideCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
		}

		private void ShowUiOutputMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (sender == null) return;
			if (sender.GetType() != typeof(System.Windows.Controls.MenuItem)) return;

			int clientIndex = (int)(((System.Windows.Controls.MenuItem)sender).Tag);
			if ((DeviceWindow.OpenDeviceWindows == null) || (DeviceWindow.OpenDeviceWindows.Count < 1) || (DeviceWindow.OpenDeviceWindows.ContainsKey(clientIndex) == false)) return;
			DeviceWindow.OpenDeviceWindows[clientIndex].OutputUiSizes();
		}

		private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			Logger.I(TAG, "[UX] [Screen] Detected screen size/settings change.");
			int oldNumberOfDisplays = NumberOfDisplays;
			CheckDisplaySizes();
			DeviceWindow.GetScreens();
			if (App.UseClassicRenderer == true)
			{
				// A longer first delay is used only when a display was added; it is chosen inside
				// FixRenderers (3 s instead of 1 s).
				FixRenderers(true, (NumberOfDisplays > oldNumberOfDisplays));
			}
			RefreshDittoMirroringConnectionInfoWindows();
		}

		static private void SystemEvents_TimeChanged(object sender, EventArgs e)
		{
			Logger.I(TAG, "System event time changed.");
			TimeZoneInfo.ClearCachedData();
		}

		private void UserSession_Changed(object sender, RoutedEventArgs e)
		{
			Logger.I(TAG, "Another user signon detected.  Closing Reflector to avoid broadcast conflicts");
			CloseReflector();
		}

		private void VoiceOverVolumeSlider_ValueChanged(object sender, EventArgs e)
		{
		}

		private void CheckDisplaySizesTimer_Tick(object sender, EventArgs e)
		{
			// Polls for a working-area change (for example the taskbar moving or resizing).
			// DisplaySettingsChanged does not report that, and the recheck runs at Background
			// priority.
			if (PrimaryScreenWorkingArea != System.Windows.Forms.Screen.PrimaryScreen.WorkingArea)
			{
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
				{
					CheckDisplaySizes();
					DeviceWindow.GetScreens();
				}
				));
			}
		}

		private void CheckPassedCommandLineArgsTimer_Tick(object sender, EventArgs e)
		{
			string[] commandlineArgs = SquirrelsSettings.RetrievePassedCommandLineArgs();
			if ((commandlineArgs != null) && (commandlineArgs.Length > 0))
			{
				// Stopped while the forwarded arguments are handled, then restarted at ContextIdle
				// below, so ticks cannot stack up while dialogs or windows are being activated.
				CheckPassedCommandLineArgsTimer.Stop();

				Logger.I(TAG, "[UX] [CMD] Found input from another instance");

				CmdlnArgs = SquirrelsWindowsEnvironment.ParseCommandlineArguments(commandlineArgs, "?");
				Logger.V(TAG, "[UX] [CMD] Input from another instance processed");

				if (this.IsVisible == false)
				{
					// The main menu is shown only when nothing else can take focus. Fullscreen
					// mode, an open About, on-screen code or Quick Connect window, or a visible
					// device window each suppresses it, and each of them is brought forward
					// instead.
					bool showMenu = true;
					if (IsFullScreen == true)
					{
						showMenu = false;
					}

					if (AboutWindowInstance != null)
					{
						AboutWindowInstance.Activate();
						showMenu = false;
						Logger.V(TAG, "[UX] [CMD] About window shown");
					}

					if (OnscreenCodeWindowInstance != null)
					{
						OnscreenCodeWindowInstance.Activate();
						showMenu = false;
						Logger.V(TAG, "[UX] [CMD] Onscreen code window shown");
					}

					if (QuickConnectWindowInstance != null)
					{
						QuickConnectWindowInstance.Activate();
						showMenu = false;
						Logger.V(TAG, "[UX] [CMD] Quick Connect window shown");
					}

					if ((DeviceWindow.OpenDeviceWindows != null) && (DeviceWindow.OpenDeviceWindows.Count > 0))
					{
						foreach (DeviceWindow window in DeviceWindow.OpenDeviceWindows.Values)
						{
							if (window.Device.ClientIsVisible == true)
							{
								window.Activate();
								showMenu = false;
								Logger.V(TAG, "[UX] [CMD] Device window shown");
								// Only the first visible device window is activated; activating
								// them all would leave focus on whichever came last.
								break;
							}
						}
					}

					if (showMenu == true)
					{
						ShowMenu();
						Logger.V(TAG, "[UX] [CMD] Window shown");
					}
				}
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Action(() =>
				{
					CheckPassedCommandLineArgsTimer.Start();
				}));
			}
		}

		private void CloseHangTimer_Tick(object sender, EventArgs e)
		{
			CloseHangTimer.Stop();
			Logger.E(TAG, "[UX] [CLOSE] There was a hang while closing.  The timer has fired to fix the issue and stop the app");
			ForceAppShutdown();
		}

		private void DebugTimer_Tick(object sender, EventArgs e)
		{
		}

		private void RefreshRenderersTimer_Tick(object sender, EventArgs e)
		{
			RefreshRenderersTimer.Stop();
			RefreshRenderers();
			// After each refresh the timer runs again until RefreshRenderersCount reaches 3.
			// Starting from 0 this gives four refreshes in total (counts 0, 1, 2, 3).
			if (RefreshRenderersCount < 3)
			{
				RefreshRenderersCount++;
				RefreshRenderersTimer.Start();
			}
		}

		private void RestartBroadcastTimer_Tick(object sender, EventArgs e)
		{
			RestartBroadcastTimer.Stop();
			ServerWrapper.RestartBroadcast();
		}

		private void UpdateDeviceWindowLayoutTimer_Tick(object sender, EventArgs e)
		{
			UpdateDeviceWindowLayoutTimer.Stop();
			// The flag is read and cleared before the asynchronous layout starts, so a request
			// made during the layout sets it again for the next tick and is not lost.
			bool forceArrange = UpdateDeviceWindowLayoutForceArrange;
			UpdateDeviceWindowLayoutForceArrange = false;
			UpdateDeviceWindowLayoutAsyncDelegate _async = new UpdateDeviceWindowLayoutAsyncDelegate(UpdateDeviceWindowLayoutDoLayout);
			// The layout runs on a thread-pool thread through the delegate's BeginInvoke; the
			// delegate itself is passed as state, presumably so AsyncDelegateDidCallback can call
			// EndInvoke on it.
			_async.BeginInvoke(forceArrange, this.AsyncDelegateDidCallback, _async);
		}

		private void UpdateRenderersTimer_Tick(object sender, EventArgs e)
		{
			// The timer is left running when the classic renderer is off, but it does no work.
			if (App.UseClassicRenderer == false) return;
			UpdateRenderersTimer.Stop();
			UpdateRenderers();
			RefreshRenderersCount = 0;
			RefreshRenderersTimer.Start();
		}

		private Boolean AttemptToConnectDevice(RFServerWrapper.RFWinClientConnection clientConnection)
		{
			if (IsReflectorClosing == true) return false;

			Device device = null;
			// The client id and device type must be refreshed before the Device is built from this
			// connection, because the Device reads them.
			clientConnection.UpdateClientId();
			clientConnection.UpdateClientDeviceType();
			device = new Device(clientConnection);
			// This device type is always stretched instead of using the default scaling.
			if (clientConnection.DeviceType == RFServerWrapper.RFWinClientDeviceTypes.RFWinClientDeviceTypeHTC_M7)
			{
				device.Scaling = RFServerWrapper.RFWinLayoutScaleMode.Stretch;
			}
			SetDeviceIsFullyConnected(device);
			return true;
		}

		private Boolean CheckIfNeedToPairWithPreGeneratedInfo()
		{
			Logger.V(TAG, "[UX] [DT] [STATUS] [PAIR] [AUTOPAIR] Checking if need to auto-pair");

			// Auto-pairing happens only when pre-generated pairing info exists. A deployment code
			// takes precedence over a plain pairing code, and each can be overridden by the user
			// separately. Returns true only when an auto-pair attempt was started.
			if (CheckIfHasPreGeneratedPairingInfo() == true)
			{
				if (CheckIfHasPreGeneratedDeploymentCodeInfo() == true)
				{
					//  We do have a deployment code and token, so we'll check in the user has overriden the need to auto-pair
					if (CheckIfOverridingPreGeneratedDeployment() == false)
					{
						Logger.I(TAG, "[UX] [DT] [PAIR] [AUTOPAIR] Has deployed deployment code.  Attempt to auto-pair");
						DittoPairingWindowInstance.AttemptToAutoPair();
						return true;
					}
				}
				else
				{
					if (CheckIfOverridingPreGeneratedPairing() == false)
					{
						Logger.I(TAG, "[UX] [DT] [PAIR] [AUTOPAIR] Has deployed pairing code.  Attempt to auto-pair");
						DittoPairingWindowInstance.SetPairingCodeAndToken(ReflectorRegistrySettings.DittoPairingCode, ReflectorRegistrySettings.DittoPairingToken);
						DittoPairingWindowInstance.AttemptToAutoPair();
						return true;
					}
				}
			}
			return false;
		}

		private void CheckDisplaySizes()
		{
			SquirrelsWindowsEnvironment.CheckDisplaySizes(out MaxScreenTop, out MaxScreenBottom, out MaxScreenLeft, out MaxScreenRight, out PrimaryScreenTaskbarPosition, out PrimaryScreenTaskbarSize, out NumberOfDisplays);
			PrimaryScreenWorkingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;

			Logger.D(TAG, "[UX] [Screen] Screen size:");
			Logger.D(TAG, "[UX] [Screen]   max screen top          = " + MaxScreenTop.ToString());
			Logger.D(TAG, "[UX] [Screen]   max screen bottom       = " + MaxScreenBottom.ToString());
			Logger.D(TAG, "[UX] [Screen]   max screen left         = " + MaxScreenLeft.ToString());
			Logger.D(TAG, "[UX] [Screen]   max screen right        = " + MaxScreenRight.ToString());
			Logger.D(TAG, "[UX] [Screen] Taskbar position:         " + PrimaryScreenTaskbarPosition.ToString());
			Logger.D(TAG, "[UX] [Screen] Taskbar size:             " + PrimaryScreenTaskbarSize.ToString());
			Logger.D(TAG, "[UX] [Screen] Number of displays:       " + NumberOfDisplays.ToString());
		}

		private Boolean CheckIfRestartBroadcastRequired()
		{
			bool shouldUpdateBroadcast = false;
			// Returns true at the first valid interface that is new or has changed to Up, and
			// re-snapshots all interface states at that point so the same transition is not
			// reported again. Nothing is compared until a snapshot exists.
			if ((NetworkInterface.GetIsNetworkAvailable() == true) && (BroadcastNetworkInterfaceStates != null))
			{
				NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
				foreach (NetworkInterface networkInterface in allNetworkInterfaces)
				{
					if (CheckIfValidBroadcastInterface(networkInterface) == true)
					{
						OperationalStatus prevState;
						if (BroadcastNetworkInterfaceStates.ContainsKey(networkInterface.Id) == true)
						{
							prevState = BroadcastNetworkInterfaceStates[networkInterface.Id];
							if ((networkInterface.OperationalStatus == OperationalStatus.Up) && (prevState != OperationalStatus.Up))
							{
								shouldUpdateBroadcast = true;
								StoreStateOfBroadcastNetworkInterfaces();
								break;
							}
						}
						else
						{
							Logger.V(TAG, "[UX] [NETPROPS] Needs to restart broadcast");
							shouldUpdateBroadcast = true;
							StoreStateOfBroadcastNetworkInterfaces();
							break;
						}
					}
				}
			}

			if (shouldUpdateBroadcast == false)
			{
				Logger.V(TAG, "[UX] [NETPROPS] No need to restart broadcast");
			}
			return shouldUpdateBroadcast;
		}

		private bool CheckIfValidBroadcastInterface(NetworkInterface networkInterface)
		{
			// Only Ethernet and Wi-Fi interfaces count for broadcasting.
			if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
			{
				if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
				{
					return false;
				}
			}

			try
			{
				// The addresses are enumerated only to trigger any exception from reading the
				// interface's IP properties; an interface that throws is rejected.
				foreach (UnicastIPAddressInformation unicastIPAddressInformation in networkInterface.GetIPProperties().UnicastAddresses)
				{
					_ = unicastIPAddressInformation.Address.AddressFamily;
				}
			}
			catch (Exception)
			{
				return false;
			}

			return true;
		}

		private void CheckSavedSettings()
		{
			if (SquirrelsSettings.SettingsLoaded == false)
			{
				ReflectorSettings.LoadSettings();
			}

			InProcessOfManuallySettingValue = true;
			// A Verbose level is never applied from saved settings. The flag around this lets
			// value-changed handlers ignore this programmatic change.
			if (ReflectorSettings.LoggingLevel != LogLevel.Verbose)
			{
				SetLoggingLevel(ReflectorSettings.LoggingLevel);
			}

			InProcessOfManuallySettingValue = false;
		}

		private void CheckWebViewBrowserCompatibility()
		{
			SquirrelsWebBrowserUtility.WebViewBrowserVersions websBrowserCompatibilityValue = ReflectorRegistrySettings.WebViewBrowserVersion;
			bool needToUpdate = false;

			if (websBrowserCompatibilityValue != SquirrelsWebBrowserUtility.WebViewBrowserVersions.IE11) needToUpdate = true;

			if (needToUpdate == true) ReflectorRegistrySettings.StoreWebViewBrowserVersion(SquirrelsWebBrowserUtility.WebViewBrowserVersions.IE11);
		}

		private void CloseDittoMainWindow()
		{
			if (DittoMainWindowInstance != null)
			{
				Logger.V(TAG, "[UX] [DT] [CONNWND] Closing connection info window.");
				DittoMainWindowInstance.SetWindowFullscreenMode(false);
				DittoMainWindowInstance.WasAutoClosed = true;
				DittoMainWindowInstance.Close();
			}

			ParentWindow = null;
		}

		private void CloseDittoPairingWindow()
		{
			if (DittoPairingWindowInstance != null)
			{
				Logger.V(TAG, "[DT] [UX] [PAIRWND] Closing pairing window");
				// The reference to the parent window is cleared before the close attempt, so a
				// close that throws does not leave ParentWindow pointing at the pairing window.
				if (ParentWindow == DittoPairingWindowInstance)
				{
					ParentWindow = null;
				}
				try
				{
					DittoPairingWindowInstance.WasAutoClosed = true;
					DittoPairingWindowInstance.Close();
				}
				catch (Exception e)
				{
					Logger.E(TAG, "[DT] [UX] [PAIRWND] ERROR: Unable to close pairing window.  Exception: " + e.Message);
				}
			}
		}

		private void CloseReflector()
		{
			bool okayToClose;
			// Only the first caller gets past this lock. A session change, a menu exit and a
			// second Closing event can all reach here, and repeated teardown would stop and
			// destroy the native server twice.
			lock (IsReflectorClosingLock)
			{
				if (this.IsReflectorClosing == true)
				{
					okayToClose = false;
				}
				else
				{
					_IsReflectorClosing = true;
					okayToClose = true;
				}
			}

			if (okayToClose == false) return;

			Logger.I(TAG, "[UX] [CLOSE] Closing Ditto Receiver");
			AllowToClose = true;

			if (DittoMainWindowInstance != null)
			{
				DittoMainWindowInstance.AllowToClose = true;
			}

			if (ServerWrapper != null)
			{
				ServerWrapper.SetIsClosing();
			}

			Logger.I(TAG, "[UX] [CLOSE] Shutting down Ditto API core");
			ServerWrapper.ShutdownDittoCore();
			Logger.I(TAG, "[UX] [CLOSE] Ditto API shut down");

			RefreshSleepState(false);
			SquirrelsWindowsEnvironment.ShowTaskbar(true);

			// Runs at Send priority so the hang timer is armed before the owned windows,
			// connections and server thread are torn down; if any later step blocks,
			// CloseHangTimer_Tick still forces the app to shut down.
			this.Dispatcher.Invoke(new System.Action(StartCloseHangTimer), System.Windows.Threading.DispatcherPriority.Send);

			//  Close any windows that are owned by this window
			if (OwnedWindows != null)
			{
				if (OwnedWindows.Count > 0)
				{
					Logger.I(TAG, "[UX] [CLOSE] Closing owned windows (main window)");

					foreach (Window window in OwnedWindows)
					{
						try
						{
							window.Close();
						}
						catch (Exception e)
						{
							Logger.I(TAG, "[UX] [CLOSE] Unable to close child window " + window.GetType().ToString() + ". Exception: " + e.Message);
						}
						finally
						{
							Logger.I(TAG, "[UX] [CLOSE] Unable to close some child window.  Can't get info on it.");
						}
					}
				}
			}

			Logger.I(TAG, "[UX] [CLOSE] Unregistering user session change");
			if (UserSessionChangedHandlerRegistered == true)
			{
				SquirrelsWindowsSystemFunctions.UnregisterSessionChangeHandler(this);
			}

			Logger.I(TAG, "[UX] [CLOSE] Stopping display checking timer");
			if (CheckDisplaySizesTimer != null)
			{
				CheckDisplaySizesTimer.Stop();
			}

			if (HasConnectedDevices == true)
			{
				Logger.I(TAG, "[UX] [CLOSE] Connections still active.  Closing connections");
				CloseAllConnections();
				Logger.I(TAG, "[UX] [CLOSE] Connections closed");
				// Gives the clients a second to receive the disconnects before NativeStop tears
				// down the server they were sent through.
				Thread.Sleep(1000);
			}

			Logger.I(TAG, "[UX] [CLOSE] Stopping server");
			ServerWrapper.NativeStop();
			Logger.I(TAG, "[UX] [CLOSE] Server stopped");

			//  Join the thread
			if (ServerThread != null)
			{
				Logger.I(TAG, "[UX] [CLOSE] Joining server thread");
				bool threadJoined = false;
				try
				{
					// The wait is bounded by DEVICERECONNECTGRACEPERIOD, so a server thread that
					// never exits cannot stall shutdown; failure is only logged.
					threadJoined = ServerThread.Join(DEVICERECONNECTGRACEPERIOD);
				}
				catch (Exception)
				{
					threadJoined = false;
				}

				if (threadJoined == true)
				{
					Logger.I(TAG, "[UX] [CLOSE] Server thread joined");
				}
				else
				{
					Logger.E(TAG, "[UX] [CLOSE] Failed to join server thread");
				}
				ServerThread = null;
			}

			//  Destroy the server object
			try
			{
				Logger.I(TAG, "[UX] [CLOSE] Destroying server");
				ServerWrapper.NativeDestroy();
				Logger.I(TAG, "[UX] [CLOSE] Server destroyed");
			}
			catch (Exception e)
			{
				Logger.I(TAG, "[UX] [CLOSE] Unable to destroy server.  Exception: " + e.ToString());
			}

			try
			{
				Close();
			}
			catch (Exception)
			{
			}
			// Close() only shuts down this window; this call ends the whole application even if
			// other windows would keep it alive.
			ForceAppShutdown();
		}

		private int ComparePreCacheStatus(Dictionary<string, int> lhs, Dictionary<string, int> rhs)
		{
			return lhs["id"].CompareTo(rhs["id"]);
		}

		private void CreateOrUpdateDeviceWindow(Device device)
		{
			if ((device.DeviceState == Device.DeviceStates.Mirroring) || (device.DeviceState == Device.DeviceStates.StreamingVideo))
			{
				// Input-only devices are never given a window.
				if (device.ClientConnectionDeviceType == RFServerWrapper.RFWinClientDeviceTypes.RFWinClientDeviceTypeInputDevice) return;

				Boolean createNewWindow = false;
				if (DeviceWindow.OpenDeviceWindows == null)
				{
					createNewWindow = true;
				}
				else
				{
					if (DeviceWindow.OpenDeviceWindows.ContainsKey(device.ClientIndex) == false)
					{
						createNewWindow = true;
					}
				}

				DeviceWindow deviceWindow = null;
				if (createNewWindow == true)
				{
					deviceWindow = new DeviceWindow(device);
					deviceWindow.Closed += new EventHandler(DeviceWindow_Closed);

					// Windows that must wait for a pixel buffer are created but left hidden until
					// a mirroring or video frame exists. A later call shows them through the
					// IsLoaded branch below.
					if (device.WindowShouldWaitForPixelBuffer == true)
					{
                        if ((device.ClientHasMirroringPixelBuffer == true) || (device.ClientHasVideoPixelBuffer == true))
                        {
							deviceWindow.Show();
                            deviceWindow.FadeIn();
						}
					}
					else
					{
						deviceWindow.Show();
						if (App.UseClassicRenderer == true)
						{
							if (device.DeviceState == Device.DeviceStates.Mirroring)
							{
								RendererMirroringRequestRender(device.Client);
							}
							else
							{
								RendererVideoRequestRender(device.Client);
							}
						}

						deviceWindow.FadeIn();
					}
				}
				else
				{
					deviceWindow = DeviceWindow.OpenDeviceWindows[device.ClientIndex];

					if (deviceWindow.SelectedOrientation != device.ClientOrientation)
					{
						deviceWindow.SetOrientation(device.ClientOrientation);
					}

					if ((deviceWindow.IsLoaded == false) && (device.WindowShouldWaitForPixelBuffer == true) && (device.ClientIsVisible == true))
					{
						if ((device.ClientHasMirroringPixelBuffer == true) || (device.ClientHasVideoPixelBuffer == true))
						{
							deviceWindow.Show();
							deviceWindow.FadeIn();
						}
					}
					else
					{
						if (App.UseClassicRenderer == true)
						{
							if (device.DeviceState == Device.DeviceStates.Mirroring)
							{
								RendererMirroringRequestRender(device.Client);
							}
							else
							{
								RendererVideoRequestRender(device.Client);
							}
						}
					}
					deviceWindow.SetBounds();
				}

                UpdateDimmer();

				// Fullscreen is reapplied after the new window has been shown, so the connection
				// window's fullscreen mode still covers it.
				if ((DittoMainWindowInstance != null) && (DittoMainWindowInstance.GetDittoConnectionWindowIsFullscreen() == true))
				{
					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
					{
						SetFullScreen(true);
					}));
				}
			}
		}

		private void CreateMainContextMenu()
		{
			MainContextMenu = new ContextMenu();
			if (ReflectorConfigSettings.ShowDebugMenuOptions == true)
			{
				Logger.I(TAG, "Showing debug menu options");
				MenuItem clearPairingMenuItem = new MenuItem();
				clearPairingMenuItem.Header = "Clear Pairing";
				clearPairingMenuItem.Click += new RoutedEventHandler(ClearPairing_Click);
				MainContextMenu.Items.Add(clearPairingMenuItem);
				MenuItem checkProcessesMenuItem = new MenuItem();
				checkProcessesMenuItem.Header = "Check Processes";
				checkProcessesMenuItem.Click += new RoutedEventHandler(CheckProcesses_Click);
				MainContextMenu.Items.Add(checkProcessesMenuItem);
				MainContextMenu.Items.Add(new Separator());
			}

			if (DittoMainWindowInstance != null)
			{
				if (DittoMainWindowInstance.IsFullscreen == true)
				{
					MenuItem fullscreenExitMenuItem = new MenuItem();
					fullscreenExitMenuItem.Header = "Exit Fullscreen";
					fullscreenExitMenuItem.Click += new RoutedEventHandler(ExitFullscreenMenuItem_Click);
					MainContextMenu.Items.Add(fullscreenExitMenuItem);
				}
				else
				{
					MenuItem fullscreenMenuItem = new MenuItem();
					fullscreenMenuItem.Header = "Enter Fullscreen";
					fullscreenMenuItem.Click += new RoutedEventHandler(EnterFullscreenMenuItem_Click);
					MainContextMenu.Items.Add(fullscreenMenuItem);
				}
				MainContextMenu.Items.Add(new Separator());
			}

			MenuItem checkForUpdatesMenuItem = new MenuItem();
			checkForUpdatesMenuItem.Header = Reflector.Properties.Resources.CheckForUpdates + "...";
			checkForUpdatesMenuItem.Click += new RoutedEventHandler(CheckForUpdatesMenuItem_Click);
			MainContextMenu.Items.Add(checkForUpdatesMenuItem);

			MenuItem aboutMenuItem = new MenuItem();
			aboutMenuItem.Header = Reflector.Properties.Resources.AboutReflector.Replace("%@", "Ditto Receiver") + "...";
			aboutMenuItem.Click += new RoutedEventHandler(AboutMenuItem_Click);
			MainContextMenu.Items.Add(aboutMenuItem);

			MenuItem helpMenuItem = new MenuItem();
			helpMenuItem.Header = Reflector.Properties.Resources.HelpAndSupport;
			helpMenuItem.Click += new RoutedEventHandler(HelpMenuItem_Click);
			MainContextMenu.Items.Add(helpMenuItem);

			MainContextMenu.Items.Add(new Separator());

			//  Exit
			MenuItem exitMenuItem = new MenuItem();
			exitMenuItem.Header = Reflector.Properties.Resources.QuitReflector.Replace("%@", "Ditto Receiver");
			exitMenuItem.Click += new RoutedEventHandler(ExitMenuItem_Click);
			MainContextMenu.Items.Add(exitMenuItem);

			SettingsButton.ContextMenu = MainContextMenu;
		}

		private void DoDebugStuff()
		{
		}

		private void FinalizeStartup()
		{
			SettingsDidChange(false);
			UpdateQuickConnectCode();

            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
            {
                // Deferred to Background priority so the taskbar button is added only when no
                // parent window claimed this one during startup.
                if (ParentWindow == null)
                {
                    ShowInTaskbar = true;
                }
            }));

			NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);

			//  Turn on decoded frame debug logging
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
			{
				if (ReflectorConfigSettings.EnableDecodedFrameLogging == true)
				{
					Logger.V(TAG, "[UX] Enabling decoded frame logging");
					ServerWrapper.SetEnableDecodedFrameLogging(true);
				}
			}));
		}

		/// <summary>
		/// When updateRendererContext is set, the full update is scheduled after 3 s
		/// (includeInitialDelay) or 1 s and is followed by the refresh cycle. Otherwise only the
		/// four-step refresh cycle runs.
		/// </summary>
		public void FixRenderers(Boolean updateRendererContext, Boolean includeInitialDelay)
		{
			if (App.UseClassicRenderer == false) return;
			if ((DeviceWindow.OpenDeviceWindows == null) || (DeviceWindow.OpenDeviceWindows.Count < 1)) return;

			Logger.V(TAG, "Fixing renderers");
		
			if (updateRendererContext == true)
			{
				if (includeInitialDelay == true)
				{
					UpdateRenderersTimer.Interval = new TimeSpan(0, 0, 3);
				}
				else
				{
					UpdateRenderersTimer.Interval = new TimeSpan(0, 0, 1);
				}
				UpdateRenderersTimer.Start();
			}
			else
			{
				RefreshRenderersCount = 0;
				RefreshRenderersTimer.Start();
			}
		}

		private void ForceAppShutdown()
		{
			try
			{
				Application.Current.Shutdown();
			}
			catch
			{
			}
		}

		public string GetIPAddress()
		{
			string address = "?";
			var ipHostInfo = Dns.GetHostEntry(Dns.GetHostName());
			foreach (var ipAddress in ipHostInfo.AddressList)
			{
				// When several IPv4 addresses exist, the last one in the list is returned. "?"
				// means none was found.
				if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
				{
					address = ipAddress.ToString();
				}
			}
			return address;
		}

		static private string GetLocalDeviceID()
		{
			string localDeviceID = SquirrelsProgramData.GetStoredValueForKey("LocalDeviceID", true);
			// The order is: the stored id, then the environment's device id, then a generated
			// "GENERATED-" GUID. The result is stored again every time, so the id stays stable
			// across runs.
			if (String.IsNullOrWhiteSpace(localDeviceID) == true)
			{
				localDeviceID = SquirrelsWindowsEnvironment.GetDeviceId();
				Logger.V(TAG, "[UX] Retrieved local device ID: " + ((String.IsNullOrWhiteSpace(localDeviceID) == true) ? "[null]" : localDeviceID));
			}
			else
			{
				Logger.V(TAG, "[UX] Retrieved saved local device ID: " + ((String.IsNullOrWhiteSpace(localDeviceID) == true) ? "[null]" : localDeviceID));
			}

			if (String.IsNullOrWhiteSpace(localDeviceID) == true)
			{
				localDeviceID = "GENERATED-" + Guid.NewGuid().ToString();
				Logger.V(TAG, "[UX] Generated device ID: " + localDeviceID);
			}

			SquirrelsProgramData.StoreValueForKey("LocalDeviceID", localDeviceID, true);
			return localDeviceID;
		}

		private void HideMenu()
		{
			HideMenu(false);
		}

		private void HideMenu(bool forceHide)
		{
			if (forceHide == false)
			{
				// Without forceHide, an already hidden window is left alone. The "hide" is really
				// a minimize, and the showing flag is cleared only if that succeeds.
				if (this.Visibility == Visibility.Hidden) return;
			}
			Logger.I(TAG, "[UX] [MNWND] Hiding main window");
			try
			{
				WindowState = WindowState.Minimized;
			}
			catch (Exception ex)
			{
				Logger.E(TAG, "[UX] [MNWND] ERROR: Unable to minimize main widnow.  Exception: " + ex.Message);
				return;
			}
			IsWindowShowing = false;
		}

		private void LogMachineSpecs()
		{
			string memoryValue = SquirrelsWindowsEnvironment.Memory.ToString();
			string systemModel = SquirrelsWindowsEnvironment.SystemManufacturer + " " + SquirrelsWindowsEnvironment.SystemModel;
			string cpuCores = SquirrelsWindowsEnvironment.NumberOfProcessorCores.ToString();
			string cpuFreq = SquirrelsWindowsEnvironment.CpuSpeed.ToString();
			bool is64bitOs = SquirrelsWindowsEnvironment.Is64BitOs;
			string cpuType = SquirrelsWindowsEnvironment.CpuType.ToString();

			Logger.I(TAG, "[UX] [SPECS] CPU Type:    " + ((String.IsNullOrEmpty(cpuType) == true) ? "[null]" : cpuType));
			Logger.I(TAG, "[UX] [SPECS] CPU Freq:    " + ((String.IsNullOrEmpty(cpuFreq) == true) ? "[null]" : cpuFreq));
			Logger.I(TAG, "[UX] [SPECS] CPU Cores:   " + ((String.IsNullOrEmpty(cpuCores) == true) ? "[null]" : cpuCores));
			Logger.I(TAG, "[UX] [SPECS] Memory:      " + ((String.IsNullOrEmpty(memoryValue) == true) ? "[null]" : memoryValue));
			Logger.I(TAG, "[UX] [SPECS] Model:       " + ((String.IsNullOrEmpty(systemModel) == true) ? "[null]" : systemModel));
		}

		private void OpenSquirrelsSite()
		{
			Process.Start("http://www.vendor.example/");
		}

		private void PauseVideoForDevice(Device device)
		{
			ServerWrapper.PauseVideoForClient(device.ClientIndex);
		}

		private void PlayVideoForDevice(Device device)
		{
			ServerWrapper.PlayVideoForClient(device.ClientIndex);
		}

		private void ReapplyWindowContext()
		{
			Activate();
			Topmost = true;
		}

		public void RedisplayDeviceWindows()
		{
			if ((DeviceWindow.OpenDeviceWindows != null) && (DeviceWindow.OpenDeviceWindows.Count > 0))
			{
				foreach (DeviceWindow window in DeviceWindow.OpenDeviceWindows.Values)
				{
					if (window.Device.ClientIsVisible == true)
					{
						if ((DittoMainWindowInstance != null) && (DittoMainWindowInstance.GetDittoConnectionWindowIsFullscreen() == true))
						{
							window.Topmost = true;
							window.Show();
							window.FadeIn();
							window.Activate();
						}
						else
						{
							window.Topmost = GetAlwaysOnTop();
						}
					}
				}
			}

			DittoMirroringConnectionInfoWindow.ReapplyTopmostOnDittoMirroringConnectionInfoWindows(false);
		}

		private void RefreshConnectedDevicesList()
		{
			// The guard skips re-entrant refreshes; it also leaves the list as it was once no
			// devices are connected.
			if ((IsCurrentlyRefreshingConnectedDevicesList == true) || (HasConnectedDevices == false)) return;
			IsCurrentlyRefreshingConnectedDevicesList = true;
			ObservableCollection<Device> items = new ObservableCollection<Device>();
			foreach (Device device in ConnectedDevices.Values)
			{
				items.Add(device);
			}
			ConnectedDeviceListBox.ItemsSource = items;
			IsCurrentlyRefreshingConnectedDevicesList = false;
		}
		private void RefreshDittoMainWindowAirPlayStatus()
		{
			UiThreadDispatcher.Invoke(new System.Action(() =>
			{
				if (DittoMainWindowInstance == null) return;

				Boolean enableAirPlayIfPossible = true;
				// AirPlay stays off if either the user setting or the config setting disables it.
				if (ReflectorSettings.DisableAirPlay == true) enableAirPlayIfPossible = false;
				if (ReflectorConfigSettings.DisableAirPlay == true) enableAirPlayIfPossible = false;
				SetDittoMainWindowAirPlayStatus(enableAirPlayIfPossible);
			}));
		}

		private void RefreshDittoMainWindowBackgroundColor()
        {
			UiThreadDispatcher.Invoke(new System.Action(() =>
			{
				if (DittoMainWindowInstance == null) return;
				string brandingColor = ServerWrapper.GetDittoBrandingBackgroundColor();
				SetDittoMainWindowBackgroundColor(brandingColor);
			}));
        }
	}
}
