using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using ffme.win;
using Squirrels;
using SquirrelsWPFControls;
using SquirrelsWPFObjects;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;

namespace Reflector
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, RFServerWrapper.IRFServerWrapperCallback
	{
		#region methods

		private void RefreshDittoMainWindowFullscreenBackgroundImage()
		{
			UiThreadDispatcher.Invoke
			(
				() =>
				{
					if (DittoMainWindowInstance == null)
					{
						return;
					}

					string backgroundImageUrl = ServerWrapper.GetDittoBrandingBackgroundImageUrl();
					if (string.IsNullOrWhiteSpace(backgroundImageUrl) == true)
					{
						return;
					}

					ImageSource backgroundImage = SquirrelsImageTools.GetImageFromUrl(backgroundImageUrl);
					SetDittoMainWindowFullscreenBackgroundImage(backgroundImage);
				}
			);
		}


		/// <summary>
		/// A null custom domain falls back to the friendly connect URL; SetDittoMainWindowCustomURL
		/// applies the same fallback to an empty one.
		/// </summary>
		private void RefreshDittoMainWindowCustomUrl()
		{
			UiThreadDispatcher.Invoke
			(
				() =>
				{
					if (DittoMainWindowInstance == null)
					{
						return;
					}

					if (ServerWrapper.GetDittoBrandingCustomDomainUrl() == null)
					{
						SetDittoMainWindowCustomURL(GetDittoConnectServerFriendlyURL());
						return;
					}

					SetDittoMainWindowCustomURL(ServerWrapper.GetDittoBrandingCustomDomainUrl());
				}
			);
		}


		private void RefreshDittoMainWindowDittoBottomLeftLogoVisibility()
		{
			UiThreadDispatcher.Invoke
			(
				() =>
				{
					if(DittoMainWindowInstance == null)
					{
						return;
					}

					// The bottom-left logo is shown only when a branding logo URL exists, even if
					// that URL is empty.
					if (ServerWrapper.GetDittoBrandingLogoImageUrl() == null)
					{
						SetDittoMainWindowBottomLeftLogoVisibility(false);
						return;
					}

					SetDittoMainWindowBottomLeftLogoVisibility(true);
					return;
				}
			);
		}


		private void RefreshDittoMainWindowLogoImage()
		{
			UiThreadDispatcher.Invoke
			(
				() =>
				{
					if (DittoMainWindowInstance == null)
					{
						return;
					}

					string logoImageUrl = ServerWrapper.GetDittoBrandingLogoImageUrl();
					if (string.IsNullOrWhiteSpace(logoImageUrl) == true)
					{
						return;
					}

					ImageSource logoImage = SquirrelsImageTools.GetImageFromUrl(logoImageUrl);
					// A URL that fails to load leaves the current logo unchanged.
					if (logoImage == null)
					{
						return;
					}

					SetDittoMainWindowLogoImage(logoImage, false);
				}
			);
		}

		
		private void RefreshDittoMainWindowTextColor()
		{
			UiThreadDispatcher.Invoke
			(
				() =>
				{
					if (DittoMainWindowInstance == null)
					{
						return;
					}

					SetDittoMainWindowTextColor(ServerWrapper.GetDittoBrandingTextColor());
				}
			);
		}


		private void RefreshDittoMainWindowGoogleCastStatus()
		{
			UiThreadDispatcher.Invoke
			(
				() =>
				{
					if (DittoMainWindowInstance == null)
					{
						return;
					}

					// Google Cast shows as enabled unless either the user setting or the config
					// file disables it.
					bool isGoogleCastEnabled = true;
					if (ReflectorSettings.DisableChromecast == true)
					{
						isGoogleCastEnabled = false;
					}

					if (ReflectorConfigSettings.DisableGoogleCast == true)
					{
						isGoogleCastEnabled = false;
					}

					SetDittoMainWindowGoogleCastStatus(isGoogleCastEnabled);
				}
			);
		}


		private void RefreshDittoMainWindowIsAlwaysOnTop()
		{
			UiThreadDispatcher.Invoke
			(
				() =>
				{
					if (DittoMainWindowInstance == null)
					{
						return;
					}

					DittoMainWindowInstance.Topmost = GetAlwaysOnTop();
				}
			);
		}


		private void RefreshDittoMainWindowIsFullscreen()
		{
			if (DittoMainWindowInstance == null)
			{
				return;
			}

			UiThreadDispatcher.Invoke
			(
				() =>
				{
				}
			);
		}


		private void RefreshDittoMainWindowIsMirroringEnabled()
		{
			UiThreadDispatcher.Invoke
			(
				() =>
				{
					if (DittoMainWindowInstance == null)
					{
						return;
					}

					SetDittoMainWindowIsMirroringEnabled(MainWindowInstance.IsDittoAbleToMirror);
				}
			);
		}


		private void RefreshDittoMainWindowOrganizationName()
		{
			UiThreadDispatcher.Invoke
			(
				() =>
				{
					if (DittoMainWindowInstance == null)
					{
						return;
					}

					SetDittoMainWindowOrganizationName(ServerWrapper.GetDittoOrganizationName());
				}
			);
		}


		private void RefreshDittoMainWindowRoomCode()
		{
			UiThreadDispatcher.Invoke
			(
				() =>
				{
					if (DittoMainWindowInstance == null)
					{
						return;
					}

					SetDittoMainWindowRoomCode(ServerWrapper.GetDittoRoomCode());
				}
			);
		}


		private void RefreshDittoMainWindowRoomName()
		{
			UiThreadDispatcher.Invoke
			(
				() =>
				{
					if (DittoMainWindowInstance == null)
					{
						return;
					}
					
					SetDittoMainWindowRoomName(ServerWrapper.GetDittoRoomName());
				}
			);
		}


		/// <summary>
		/// Connection-info windows exist only while fullscreen is open and the option is on; every
		/// other combination closes them. An empty custom domain falls back to the friendly connect
		/// URL.
		/// </summary>
		private void RefreshDittoMirroringConnectionInfoWindows()
		{
			if (IsFullScreenOpen == true)
			{
				if (DittoShowConnectionInfo == true)
				{
					string customUrl = ServerWrapper.GetDittoBrandingCustomDomainUrl();
					if (string.IsNullOrWhiteSpace(customUrl) == true)
					{
						customUrl = GetDittoConnectServerFriendlyURL();
					}

					DittoMirroringConnectionInfoWindow.ShowDittoMirroringConnectionInfoWindows
					(
						customUrl,
						ServerWrapper.GetDittoRoomCode(),
						DittoConnectionInfoPosition
					);
				}
				else
				{
					DittoMirroringConnectionInfoWindow.CloseDittoMirroringConnectionInfoWindows();
				}
			}
			else
			{
				DittoMirroringConnectionInfoWindow.CloseDittoMirroringConnectionInfoWindows();
			}
		}


		/// <summary>
		/// Starts the rf-server thread only when paired and able to mirror; otherwise stops and
		/// joins any running thread. A new thread is created on each ready call without checking
		/// ServerThread, so callers rely on the state setters below returning early when nothing
		/// changed.
		/// </summary>
		private void RefreshDittoBrodcastAndMirroringEnabledState()
		{
			Logger.I(TAG, "[UX] [DT] [PAIR] [MIRROR] [SIGNAGE] Refreshing broadcast and mirroring state");
			Logger.V(TAG, "[UX] [DT] [PAIR] [MIRROR] [SIGNAGE] Paired:                  " + IsDittoPaired.ToString());
			Logger.V(TAG, "[UX] [DT] [PAIR] [MIRROR] [SIGNAGE] Mirroring Enabled:       " + IsDittoAbleToMirror.ToString());
			Logger.V(TAG, "[UX] [DT] [PAIR] [MIRROR] [SIGNAGE] Signage Enabled:         " + DittoSignageEnabled.ToString());
			Logger.V(TAG, "[UX] [DT] [PAIR] [MIRROR] [SIGNAGE] Showing Signage:         " + ((DittoMainWindowInstance == null) ? "[null]" : DittoMainWindowInstance.ShowingSignage.ToString()));
			
			bool isReadyToStart = false;
			if (IsDittoPaired == true)
			{
				if (IsDittoAbleToMirror == true)
				{
					isReadyToStart = true;
				}
			}

			if (isReadyToStart == true)
			{
				Logger.V(TAG, "[UX] [DT] [PAIR] [MIRROR] [SIGNAGE] Creating/starting rf-server thread");
				ServerThread = new Thread(new ThreadStart(StartupServerThread));
				ServerThread.Start();
				// Blocks the calling thread for one second after starting the server thread.
				Thread.Sleep(TimeSpan.FromSeconds(1));
			}
			else
			{
				// Nothing to stop if the server was never started, e.g. when unpairing before
				// mirroring was ever allowed.
				if(ServerThread == null)
				{
					Logger.I(TAG, "[UX] [DT] [PAIR] [MIRROR] [SIGNAGE] RF-server thread not spun up yet, not stopping");
					return;
				}

				Logger.V(TAG, "[UX] [DT] [PAIR] [MIRROR] [SIGNAGE] Stopping rf-server");
				// NativeStop must come before Join, otherwise Join waits for a server loop that is
				// still running.
				ServerWrapper.NativeStop();
				ServerThread.Join();
				ServerThread = null;
			}
		}


		private void RefreshDittoPairingWindowIsAlwaysOnTop()
		{
			UiThreadDispatcher.Invoke
			(
				() =>
				{
					if (DittoPairingWindowInstance == null)
					{
						return;
					}

					DittoPairingWindowInstance.Topmost = GetAlwaysOnTop();
				}
			);
		}


		/// <summary>
		/// Queued at Background priority so it runs after pending layout and input work; exceptions
		/// are logged and swallowed so one bad window does not stop the dispatcher.
		/// </summary>
		private void RefreshRenderers()
		{
			Application.Current.Dispatcher.BeginInvoke
			(
				DispatcherPriority.Background, 
				new Action
				(
					() =>
					{
						try
						{
							foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values)
							{
								// Video streams and mirroring streams keep separate back buffers;
								// the classic renderer also needs an explicit refresh after the
								// points are reset.
								if (deviceWindow.StreamingState == RFServerWrapper.RFServerWrapperCurrentlyStreaming.Video)
								{
									if (App.UseClassicRenderer == true)
									{
										deviceWindow.SetVideoBackBufferPoints(true);
										deviceWindow.RefreshVideoBackBuffer();
									}
									else
									{
										deviceWindow.SetVideoBackBufferPoints();
									}
								}
								else
								{
									if (App.UseClassicRenderer == true)
									{
										deviceWindow.SetMirroringBackBufferPoints(true);
										deviceWindow.RefreshMirroringBackBuffer();
									}
									else
									{
										deviceWindow.SetMirroringBackBufferPoints();
									}
								}
							}
						}
						catch (Exception e)
						{
							Logger.I(TAG, "Exception refreshing renderers: " + e.Message);
						}
					}
				)
			);
		}


		/// <summary>
		/// Calls into the system only when the tracked SleepDisabled state differs from the
		/// request, so repeated calls are cheap and never stack.
		/// </summary>
		private void RefreshSleepState(bool shouldDisable)
		{
			Logger.V(TAG, "[UX] Checking sleep state. Intend to disable? " + shouldDisable.ToString());
			if (shouldDisable == true)
			{
				if (SquirrelsWindowsSystemFunctions.SleepDisabled == true)
				{
					Logger.V(TAG, "[UX] Sleep already disabled.");
					return;
				}

				Logger.I(TAG, "[UX] Disabling sleep");
				SquirrelsWindowsSystemFunctions.DisableSleep();
			}
			else
			{
				if (SquirrelsWindowsSystemFunctions.SleepDisabled == true)
				{
					Logger.I(TAG, "[UX] Re-enabling sleep");
					SquirrelsWindowsSystemFunctions.EnableSleep();
				}
				else
				{
					Logger.V(TAG, "[UX] Sleep not disabled. No need to enable.");
				}
			}
		}


		/// <summary>
		/// Returns false only when showing was requested but the room display window is still
		/// fullscreen; hiding an already hidden taskbar returns true without calling the shell
		/// again. A null result from GetIsTaskbarHidden falls through and hides it.
		/// </summary>
		private bool RefreshTasbkarState(bool show)
		{
			// If we want to hide it, but it's already hidden, don't need to
			//  do that again.
			if (show == false)
			{
				bool? isTaskbarHidden = SquirrelsWindowsEnvironment.GetIsTaskbarHidden();
				if (isTaskbarHidden == true)
				{
					return true;
				}
			}

			// If we want to show it, but Ditto's fullscreen window is open,
			//  don't show it yet (manually close fullscreen window first)
			if( (show == true) && (DittoMainWindowInstance != null) )
			{
				if (DittoMainWindowInstance.IsFullscreen == true)
				{
					Logger.W(TAG, "[UX] [MNWND] [TASKBAR] Ditto main window is still fullscreen, cannot show taskbar");
					return false;
				}
			}

			SquirrelsWindowsEnvironment.ShowTaskbar(show);
			return true;
		}


		/// <summary>
		/// Stop then Start restarts the two-second interval, so a burst of calls leads to one
		/// restart two seconds after the last call.
		/// </summary>
		private void RestartBroadcast()
		{
			// wait some time
			RestartBroadcastTimer.Stop();
			RestartBroadcastTimer.Start();
		}


		/// <summary>
		/// The new process is launched before this one closes, so both run briefly at the same
		/// time.
		/// </summary>
		private void RestartReflector()
		{
			Process.Start(System.Windows.Application.ResourceAssembly.Location);
			CloseReflector();
		}


		private void SeekVideoForDevice(Device device, double time)
		{
			ServerWrapper.SeekVideoForClient(time, device.ClientIndex);
		}


		private void SetAirPlayPassword(string password)
		{
			if (string.IsNullOrEmpty(password))
			{
				return;
			}

			ServerWrapper.SetAirPlayPassword(password);
		}


		private void SetAirPlaySecurityMode(RFServerWrapper.RFServerWrapperAirPlaySecurityMode rfSecurityMode)
		{
			Logger.I(TAG, "[UX] [SETTINGS] Setting airplay security mode: " + rfSecurityMode.ToString().Replace("RFServerWrapperAirPlaySecurityMode", ""));
			ServerWrapper.SetAirPlaySecurityMode(rfSecurityMode);
		}


		/// <summary>
		/// A blank name falls back to the machine name, both for the server and for the header.
		/// </summary>
		private void SetBroadcastName(string broadcastName, bool usingSystemName)
		{
			Logger.I(TAG, "[UX] Setting broadcast name: " + ((broadcastName == null) ? "[null]" : broadcastName) + ", using system name: " + usingSystemName.ToString());
			ServerWrapper.usingSystemName = usingSystemName;

			if (string.IsNullOrWhiteSpace(broadcastName))
			{
				broadcastName = Environment.MachineName;
			}

			ServerWrapper.SetBroadcastName(broadcastName);
			HeaderText.Text = broadcastName;
		}


		/// <summary>
		/// Null is sent as port 0.
		/// </summary>
		private void SetCustomBaseAudioPort(int? port)
		{
			if (port.HasValue)
			{
				ServerWrapper.SetCustomBaseAudioPort(port.Value);
			}
			else
			{
				ServerWrapper.SetCustomBaseAudioPort(0);
			}
		}


		private void SetDefaultResolution(RFServerWrapper.RFServerWrapperOptimizeMode rfServerOptimizeMode)
		{
			ServerWrapper.SetOptimizeMode(rfServerOptimizeMode);
		}


		/// <summary>
		/// Only a NotConnected device is promoted; other states are kept. The client index is added
		/// once, so a repeat call does not throw on a duplicate key.
		/// </summary>
		private void SetDeviceIsFullyConnected(Device device)
		{
			Logger.I(TAG, "[UX] Device " + (String.IsNullOrEmpty(device.Name) ? "[null]" : device.Name) + " is fully connected.");
			if (device.DeviceState == Device.DeviceStates.NotConnected)
			{
				device.DeviceState = Device.DeviceStates.FullyConnected;
			}

			if ((ConnectedDevices != null) && (ConnectedDevices.ContainsKey(device.ClientIndex) == false))
			{
				ConnectedDevices.Add(device.ClientIndex, device);
			}

			RefreshConnectedDevicesList();
			if(DittoMainWindowInstance != null)
			{
				DittoMainWindowInstance.RefreshSignageAsync();
			}
		}


		private void SetDeviceStartupVisibility(Device device, RFServerWrapper.RFServerWrapperDeviceStartupVisibility rfServerWrapperDeviceStartupVisibility, bool shouldNotifyServer)
		{
			if (shouldNotifyServer)
			{
				ServerWrapper.SetDeviceStartupVisibility(device.ClientIndex, rfServerWrapperDeviceStartupVisibility);
			}
		}


		private void SetDeviceStartupVisibilityMode(RFServerWrapper.RFServerWrapperDeviceStartupVisibility rfServerWrapperDeviceStartupVisibility)
		{
			ServerWrapper.SetDeviceStartupVisibilityMode(rfServerWrapperDeviceStartupVisibility);
		}


		/// <summary>
		/// DisableNonSSPMirroring and the config file can only force the protocol off; the user
		/// setting cannot turn it back on against them. The same rule applies to Chromecast and
		/// Miracast below.
		/// </summary>
		private void SetDisableAirPlay(bool disable)
		{
			if (DisableNonSSPMirroring)
			{
				disable = true;
			}

			if (ReflectorConfigSettings.DisableAirPlay == true)
			{
				disable = true;
			}

			ServerWrapper.SetDisableAirPlay(disable);
		}


		private void SetDisableChromecast(bool disable)
		{
			if (DisableNonSSPMirroring)
			{
				disable = true;
			}

			if (ReflectorConfigSettings.DisableGoogleCast == true)
			{
				disable = true;
			}

			ServerWrapper.SetDisableChromecast(disable);
		}


		private void SetDisableMiracast(bool disable)
		{
			if (DisableNonSSPMirroring)
			{
				disable = true;
			}

			if (ReflectorConfigSettings.DisableMiracast == true)
			{
				disable = true;
			}

			ServerWrapper.SetDisableMiracast(disable);
		}


		private void SetDisableSSP(bool disable)
		{
			ServerWrapper.SetDisableSSP(disable);
		}


		private void SetDittoMainWindowAirPlayStatus(bool isEnabled)
		{
			if (DittoMainWindowInstance == null)
			{
				return;
			}

			DittoMainWindowInstance.SetAirPlayEnabled(isEnabled);
		}


		/// <summary>
		/// Empty input falls back to "#1BCFC9" and a missing "#" is added, so "1BCFC9" and
		/// "#1BCFC9" parse the same. Any other invalid text makes ConvertFromString throw.
		/// </summary>
		private void SetDittoMainWindowBackgroundColor(string backgroundColor)
		{
			if (DittoMainWindowInstance == null)
			{
				return;
			}

			if(string.IsNullOrWhiteSpace(backgroundColor) == true)
			{
				backgroundColor = "#1BCFC9";
			}

			if(backgroundColor.Substring(0, 1) != "#")
			{
				backgroundColor = ("#" + backgroundColor);
			}

			System.Windows.Media.Color localBackgroundColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(backgroundColor);
			DittoMainWindowInstance.SetBackgroundColor(localBackgroundColor);
		}


		private void SetDittoMainWindowFullscreenBackgroundImage(ImageSource backgroundImage)
		{
			if (DittoMainWindowInstance == null)
			{
				return;
			}
			
			DittoMainWindowInstance.SetFullscreenBackgroundImage(backgroundImage);
		}


		private void SetDittoMainWindowCustomURL(string customURL)
		{
			if (DittoMainWindowInstance == null)
			{
				return;
			}

			if (String.IsNullOrWhiteSpace(customURL))
			{
				customURL = GetDittoConnectServerFriendlyURL();
			}

			DittoMainWindowInstance.SetCustomURL(customURL);
		}


		internal bool SetDittoMainWindowFullscreenMode(bool setFullscreen)
		{
			if (DittoMainWindowInstance == null)
			{
				return false;
			}

			return DittoMainWindowInstance.SetWindowFullscreenMode(setFullscreen);
		}


		private void SetDittoMainWindowGoogleCastStatus(bool isEnabled)
		{
			if(DittoMainWindowInstance == null)
			{
				return;
			}

			DittoMainWindowInstance.SetGoogleCastEnabled(isEnabled);
		}


		/// <summary>
		/// A default logo clears the signage logo so only custom branding appears on signage.
		/// </summary>
		private void SetDittoMainWindowLogoImage(ImageSource logoImage, bool isDefaultLogo)
		{
			if ((DittoMainWindowInstance == null) || (logoImage == null))
			{
				return;
			}

			DittoMainWindowInstance.SetLogoImage(logoImage);
			if (isDefaultLogo == true)
			{
				DittoMainWindowInstance.SetSignageLogoImage(null);
			}
			else
			{
				DittoMainWindowInstance.SetSignageLogoImage(logoImage);
			}
		}


		private void SetDittoMainWindowBottomLeftLogoVisibility(bool isVisible)
		{
			if(DittoMainWindowInstance == null)
			{
				return;
			}

			DittoMainWindowInstance.SetBottomLeftLogoVisiblity(isVisible);
		}


		private void SetDittoMainWindowIsMirroringEnabled(bool isMirroringEnabled)
		{
			if (DittoMainWindowInstance == null)
			{
				return;
			}

			DittoMainWindowInstance.SetMirroringEnabled(isMirroringEnabled);
		}


		private void SetDittoMainWindowOrganizationName(string organizationName)
		{
			if (DittoMainWindowInstance == null)
			{
				return;
			}

			DittoMainWindowInstance.SetOrganizationName(organizationName);
		}


		private void SetDittoMainWindowRoomCode(string roomCode)
		{
			if (DittoMainWindowInstance == null)
			{
				return;
			}

			DittoMainWindowInstance.SetRoomCode(roomCode);
		}


		private void SetDittoMainWindowRoomName(string roomName)
		{
			if (DittoMainWindowInstance == null)
			{
				return;
			}

			DittoMainWindowInstance.SetRoomName(roomName);
		}


		private void SetDittoMainWindowScreenDimPercent(int settingsScreenDimPercent)
		{
			if (DittoMainWindowInstance == null)
			{
				return;
			}

			DittoMainWindowInstance.SetScreenDimPercent(settingsScreenDimPercent);
		}


		/// <summary>
		/// Same normalisation as the background colour, with white as the fallback.
		/// </summary>
		private void SetDittoMainWindowTextColor(string textColor)
		{
			if (DittoMainWindowInstance == null)
			{
				return;
			}

			if(string.IsNullOrWhiteSpace(textColor) == true)
			{
				textColor = "#FFFFFF";
			}

			if(textColor.Substring(0, 1) != "#")
			{
				textColor = ("#" + textColor);
			}

			System.Windows.Media.Color localTextColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(textColor);
			DittoMainWindowInstance.SetTextColor(localTextColor);
		}


		private void SetDittoIsAbleToMirror(bool isAbleToMirror)
		{
			SetDittoIsAbleToMirror(isAbleToMirror, true);
		}


		private void SetDittoIsAbleToMirror(bool isAbleToMirror, bool refreshBroadcastAndMirroringState)
		{
			Logger.I(TAG, "[UX] [DT] [MIRROR] Ditto is able to mirror: " + isAbleToMirror.ToString() + ", " + refreshBroadcastAndMirroringState.ToString());
			// Returning early on an unchanged value keeps the broadcast refresh from starting a
			// second server thread.
			if (IsDittoAbleToMirror == isAbleToMirror)
			{
				Logger.I(TAG, "[UX] [DT] [PAIR] [MIRROR] Already in that able-to-mirror state");
				return;
			}
			
			IsDittoAbleToMirror = isAbleToMirror;
			if (refreshBroadcastAndMirroringState == true)
			{
				RefreshDittoBrodcastAndMirroringEnabledState();
			}
		}


		private void SetDittoIsPaired(bool isPaired)
		{
			Logger.I(TAG, "[UX] [DT] [PAIR] [MIRROR] Ditto is paired: " + isPaired.ToString());
			// Same guard as above: a repeated pairing notification must not start another server
			// thread.
			if (IsDittoPaired == isPaired)
			{
				Logger.I(TAG, "[UX] [DT] [PAIR] [MIRROR] Already in that pairing state");
				return;
			}

			IsDittoPaired = isPaired;
			RefreshDittoBrodcastAndMirroringEnabledState();
		}


		private void SetDittoPairingWindowRoomName(string roomName)
		{
			if (DittoPairingWindowInstance == null)
			{
				return;
			}

			DittoPairingWindowInstance.SetRoomName(roomName);
		}


		private void SetEnableReflectorRemoteBroadcast(bool enable)
		{
			ServerWrapper.SetEnableReflectorRemoteBroadcast(enable);
		}


		private void SetEnableReflectorStudentBroadcast(bool enable)
		{
			ServerWrapper.SetEnableReflectorStudentBroadcast(enable);
		}

		
		/// <summary>
		/// IsFullScreen records the request; IsFullScreenOpen changes only when leaving fullscreen
		/// or when at least one connected device is visible. With no connected devices, entering
		/// fullscreen shows just the image and leaves the open state untouched.
		/// </summary>
		internal void SetFullScreen(bool isFullScreen)
		{
			IsFullScreen = isFullScreen;

			if (IsFullScreen)
			{
				FullScreenImage.Visibility = Visibility.Visible;
			}
			else
			{
				FullScreenImage.Visibility = Visibility.Hidden;
			}

			if (IsFullScreen && !HasConnectedDevices)
			{
				return;
			}

			bool deviceFound = true;

			if (IsFullScreen)
			{
				deviceFound = false;

				foreach (Device device in ConnectedDevices.Values)
				{
					if (device.ClientIsVisible)
					{
						deviceFound = true;

						break;
					}
				}
			}

			if (deviceFound)
			{
				SetFullScreenIsOpen(IsFullScreen);
			}
		}


		/// <summary>
		/// Order matters: backgrounds open before the menu is hidden, then the taskbar, device
		/// windows, layout and connection-info windows are refreshed from the new IsFullScreenOpen
		/// value.
		/// </summary>
		private void SetFullScreenIsOpen(bool openFullScreen)
		{
			IsFullScreenOpen = openFullScreen;

			if (openFullScreen)
			{
				FullScreenBackgroundWindow.OpenFullscreenBackgrounds();
			}
			else
			{
				FullScreenBackgroundWindow.CloseFullscreenBackgrounds();
			}
			
			if (IsVisible == true)
			{
				if (IsFullScreenOpen == true)
				{
					HideMenu();
				}
			}

			// The return value is ignored, so the taskbar can stay hidden if the room display
			// window is still fullscreen.
			RefreshTasbkarState(!openFullScreen);
			RedisplayDeviceWindows();
			UpdateDeviceWindowLayout(true);
			RefreshDittoMirroringConnectionInfoWindows();
		}


		private void SetLoggingLevel(Squirrels.LogLevel logLevel)
		{
			Logger.SetLoggingLevel(logLevel);
			if (logLevel == Squirrels.LogLevel.Debug)
			{
				Logger.D(TAG, "[UX] [Settings] Logging level switched to Debug");
			}
			else if (logLevel == Squirrels.LogLevel.Verbose)
			{
				Logger.V(TAG, "[UX] [Settings] Logging level switched to Verbose");
			}
			else
			{
				Logger.I(TAG, "[UX] [Settings] Logging level switched to Production");
			}
		}


		private void SetSSPSecurityMode(RFServerWrapper.RFServerWrapperSSPSecurityMode sspSecurityMode)
		{
			Logger.I(TAG, "[UX] [SETTINGS] Setting SSP security mode: " + sspSecurityMode.ToString().Replace("RFServerWrapperSSPSecurityMode", ""));
			ServerWrapper.SetSSPSecurityMode(sspSecurityMode);
		}


		/// <summary>
		/// Only the display-size and command-line-argument timers start here; the others are
		/// created stopped and started elsewhere.
		/// </summary>
		private void SetTimers()
		{
			CheckDisplaySizesTimer = new DispatcherTimer();
			CheckDisplaySizesTimer.Interval = new TimeSpan(0, 0, 5);
			CheckDisplaySizesTimer.Tick += CheckDisplaySizesTimer_Tick;
			CheckDisplaySizesTimer.Start();

			CheckPassedCommandLineArgsTimer = new DispatcherTimer();
			CheckPassedCommandLineArgsTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
			CheckPassedCommandLineArgsTimer.Tick += CheckPassedCommandLineArgsTimer_Tick;
			CheckPassedCommandLineArgsTimer.Start();

			RefreshRenderersTimer = new DispatcherTimer();
			RefreshRenderersTimer.Interval = new TimeSpan(0, 0, 1);
			RefreshRenderersTimer.Tick += RefreshRenderersTimer_Tick;

			RestartBroadcastTimer = new DispatcherTimer();
			RestartBroadcastTimer.Interval = new TimeSpan(0, 0, 2);
			RestartBroadcastTimer.Tick += RestartBroadcastTimer_Tick;

			CloseHangTimer = new DispatcherTimer();
			CloseHangTimer.Interval = new TimeSpan(0, 0, 3);
			CloseHangTimer.Tick += CloseHangTimer_Tick;

			if (App.UseClassicRenderer == true)
			{
				UpdateRenderersTimer = new DispatcherTimer();
				UpdateRenderersTimer.Interval = new TimeSpan(0, 0, 1);
				UpdateRenderersTimer.Tick += UpdateRenderersTimer_Tick;
			}

			UpdateDeviceWindowLayoutTimer = new DispatcherTimer();
			UpdateDeviceWindowLayoutTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
			UpdateDeviceWindowLayoutTimer.Tick += UpdateDeviceWindowLayoutTimer_Tick;

			if (ReflectorConfigSettings.EnableDebugTimer == true)
			{
				Logger.I(TAG, "Enable debug timer");
				double timerInterval = ReflectorConfigSettings.DebugTimerInterval;
				// A NaN interval in config falls back to ten seconds; the seconds are converted to
				// whole milliseconds, e.g. 2.5 becomes 2500.
				if (double.IsNaN(timerInterval) == true)
				{
					timerInterval = 10.0;
				}

				DebugTimer = new DispatcherTimer();
				DebugTimer.Interval = new TimeSpan(0, 0, 0, 0, ((int)(timerInterval * 1000.0)));
				DebugTimer.Tick += DebugTimer_Tick;
				DebugTimer.Start();
			}
		}


		internal void SettingsDidChange()
		{
			SettingsDidChange(true);
		}


		/// <summary>
		/// Pushes changed settings to the server inside one BeginTransaction/EndTransaction pair.
		/// With checkForChanges false every block runs and the remote and student broadcasts are
		/// forced off. Each block clears its own *ValueChanged flags, so a second call with nothing
		/// changed only re-applies the unconditional steps at the end.
		/// </summary>
		internal void SettingsDidChange(bool checkForChanges)
		{
			// Every early exit or exception between here and EndTransaction leaves the transaction
			// open, so new steps must not return early.
			ServerWrapper.BeginTransaction();
			// Set by the always-on-top and show-client-name blocks so open device windows get
			// their Topmost and client-name option re-applied once, after all blocks have run.
			bool refreshDittoMirroringConnectionInfoWindows = false;
			if (!checkForChanges || ReflectorSettings.AirPlaySecurityModeValueChanged || ReflectorSettings.AirPlayPasswordValueChanged)
			{
				SetAirPlaySecurityMode(ReflectorSettings.AirPlaySecurityMode);

				// The password is only pushed in WithPassword mode with a non-empty value; an
				// empty password leaves the server's previous one in place.
				if (ReflectorSettings.AirPlaySecurityMode == RFServerWrapper.RFServerWrapperAirPlaySecurityMode.WithPassword && !string.IsNullOrEmpty(ReflectorSettings.AirPlayPassword))
				{
					SetAirPlayPassword(ReflectorSettings.AirPlayPassword);
				}

				ReflectorSettings.AirPlaySecurityModeValueChanged = false;
				ReflectorSettings.AirPlayPasswordValueChanged = false;
			}

			if (!checkForChanges || ReflectorSettings.AlwaysOnTopValueChanged)
			{
				ServerWrapper.SetAlwaysOnTop(ReflectorSettings.AlwaysOnTop);

				ReflectorSettings.AlwaysOnTopValueChanged = false;

				refreshDittoMirroringConnectionInfoWindows = true;
				RefreshDittoPairingWindowIsAlwaysOnTop();
				RefreshDittoMainWindowIsAlwaysOnTop();
			}

			if (!checkForChanges || ReflectorSettings.BroadcastNameValueChanged || ReflectorSettings.UseSystemNameValueChanged)
			{
				SetBroadcastName(ReflectorSettings.BroadcastName, ReflectorSettings.UseSystemName);

				ReflectorSettings.BroadcastNameValueChanged = false;
				ReflectorSettings.UseSystemNameValueChanged = false;
			}

			if (!checkForChanges || ReflectorSettings.DefaultResolutionValueChanged)
			{
				SetDefaultResolution(ReflectorSettings.DefaultResolution);

				ReflectorSettings.DefaultResolutionValueChanged = false;
			}

			if (!checkForChanges || ReflectorSettings.DisableAirPlayValueChanged)
			{
				SetDisableAirPlay(ReflectorSettings.DisableAirPlay);

				ReflectorSettings.DisableAirPlayValueChanged = false;

				RefreshDittoMainWindowAirPlayStatus();
			}

			if (!checkForChanges || ReflectorSettings.DisableChromecastValueChanged)
			{
				SetDisableChromecast(ReflectorSettings.DisableChromecast);

				ReflectorSettings.DisableChromecastValueChanged = false;

				RefreshDittoMainWindowGoogleCastStatus();
			}

			if (!checkForChanges || ReflectorSettings.DisableMiracastValueChanged)
			{
				SetDisableMiracast(ReflectorSettings.DisableMiracast);

				ReflectorSettings.DisableMiracastValueChanged = false;
			}
			
			if ((checkForChanges == false) || (ReflectorSettings.DisableSspValueChanged == true))
			{
				SetDisableSSP(ReflectorSettings.DisableSsp);

				ReflectorSettings.DisableSspValueChanged = false;
			}

			if (!checkForChanges || ReflectorSettings.DisplayFullscreenValueChanged)
			{
				ServerWrapper.SetDefaultIsFullscreen(ReflectorSettings.DisplayFullscreen);

				ReflectorSettings.DisplayFullscreenValueChanged = false;

				RefreshDittoMainWindowIsFullscreen();
			}

			if (!checkForChanges)
			{
				SetEnableReflectorRemoteBroadcast(false);
			}

			if (!checkForChanges)
			{
				SetEnableReflectorStudentBroadcast(false);
			}

			if (!checkForChanges || ReflectorSettings.LoggingLevelValueChanged)
			{
				SetLoggingLevel(ReflectorSettings.LoggingLevel);

				ReflectorSettings.LoggingLevelValueChanged = false;
			}

			if (!checkForChanges || ReflectorSettings.SSPSecurityModeValueChanged)
			{
				SetSSPSecurityMode(ReflectorSettings.SSPSecurityMode);

				ReflectorSettings.SSPSecurityModeValueChanged = false;
			}

			if (!checkForChanges || ReflectorSettings.ShowClientNameValueChanged)
			{
				ServerWrapper.SetShowClientName((int) ReflectorSettings.ShowClientName);

				ReflectorSettings.ShowClientNameValueChanged = false;

				refreshDittoMirroringConnectionInfoWindows = true;
			}

			// UseSystemName overrides any stored broadcast name with the machine name, and
			// settings are saved only when that actually changes the stored value, so repeated
			// calls do not rewrite the settings file.
			if (ReflectorSettings.UseSystemName)
			{
				bool settingsSaveNecessary = false;

				if (ReflectorSettings.BroadcastName != Environment.MachineName)
				{
					settingsSaveNecessary = true;
				}

				ReflectorSettings.BroadcastName = Environment.MachineName;

				if (settingsSaveNecessary)
				{
					ReflectorSettings.SaveSettings();
				}
			}

			// Runs unconditionally so the header follows the machine-name override above even when
			// no broadcast-name flag was set.
			HeaderText.Text = ReflectorSettings.BroadcastName;

			// Only touches device windows when a topmost or client-name setting changed and at
			// least one window is open.
			if ((refreshDittoMirroringConnectionInfoWindows == true) && (DeviceWindow.OpenDeviceWindows != null) && (DeviceWindow.OpenDeviceWindows.Count > 0))
			{
				foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values)
				{
					deviceWindow.Topmost = GetAlwaysOnTop();
					deviceWindow.UpdateShowClientNameOption(ReflectorSettings.ShowClientName);
				}

				DittoMirroringConnectionInfoWindow.ReapplyTopmostOnDittoMirroringConnectionInfoWindows(false);
			}

			ServerWrapper.SetDefaultScaling(ReflectorSettings.DefaultScale);

			// Only ever disables sleep here; turning the option off does not re-enable sleep in
			// this method.
			if (ReflectorSettings.DisableScreensaver)
			{
				RefreshSleepState(true);
			}

			ServerWrapper.SetLaunchAtLogin(ReflectorRegistrySettings.LaunchAtLogin);
			
			if (IsFullScreen)
			{
				FullScreenBackgroundWindow.RefreshFullscreenBackgrounds();
			}

			ServerWrapper.EndTransaction();
		}
		#endregion
	}
}
