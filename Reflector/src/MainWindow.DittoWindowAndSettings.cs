/*
 * Pushes Ditto branding, room data and user settings into the Ditto windows and the rf-server, and
 * starts or stops the rf-server thread based on pairing and mirroring state. Each Refresh* method
 * reads a value from ServerWrapper and hands it to a SetDittoMainWindow* helper. The Refresh*
 * methods dispatch through UiThreadDispatcher and return early when the Ditto window is absent,
 * and the helpers check for the window again themselves. SetDittoIsPaired and
 * SetDittoIsAbleToMirror update the shared IsDittoPaired and IsDittoAbleToMirror flags, then call
 * RefreshDittoBrodcastAndMirroringEnabledState, which owns the ServerThread field.
 * SettingsDidChange applies each changed setting between one BeginTransaction and EndTransaction
 * pair.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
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

		/// <summary>
		/// Loads the branding background image on the UI thread. A null or whitespace URL returns
		/// before any download, so the window keeps whatever background it already had.
		/// </summary>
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
		/// Sets the window's URL to the branding custom domain, or to the connect server's friendly
		/// URL when the server reports null. An empty or whitespace domain passes this check but
		/// still ends up as the friendly URL, because SetDittoMainWindowCustomURL applies the same
		/// fallback.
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


		/// <summary>
		/// Shows the bottom-left logo only when the branding logo URL is not null. An empty string
		/// counts as present here, although RefreshDittoMainWindowLogoImage loads nothing for it.
		/// </summary>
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


		/// <summary>
		/// Downloads the branding logo and applies it as a non-default logo, so the signage logo
		/// gets the same image. A blank URL or a failed load (null image) leaves the previous logo
		/// in place.
		/// </summary>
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
					if (logoImage == null)
					{
						return;
					}

					SetDittoMainWindowLogoImage(logoImage, false);
				}
			);
		}

		
		/// <summary>
		/// Passes the server's text color through unchanged. SetDittoMainWindowTextColor supplies
		/// the white default and adds the missing '#' prefix.
		/// </summary>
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


		/// <summary>
		/// Either the user setting DisableChromecast or the config setting DisableGoogleCast turns
		/// Google Cast off in the window, and neither can turn it back on. Example: user false and
		/// config true gives false.
		/// </summary>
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


		/// <summary>
		/// Mirrors GetAlwaysOnTop onto the Ditto main window. SettingsDidChange calls this whenever
		/// the always-on-top setting is applied.
		/// </summary>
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


		/// <summary>
		/// Reads IsDittoAbleToMirror through MainWindowInstance and shows it as the window's
		/// mirroring-enabled state.
		/// </summary>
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


		/// <summary>
		/// Copies the organization name from the server into the Ditto main window.
		/// </summary>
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


		/// <summary>
		/// Copies the room code from the server into the Ditto main window.
		/// </summary>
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


		/// <summary>
		/// Copies the room name from the server into the Ditto main window.
		/// </summary>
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
		/// Runs on the caller's thread. The connection info windows stay open only when a
		/// fullscreen window is open and DittoShowConnectionInfo is set; every other combination
		/// closes them. Their URL falls back to the friendly URL when the custom domain is null or
		/// whitespace, and the room code and position are passed as given.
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
		/// The server should run only while Ditto is both paired and able to mirror. Example:
		/// paired true and able-to-mirror false gives not ready, which stops a running server.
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
				// FinalizeStartup may already have started the server.
				if (ServerThread != null)
				{
					return;
				}
				Logger.V(TAG, "[UX] [DT] [PAIR] [MIRROR] [SIGNAGE] Creating/starting rf-server thread");
				ServerThread = new Thread(new ThreadStart(StartupServerThread));
				ServerThread.Start();
				// Blocks the caller for one second after the thread starts, before control
				// returns.
				Thread.Sleep(TimeSpan.FromSeconds(1));
			}
			else
			{
				// With no thread there is nothing to stop, so the not-ready path returns without
				// calling into the server.
				if(ServerThread == null)
				{
					Logger.I(TAG, "[UX] [DT] [PAIR] [MIRROR] [SIGNAGE] RF-server thread not spun up yet, not stopping");
					return;
				}

				Logger.V(TAG, "[UX] [DT] [PAIR] [MIRROR] [SIGNAGE] Stopping rf-server");
				// NativeStop is issued before Join so the server has been told to stop before the
				// caller waits for the thread to end. Clearing ServerThread afterwards lets the
				// next ready state create a fresh thread.
				ServerWrapper.NativeStop();
				ServerThread.Join();
				ServerThread = null;
			}
		}


		/// <summary>
		/// Applies the always-on-top setting to the pairing window on the UI thread, if that window
		/// exists.
		/// </summary>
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
		/// Queued with BeginInvoke at Background priority, so the caller returns at once and the
		/// work runs after higher-priority dispatcher work. Each open device window resets its
		/// video or mirroring back-buffer points depending on what it is streaming. With the
		/// classic renderer, the points call gets true and the buffer is refreshed as well.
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
								if (deviceWindow.StreamingState == RFServerWrapper.RFServerWrapperCurrentlyStreaming.Video)
								{
									// video getting streamed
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
		/// Returns false only when a show request is refused because the Ditto main window is still
		/// fullscreen. Otherwise it returns true, either after applying the change or after finding
		/// the taskbar already hidden.
		/// </summary>
		private bool RefreshTaskbarState(bool show)
		{
			// If we want to hide it, but it's already hidden, don't need to
			//  do that again.
			if (show == false)
			{
				// The result is nullable. Only a definite true skips the hide call; null or false
				// falls through and hides again.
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
		/// Stopping before starting restarts the timer's countdown, so repeated calls push the
		/// restart later instead of stacking up.
		/// </summary>
		private void RestartBroadcast()
		{
			// wait some time
			RestartBroadcastTimer.Stop();
			RestartBroadcastTimer.Start();
		}


		/// <summary>
		/// Launches a new process from the application's resource assembly path before closing this
		/// one, so the two instances briefly overlap.
		/// </summary>
		private void RestartReflector()
		{
			Process.Start(System.Windows.Application.ResourceAssembly.Location);
			CloseReflector();
		}


		/// <summary>
		/// A null or empty password is ignored, and the server keeps whatever password it had.
		/// </summary>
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
			// The log removes the enum type name from the member text if it appears there.
			Logger.I(TAG, "[UX] [SETTINGS] Setting airplay security mode: " + rfSecurityMode.ToString().Replace("RFServerWrapperAirPlaySecurityMode", ""));
			ServerWrapper.SetAirPlaySecurityMode(rfSecurityMode);
		}


		/// <summary>
		/// A missing port is sent to the server as 0.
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


		/// <summary>
		/// DisableNonSSPMirroring or the config switch forces AirPlay off whatever the caller
		/// passed. Example: disable false with config DisableAirPlay true sends true.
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


		/// <summary>
		/// Uses the same override rule as AirPlay: DisableNonSSPMirroring or config
		/// DisableGoogleCast forces Chromecast off.
		/// </summary>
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


		/// <summary>
		/// Uses the same override rule: DisableNonSSPMirroring or config DisableMiracast forces
		/// Miracast off.
		/// </summary>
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


		/// <summary>
		/// SSP has no override here; the caller's value goes straight to the server.
		/// </summary>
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
		/// A blank color becomes the default "#1BCFC9", and a missing '#' is added, so "FF0000"
		/// becomes "#FF0000". ColorConverter.ConvertFromString throws for text it can't parse.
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


		/// <summary>
		/// Whitespace or null falls back to the connect server's friendly URL, so the window never
		/// shows an empty URL.
		/// </summary>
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


		/// <summary>
		/// Returns false when there is no Ditto main window; otherwise it returns the window's own
		/// result for the mode change.
		/// </summary>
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
		/// Does nothing when either argument is null. A default logo clears the signage logo, while
		/// a branding logo is used in both places.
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


		/// <summary>
		/// The percent goes to the window unchecked; any range handling is the window's own.
		/// </summary>
		private void SetDittoMainWindowScreenDimPercent(int settingsScreenDimPercent)
		{
			if (DittoMainWindowInstance == null)
			{
				return;
			}

			DittoMainWindowInstance.SetScreenDimPercent(settingsScreenDimPercent);
		}


		/// <summary>
		/// A blank color becomes white "#FFFFFF", and a '#' is added when missing, for example
		/// "000000" becomes "#000000".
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


		/// <summary>
		/// This overload always refreshes the server state after a change.
		/// </summary>
		private void SetDittoIsAbleToMirror(bool isAbleToMirror)
		{
			SetDittoIsAbleToMirror(isAbleToMirror, true);
		}


		/// <summary>
		/// An unchanged value returns early, so the server is not started or stopped again. Passing
		/// false updates the flag but leaves the refresh to the caller.
		/// </summary>
		private void SetDittoIsAbleToMirror(bool isAbleToMirror, bool refreshBroadcastAndMirroringState)
		{
			Logger.I(TAG, "[UX] [DT] [MIRROR] Ditto is able to mirror: " + isAbleToMirror.ToString() + ", " + refreshBroadcastAndMirroringState.ToString());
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


		/// <summary>
		/// An unchanged value returns early; a real change re-evaluates whether the rf-server
		/// should run.
		/// </summary>
		private void SetDittoIsPaired(bool isPaired)
		{
			Logger.I(TAG, "[UX] [DT] [PAIR] [MIRROR] Ditto is paired: " + isPaired.ToString());
			if (IsDittoPaired == isPaired)
			{
				Logger.I(TAG, "[UX] [DT] [PAIR] [MIRROR] Already in that pairing state");
				return;
			}

			IsDittoPaired = isPaired;
			RefreshDittoBrodcastAndMirroringEnabledState();
		}


		/// <summary>
		/// Sets the pairing window's room name when that window exists.
		/// </summary>
		private void SetDittoPairingWindowRoomName(string roomName)
		{
			if (DittoPairingWindowInstance == null)
			{
				return;
			}

			DittoPairingWindowInstance.SetRoomName(roomName);
		}


		


		private void SetSSPSecurityMode(RFServerWrapper.RFServerWrapperSSPSecurityMode sspSecurityMode)
		{
			// The log removes the enum type name from the member text if it appears there.
			Logger.I(TAG, "[UX] [SETTINGS] Setting SSP security mode: " + sspSecurityMode.ToString().Replace("RFServerWrapperSSPSecurityMode", ""));
			ServerWrapper.SetSSPSecurityMode(sspSecurityMode);
		}


		/// <summary>
		/// Pushes changed settings to the server inside one BeginTransaction/EndTransaction pair.
		/// With checkForChanges false every block runs. Each block clears its own *ValueChanged
		/// flags, so a second call with nothing
		/// changed only re-applies the unconditional steps at the end.
		/// </summary>
		internal void SettingsDidChange(bool checkForChanges)
		{
			// Opens the server transaction that EndTransaction closes at the end of this method.
			ServerWrapper.BeginTransaction();
			bool refreshDittoMirroringConnectionInfoWindows = false;
			if (!checkForChanges || ReflectorSettings.AirPlaySecurityModeValueChanged || ReflectorSettings.AirPlayPasswordValueChanged)
			{
				SetAirPlaySecurityMode(ReflectorSettings.AirPlaySecurityMode);

				// The mode is always applied, but the password is sent only in WithPassword mode
				// and only when it is non-empty.
				if (ReflectorSettings.AirPlaySecurityMode == RFServerWrapper.RFServerWrapperAirPlaySecurityMode.WithPassword && !string.IsNullOrEmpty(ReflectorSettings.AirPlayPassword))
				{
					SetAirPlayPassword(ReflectorSettings.AirPlayPassword);
				}

				ReflectorSettings.AirPlaySecurityModeValueChanged = false;
				ReflectorSettings.AirPlayPasswordValueChanged = false;
			}

			// Always-on-top reaches the server, both Ditto windows, and, through the flag set
			// here, any open device windows.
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
				// SetDisableAirPlay may force the value to true, so the window status is refreshed
				// afterwards.
				SetDisableAirPlay(ReflectorSettings.DisableAirPlay);

				ReflectorSettings.DisableAirPlayValueChanged = false;

				RefreshDittoMainWindowAirPlayStatus();
			}

			if (!checkForChanges || ReflectorSettings.DisableChromecastValueChanged)
			{
				SetDisableChromecast(ReflectorSettings.DisableChromecast);

				ReflectorSettings.DisableChromecastValueChanged = false;

				// Refreshes the window because the Google Cast status also depends on the config
				// override.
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

				// The setting is stored on the server first, then the Ditto window refresh is
				// called.
				RefreshDittoMainWindowIsFullscreen();
			}

			if (checkForChanges == false || ReflectorSettings.AllowReflectorRemoteDiscoveryValueChanged)
			{
				SetEnableReflectorRemoteBroadcast(ReflectorSettings.AllowReflectorRemoteDiscovery);

				ReflectorSettings.AllowReflectorRemoteDiscoveryValueChanged = false;
			}

			// Runs on every call regardless of change flags, keeping the local field in step with
			// the setting.
			if (AllowReceivingVideosFromReflectorStudent != ReflectorSettings.AllowReflectorStudentDiscovery)
			{
				AllowReceivingVideosFromReflectorStudent = ReflectorSettings.AllowReflectorStudentDiscovery;
			}

			if (checkForChanges == false || ReflectorSettings.AllowReflectorStudentDiscoveryValueChanged)
			{
				SetEnableReflectorStudentBroadcast(ReflectorSettings.AllowReflectorStudentDiscovery);

				ReflectorSettings.AllowReflectorStudentDiscoveryValueChanged = false;
			}

			if (!checkForChanges || ReflectorSettings.LoggingLevelValueChanged)
			{
				SetLoggingLevel(ReflectorSettings.LoggingLevel);

				ReflectorSettings.LoggingLevelValueChanged = false;
			}

			if (checkForChanges == false || ReflectorSettings.OnConnectionValueChanged)
			{
				SetDeviceStartupVisibilityMode(ReflectorSettings.OnConnection);

				ReflectorSettings.OnConnectionValueChanged = false;
			}

			if (checkForChanges == false || ReflectorSettings.SecurityValueChanged || ReflectorSettings.PasswordValueChanged)
			{
				SetPasswordMode(ReflectorSettings.Security);

				// A password is sent only in specify-password mode and only when it is non-empty.
				if ((ReflectorSettings.Security == RFServerWrapper.RFServerWrapperPasswordMode.RFServerWrapperPasswordModeSpecifyPassword) && !String.IsNullOrEmpty(ReflectorSettings.Password))
				{
					SetPassword(ReflectorSettings.Password);
				}

				ReflectorSettings.SecurityValueChanged = false;
				ReflectorSettings.PasswordValueChanged = false;
			}

			if (checkForChanges == false || ReflectorSettings.CustomBaseAudioPortValueChanged)
			{
				SetCustomBaseAudioPort(ReflectorSettings.CustomBaseAudioPort);

				ReflectorSettings.CustomBaseAudioPortValueChanged = false;
			}

			if (!checkForChanges || ReflectorSettings.SSPSecurityModeValueChanged)
			{
				SetSSPSecurityMode(ReflectorSettings.SSPSecurityMode);

				ReflectorSettings.SSPSecurityModeValueChanged = false;
			}

			if (!checkForChanges || ReflectorSettings.ShowClientNameValueChanged)
			{
				// The enum is sent as its integer value. The flag set below later pushes the
				// option to open device windows.
				ServerWrapper.SetShowClientName((int) ReflectorSettings.ShowClientName);

				ReflectorSettings.ShowClientNameValueChanged = false;

				refreshDittoMirroringConnectionInfoWindows = true;
			}

			// While UseSystemName is on, the broadcast name is reset to the machine name on every
			// call, but settings are saved only when the name actually differed.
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

			// The header shows the resolved broadcast name after the system-name step.
			HeaderText.Text = ReflectorSettings.BroadcastName;

			// Runs when always-on-top or show-client-name was applied and device windows are open.
			// Both options are pushed together whichever one triggered it.
			if ((refreshDittoMirroringConnectionInfoWindows == true) && (DeviceWindow.OpenDeviceWindows != null) && (DeviceWindow.OpenDeviceWindows.Count > 0))
			{
				foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values)
				{
					deviceWindow.Topmost = GetAlwaysOnTop();
					deviceWindow.UpdateShowClientNameOption(ReflectorSettings.ShowClientName);
				}

				DittoMirroringConnectionInfoWindow.ReapplyTopmostOnDittoMirroringConnectionInfoWindows(false);
			}

			// These settings are applied unconditionally on every call, changed or not.
			ServerWrapper.SetDefaultScaling(ReflectorSettings.DefaultScale);
			ServerWrapper.SetShowFrame(ReflectorSettings.ShowFrame);

			ServerWrapper.SetUseDesktopForFullscreenBackground(ReflectorSettings.UseDesktopBackground);

			// Only a true setting reaches RefreshSleepState here; turning it off makes no call in
			// this method.
			if (ReflectorSettings.DisableScreensaver)
			{
				RefreshSleepState(true);
			}

			ServerWrapper.SetLaunchAtLogin(ReflectorRegistrySettings.LaunchAtLogin);
			
			// Reapplies the fullscreen background only while fullscreen is active and its window
			// exists.
			if (IsFullScreen && FullScreenBackgroundWindowInstance != null)
			{
				FullScreenBackgroundWindowInstance.ApplyBackground();
			}

			ServerWrapper.EndTransaction();
		}
		#endregion
	}
}
