/*
 * Handles the main window's events and runs its device-approval and network checks. Each
 * closed-window handler sets its instance field back to null, and the command-line timer reads
 * those fields to decide which window to activate. Button, menu and timer handlers drive
 * recording, broadcasting, licensing, preferences and renderer refreshes. A connecting device goes
 * from AttemptToConnectDevice or CheckDeviceStartupVisibility to
 * CheckDeviceSavedStartupVisibility. That method uses the device's remembered prompt result, or an
 * entry taken from DevicesPromptedAndApproved, which AddPromptedAndApprovedDevice fills. A device
 * with no settled answer waits in ConnectedDevicesWaitingOnPrompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using RFServerWrapper;

using Squirrels;

using SquirrelsWPFControls;
using SquirrelsWPFObjects;

namespace Reflector
{

	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, RFServerWrapper.IRFServerWrapperCallback, Squirrels.ISQLicenseValidationCallback
	{
		void OnScreenWindowInstance_Closed(object sender, EventArgs e)
		{
			Logger.P("On screen code window closed");
			// Clearing the field stops CheckPassedCommandLineArgsTimer_Tick from treating this
			// window as still open.
			OnScreenWindowInstance = null;
		}


		void PreferencesWindowInstance_Closed(object sender, EventArgs e)
		{
			Logger.P("Preferences window closed");
			PreferencesWindowInstance = null;
		}


		private void QuickConnectGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			Logger.P("[UX] User clicked Quick Connect");
			ShowQuickConnectWindow();
		}


		void QuickConnectWindowInstance_Closed(object sender, EventArgs e)
		{
			Logger.P("Quick Connect window closed");
			QuickConnectWindowInstance = null;
			// Besides dropping the reference, this tells the server wrapper that the quick-connect
			// window is no longer shown.
			ServerWrapper.SetShowQuickConnectWindow(false);
		}

		private void RecordAllMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Only switches the mode and updates the button's icon and label. Nothing starts
			// recording here; the next RecordModeButton click records all devices instead of
			// broadcasting.
			RecordingMode = RecordMode.Record;
			RecordModeRecordIcon.Visibility = Visibility.Visible;
			RecordModeBroadcastIconViewbox.Visibility = Visibility.Hidden;
			RecordModeButtonTextBlock.Text = "Record All";
		}

		private void RecordModeButton_Click(object sender, RoutedEventArgs e)
		{
			// The button is disabled while the handler runs and enabled again at the end on every
			// path, including the no-device path.
			MainWindowInstance.RecordModeButton.IsEnabled = false;
			if (ConnectedDevices.Count > 0)
			{
				if (RecordingMode == RecordMode.Record)
				{
					Logger.P("[UX] User clicked Record mode button");
					// RecordAll is asked for the opposite of the current state. IsRecording is
					// read again afterwards, so the label and the lock on mode selection follow
					// the state RecordAll actually left.
					RecordAll(!IsRecording);
					if (IsRecording == true)
					{
						RecordModeButtonTextBlock.Text = Properties.Resources.Stop;
						RecordModeSelectionViewbox.IsEnabled = false;
					}
					else
					{
						RecordModeButtonTextBlock.Text = "Record All";
						RecordModeSelectionViewbox.IsEnabled = true;
					}
				}
				else
				{
					Logger.P("[UX] User clicked Broadcast button");
					// Broadcast mode toggles: a running stream is stopped, and otherwise the setup
					// window opens with YouTube preselected as the destination.
					if (IsLiveStreaming == true)
					{
						SetIsLiveStreaming(false, true);
					}
					else
					{
						ShowLiveStreamSetupWindow(LiveStreamData.LiveStreamDestinationTypes.YouTube);
					}
				}
			}
			else
			{
				// With no connected devices, a click on the main button only opens the
				// mode-selection menu.
				RecordModeSelectionViewbox.ContextMenu.IsOpen = true;
			}
			MainWindowInstance.RecordModeButton.IsEnabled = true;
		}


		void RecordModeSelectionViewbox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			Logger.P("[UX] User clicked Record mode selection button");
			RecordModeSelectionViewbox.ContextMenu.IsOpen = true;
		}




		void RecordingProgressWindowInstance_Closed(object sender, EventArgs e)
		{
			Logger.P("Recording progress window closed");
			RecordingProgressWindowInstance = null;
		}


		private void ReflectorDirectorConnectedViewbox_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Logger.P("[UX] User clicked Reflector Director icon");
			ShowPreferencesWindow();
			// The tab is set on PreferencesWindowInstance right after ShowPreferencesWindow, so
			// this line relies on that call leaving the field non-null.
			PreferencesWindowInstance.PreferencesTabControl.SelectedItem = PreferencesWindowInstance.PreferencesTabControlDirectorTab;
		}


		private void ReflectorStudentConnectedViewbox_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Logger.P("[UX] User clicked Reflector Student icon");
			ShowPreferencesWindow();
			PreferencesWindowInstance.PreferencesTabControl.SelectedItem = PreferencesWindowInstance.PreferencesTabControlStudentTab;
		}


		void ReflectorMainWindow_Closed(object sender, EventArgs e)
		{
			// If shutdown has already begun, the close is only logged. Otherwise, closing the main
			// window shuts down the whole app through CloseReflector.
			if (IsReflectorClosing == true)
			{
				Logger.P("[UX] Main window closed.");
			}
			else
			{
				Logger.P("[UX] Main window closed.  Closing app.");
				CloseReflector();
			}
		}


		void ReflectorMainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// No confirmation is asked once the app is already shutting down.
			if (IsReflectorClosing == true) return;
			// A confirmation is shown only when AllowToClose is false and at least one device is
			// connected. Any result other than an explicit Yes, including dismissing the dialog,
			// cancels the close.
			if (AllowToClose == false && ConnectedDevices != null && ConnectedDevices.Count > 0)
			{
				MessageWindow confirmClosePromptWindow = new MessageWindow("There are devices currently connected.  Are you sure you would like to quit Reflector Teacher?", "Quit Reflector Teacher", "Yes", "Cancel");
				// The dialog is owned by this window only while the window is visible, so a hidden
				// main window does not become its owner.
				if (IsVisible == true)
				{
					confirmClosePromptWindow.Owner = this;
				}
				bool? confirmCloseResult = confirmClosePromptWindow.ShowDialog();
				if (confirmCloseResult != true)
				{
					e.Cancel = true;
					return;
				}
			}
			// HideMenu runs only when the close goes ahead.
			HideMenu();
		}


		private void RemoveLicense_Click(object sender, RoutedEventArgs e)
		{
			Logger.P("[UX] User clicked remove license menu item");
			MessageWindow removeLicenseMessageWindow = new MessageWindow("Are you sure you would like to remove your license?  This may not remove the license for existing users of this machine, but it will prevent activations for any new users.", "", "Yes", "No");
			if (IsVisible == true)
			{
				removeLicenseMessageWindow.Owner = this;
			}
			bool? removeLicenseResult = removeLicenseMessageWindow.ShowDialog();
			if (removeLicenseResult != true)
			{
				return;
			}
			// The key is replaced by the literal text "null", not a null reference. It is written
			// both through SquirrelsProgramData and to the registry settings, and the stored trial
			// start is cleared.
			String noLicenseKey = "null";
			SquirrelsProgramData.StoreKey(noLicenseKey);
			ReflectorRegistrySettings.LicenseKey = noLicenseKey;
			SquirrelsProgramData.StoreTrialStart(null);
			MessageWindow restartOrNotRemoveLicenseMessageWindow = new MessageWindow("Removing the license requires that the application restarts before changes take effect.  Would you like to restart now?", "", "Yes", "No");
			if (IsVisible == true)
			{
				restartOrNotRemoveLicenseMessageWindow.Owner = this;
			}
			bool? restartOrNotRemoveLicenseResult = restartOrNotRemoveLicenseMessageWindow.ShowDialog();
			// Only an explicit Yes restarts now. Otherwise the stored changes remain in place for
			// the next start.
			if (restartOrNotRemoveLicenseResult == true)
			{
				RestartReflector();
			}
		}


		private void SettingsButton_Click(object sender, RoutedEventArgs e)
		{
			Logger.P("[UX] User clicked settings button");
			ShowSettingsButtonContextMenu();
		}

		private void ShowHideCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Logger.P("Show/Hide command executed");
			// Toggles the visibility of the last selected device, and does nothing if no device
			// has been selected yet.
			if (MainWindowInstance.PreviouslySelectedDevice == null)
			{
				return;
			}
			SetDeviceVisibility(PreviouslySelectedDevice, !PreviouslySelectedDevice.ClientIsVisible);
		}


		private void ShowUiOutputMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The exact-type comparison also rejects subclasses of MenuItem.
			if (sender == null || sender.GetType() != typeof(MenuItem))
			{
				return;
			}
			// The item's Tag must hold the device id as a boxed int; any other value makes this
			// cast throw.
			int deviceId = (int)((MenuItem)sender).Tag;
			// The request goes only to an open window for that device id; with no such window, the
			// click is ignored.
			if (DeviceWindow.OpenDeviceWindows == null || DeviceWindow.OpenDeviceWindows.Count < 1 || !DeviceWindow.OpenDeviceWindows.ContainsKey(deviceId))
			{
				return;
			}
			DeviceWindow.OpenDeviceWindows[deviceId].OutputUiSizes();
		}


		void ShowPreferencesMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Logger.P("[UX] User clicked show preferences menu item");
			ShowPreferencesWindow();
		}

		void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
		{
			Logger.P("[UX] [Screen] Detected screen size/settings change.");
			// The display count is taken before CheckDisplaySizes updates NumberOfDisplays. The
			// flag passed to FixRenderers is therefore true only when a display was added: going
			// from 1 to 2 displays gives true, and 2 to 1 gives false.
			int oldNumberOfDisplays = NumberOfDisplays;
			CheckDisplaySizes();
			DeviceWindow.GetScreens();
			if (App.UseClassicRenderer == true)
			{
				FixRenderers(true, NumberOfDisplays > oldNumberOfDisplays);
			}
			RefreshDittoMirroringConnectionInfoWindows();
		}


		void ToggleDisplayCapture_Click(object sender, RoutedEventArgs e)
		{
			// Flips display capture relative to the state the wrapper currently reports.
			ServerWrapper.ToggleDisplayCapture(!ServerWrapper.DisplayCaptureEnabled);
		}


		void TrialWindowInstance_Closed(object sender, EventArgs e)
		{
			Logger.P("[UX] [License] Trial window closed");
			TrialWindowInstance = null;
			// During shutdown, closing the trial window makes no license decisions.
			if (IsReflectorClosing == true)
			{
				return;
			}
			// The license is checked again only when startup is waiting on this window. A valid
			// key registers the app and finishes startup, an unexpired trial finishes startup
			// unregistered, and an expired trial closes the app. A null result from
			// CheckLicenseIsValid counts as not valid.
			if (IsWaitingForContinueTrial == true)
			{
				bool? licenseKeyIsValid = ReflectorLicense.CheckLicenseIsValid(ReflectorRegistrySettings.LicenseKey);
				if (licenseKeyIsValid == true)
				{
					ReflectorRegistrySettings.PhonedHome = false;
					ReflectorRegistrySettings.BLNeedsValidated = false;
					ReflectorLicense blv = new ReflectorLicense();
					// This window is passed as the validation callback, which it implements
					// through ISQLicenseValidationCallback.
					blv.ValidateBL(ReflectorRegistrySettings.LicenseKey, this);
					Logger.P("[UX] [License] Reflector Teacher registered");
					SquirrelsProgramData.StoreKey(ReflectorRegistrySettings.LicenseKey);
					SetValueInKVStore("RegistrationDate", SquirrelsConversion.ConvertDateTimeToString(DateTime.Now), true, false);
					CreateMainContextMenu();
					ServerWrapper.SetPRD();
					FinalizeStartup();
				}
				else if (!ReflectorLicense.IsTrialExpired)
				{
					Logger.P("[UX] [License] Still in trial period. Continue using Reflector Teacher");
					FinalizeStartup();
				}
				else
				{
					Logger.P("[UX] [License] Trial expired. Close Reflector Teacher.");
					CloseReflector();
				}
				// The waiting flag is cleared after all three outcomes.
				IsWaitingForContinueTrial = false;
			}
		}

		void UserSession_Changed(object sender, RoutedEventArgs e)
		{
			Logger.P("Another user signon detected.  Closing Reflector to avoid broadcast conflicts");
			CloseReflector();
		}


		void VoiceOverVolumeSlider_ValueChanged(object sender, EventArgs e)
		{
			// InProcessOfManuallySettingValue is set around the update, so a ValueChanged raised
			// while this handler runs returns at once instead of re-entering.
			if (IsLoaded == false || InProcessOfManuallySettingValue == true)
			{
				return;
			}
			if (sender == null || sender.GetType() != typeof(Slider))
			{
				return;
			}
			Logger.P("[UX] User changed value on volume slider");
			Slider slider = (Slider)sender;
			InProcessOfManuallySettingValue = true;
			// Converts the slider position into a fraction of its range. For example, a value of
			// 30 with a Maximum of 100 gives a volume of 0.3, which is applied and then saved to
			// the settings.
			double newVolume = slider.Value / slider.Maximum;
			SetVoiceOverVolume(newVolume);
			ReflectorSettings.VoiceOverVolume = newVolume;
			ReflectorSettings.SaveSettings();
			InProcessOfManuallySettingValue = false;
		}


		void WebcamMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (sender != null && sender.GetType() == typeof(MenuItem))
			{
				MenuItem menuItem = (MenuItem)sender;
				// A null Tag marks the item that clears the webcam selection. Any other Tag must
				// be an RFWinWebcamDevice, and senders that are not menu items are ignored.
				if (menuItem.Tag == null)
				{
					SetSelectedWebcamSource(null);
					return;
				}
				RFServerWrapper.RFWinWebcamDevice webcamDevice = (RFServerWrapper.RFWinWebcamDevice)menuItem.Tag;
				SetSelectedWebcamSource(webcamDevice);
			}
		}


		void CheckPassedCommandLineArgsTimer_Tick(object sender, EventArgs e)
		{
			// Polls for arguments handed over by another instance. While none are waiting, the
			// timer keeps running and the tick does nothing.
			string[] passedCommandLineArgs = SquirrelsSettings.RetrievePassedCommandLineArgs();
			if (passedCommandLineArgs != null && passedCommandLineArgs.Length > 0)
			{
				// The timer is stopped while the arguments are processed. It is restarted at
				// ContextIdle priority at the end, so the next poll starts only after the
				// dispatcher has finished its pending higher-priority work.
				CheckPassedCommandLineArgsTimer.Stop();
				Logger.P("[UX] [CMD] Found input from another instance");
				CmdlnArgs = SquirrelsWindowsEnvironment.ParseCommandlineArguments(passedCommandLineArgs, "?");
				Logger.V("[UX] [CMD] Input from another instance processed");
				// A REGISTER argument carries a license key. The key is formatted and stored only
				// if it is valid. The key then stored is checked, so an already valid stored key
				// still closes the trial window and rebuilds the menu even when the passed key is
				// invalid.
				if (CmdlnArgs != null && CmdlnArgs.Count > 0 && CmdlnArgs.ContainsKey("REGISTER") == true)
				{
					string key = CmdlnArgs["REGISTER"];
					Logger.P("Key provided via URI");
					key = ReflectorLicense.FormatLicense(key);
					if (string.IsNullOrEmpty(key) == false)
					{
						bool? passedKeyIsValid = ReflectorLicense.CheckLicenseIsValid(key);
						if (passedKeyIsValid == true)
						{
							ReflectorRegistrySettings.LicenseKey = key;
							SquirrelsProgramData.StoreKey(key);
						}
					}
					bool? licenseKeyIsValid = ReflectorLicense.CheckLicenseIsValid(ReflectorRegistrySettings.LicenseKey);
					if (licenseKeyIsValid == true)
					{
						ReflectorLicense blv = new ReflectorLicense();
						blv.ValidateBL(ReflectorRegistrySettings.LicenseKey, this);
						ServerWrapper.SetPRD();
						if (TrialWindowInstance != null)
						{
							TrialWindowInstance.Close();
						}
						CreateMainContextMenu();
					}
				}
				// For a launch while the main window is hidden, each open auxiliary window is
				// activated in turn. The menu is shown only if no such window is open and the app
				// is not full screen.
				if (IsVisible == false)
				{
					bool showMainWindow = true;
					if (IsFullScreen == true)
					{
						showMainWindow = false;
					}
					if (AboutWindowInstance != null)
					{
						AboutWindowInstance.Activate();
						showMainWindow = false;
						Logger.V("[UX] [CMD] About window shown");
					}
					if (LiveStreamSetupWindowInstance != null)
					{
						LiveStreamSetupWindowInstance.Activate();
						showMainWindow = false;
						Logger.V("[UX] [CMD] Broadcast setup window shown");
					}
					if (DevicePromptWindowInstance != null)
					{
						DevicePromptWindowInstance.Activate();
						showMainWindow = false;
						Logger.V("[UX] [CMD] Device Prompt window shown");
					}
					if (OnScreenWindowInstance != null)
					{
						OnScreenWindowInstance.Activate();
						showMainWindow = false;
						Logger.V("[UX] [CMD] On Screen window shown");
					}
					if (PreferencesWindowInstance != null)
					{
						PreferencesWindowInstance.Activate();
						showMainWindow = false;
						Logger.V("[UX] [CMD] Preferences window shown");
					}
					if (QuickConnectWindowInstance != null)
					{
						QuickConnectWindowInstance.Activate();
						showMainWindow = false;
						Logger.V("[UX] [CMD] Quick Connect window shown");
					}
					if (RecordingProgressWindowInstance != null)
					{
						RecordingProgressWindowInstance.Activate();
						showMainWindow = false;
					}
					if (RemotePairingWindowInstance != null)
					{
						RemotePairingWindowInstance.Activate();
						showMainWindow = false;
						Logger.V("[UX] [CMD] Remote pairing window shown");
					}
					if (TrialWindowInstance != null)
					{
						TrialWindowInstance.Activate();
						showMainWindow = false;
						Logger.V("[UX] [CMD] Trial window shown");
					}
					// Only the first visible device window, in the dictionary's enumeration order,
					// is activated.
					if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count > 0)
					{
						foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values)
						{
							if (deviceWindow.Device.ClientIsVisible == true)
							{
								deviceWindow.Activate();
								showMainWindow = false;
								Logger.V("[UX] [CMD] Device window shown");
								break;
							}
						}
					}
					if (showMainWindow == true)
					{
						ShowMenu();
						Logger.V("[UX] [CMD] Window shown");
					}
				}
				Action action = () => { CheckPassedCommandLineArgsTimer.Start(); };
				System.Windows.Application.Current.Dispatcher.BeginInvoke(action, DispatcherPriority.ContextIdle);
			}
		}


		void DebugTimer_Tick(object sender, EventArgs e)
		{
		}


		void RefreshRenderersTimer_Tick(object sender, EventArgs e)
		{
			// The timer is restarted until RefreshRenderersCount reaches
			// REFRESHRENDERERSMAXATTEMPTS. UpdateRenderersTimer_Tick resets the count to 0, so
			// with a maximum of 3, RefreshRenderers runs 4 times: at counts 0, 1 and 2 it
			// restarts, and at 3 it stops.
			RefreshRenderersTimer.Stop();
			RefreshRenderers();
			if (RefreshRenderersCount < REFRESHRENDERERSMAXATTEMPTS)
			{
				RefreshRenderersCount++;
				RefreshRenderersTimer.Start();
			}
		}


		void RestartBroadcastTimer_Tick(object sender, EventArgs e)
		{
			// Runs once per start, because it stops itself before asking the wrapper to restart
			// the broadcast.
			RestartBroadcastTimer.Stop();
			ServerWrapper.RestartBroadcast();
		}


		void UpdateRenderersTimer_Tick(object sender, EventArgs e)
		{
			// With the classic renderer off, this returns before Stop, so the timer keeps ticking
			// without doing anything.
			if (App.UseClassicRenderer == false)
			{
				return;
			}
			UpdateRenderersTimer.Stop();
			UpdateRenderers();
			RefreshRenderersCount = 0;
			RefreshRenderersTimer.Start();
		}

		#region Private methods ============================================================================

		/// <summary>
		/// Remembers an approved device by its three ids so that CheckDevicesPromptedAndApproved
		/// can match it when it reconnects.
		/// </summary>
		void AddPromptedAndApprovedDevice(Device device)
		{
			if (device == null)
			{
				return;
			}
			int size = 3;
			string clientVid = null;
			string deviceId = null;
			string serialNumber = null;
			device.GetPossibleIds(out clientVid, out deviceId, out serialNumber);
			// A device with no usable id could never be matched later, so it is not stored.
			if (string.IsNullOrWhiteSpace(clientVid) && string.IsNullOrWhiteSpace(deviceId) && string.IsNullOrWhiteSpace(serialNumber))
			{
				return;
			}
			// Any earlier entry for the device is removed first, even when the new result is not
			// an approval. A rejected or unprompted device therefore loses its remembered
			// approval.
			RemovePromptedAndApprovedDevice(device);
			if (device.PromptResult != Device.PromptResults.ApprovedAndHidden && device.PromptResult != Device.PromptResults.ApprovedAndShown)
			{
				return;
			}
			// The order [clientVid, deviceId, serialNumber] is the positional layout that
			// CheckDevicesPromptedAndApproved reads. Entries of any other length are skipped
			// there.
			string[] deviceIdList = new string[size];
			deviceIdList[0] = clientVid;
			deviceIdList[1] = deviceId;
			deviceIdList[2] = serialNumber;
			ReflectorSettings.LogRememberedDevicesWriteLine(" [APRVPRMT] Adding prompted and approved device " + device.ToString());
			DevicesPromptedAndApproved.Add(deviceIdList, device.PromptResult);
		}


		bool AttemptToConnectDevice(RFServerWrapper.RFWinClientConnection clientConnection)
		{
			// Returns true only when the device becomes fully connected here. It returns false
			// when the app is closing, when the index is already known (its info is refreshed
			// instead), and when the device must wait for approval or was disconnected by a
			// remembered answer.
			if (IsReflectorClosing == true) return false;
			Device device = null;
			if (ConnectedDevices.ContainsKey(clientConnection.Index) || ConnectedDevicesWaitingOnPrompt.ContainsKey(clientConnection.Index))
			{
				UpdateDeviceWithClientInfo(clientConnection, null);
				return false;
			}
			// The id and device type are refreshed on the connection before the Device is built
			// from it.
			clientConnection.UpdateClientId();
			clientConnection.UpdateClientDeviceType();
			device = new Device(clientConnection);
			GetRememberedDeviceData(device);
			if (clientConnection.DeviceType == (int)RFWinClientDeviceType.Webcam)
			{
				// Webcams start at half-size scaling.
				device.Scaling = (RFServerWrapper.RFWinLayoutScaleMode)DeviceScaling.Scalings.HalfSize;
			}
			if (CheckDeviceSavedStartupVisibility(device, false) == false)
			{
				return false;
			}
			SetDeviceIsFullyConnected(device);
			return true;
		}


		void CheckDisplaySizes()
		{
			SquirrelsWindowsEnvironment.CheckDisplaySizes(ref MaxScreenTop, ref MaxScreenBottom, ref MaxScreenLeft, ref MaxScreenRight, ref PrimaryScreenTaskbarPosition, ref PrimaryScreenTaskbarSize, ref NumberOfDisplays);
			PrimaryScreenWorkingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
			// The window's MaxHeight is capped at three quarters of the work-area height; a
			// 1040-pixel-high work area gives a maximum of 780.
			MaxHeight = SystemParameters.WorkArea.Height * 0.75;
			Logger.D("[UX] [Screen] Screen size:");
			Logger.D("[UX] [Screen]   max screen top          = " + MaxScreenTop);
			Logger.D("[UX] [Screen]   max screen bottom       = " + MaxScreenBottom);
			Logger.D("[UX] [Screen]   max screen left         = " + MaxScreenLeft);
			Logger.D("[UX] [Screen]   max screen right        = " + MaxScreenRight);
			Logger.D("[UX] [Screen] Taskbar position:         " + PrimaryScreenTaskbarPosition);
			Logger.D("[UX] [Screen] Taskbar size:             " + PrimaryScreenTaskbarSize);
			Logger.D("[UX] [Screen] Number of displays:       " + NumberOfDisplays);
		}


		void CheckDeviceStartupVisibility(RFServerWrapper.RFWinClientConnection clientConnection)
		{
			// Handles a device that is waiting for a decision; indexes not in
			// ConnectedDevicesWaitingOnPrompt are ignored.
			if (ConnectedDevicesWaitingOnPrompt.ContainsKey(clientConnection.Index) == false)
			{
				return;
			}
			Device device = ConnectedDevicesWaitingOnPrompt[clientConnection.Index];
			GetRememberedDeviceData(device);
			// In prompt mode, a device without a settled approval stays waiting. In any other
			// mode, its remembered prompt result maps to a startup visibility, and any unmatched
			// result is passed on as PromptToAllow. In both cases a device that gets past this
			// point is marked fully connected and given its window.
			if (ReflectorSettings.OnConnection == RFServerWrapper.RFServerWrapperDeviceStartupVisibility.PromptToAllow)
			{
				if (CheckDeviceSavedStartupVisibility(device, true) == false)
				{
					// CheckDeviceSavedStartupVisibility does not open the prompt when
					// promptedByCore is true, so the prompt is shown here.
					// A remembered "disconnect" answer has already closed the connection and
					// dropped the device, so it gets no prompt.
					if (ConnectedDevicesWaitingOnPrompt.ContainsKey(device.ClientIndex))
					{
						ShowPromptToApproveWindow(device);
					}
					return;
				}
			}
			else
			{
				RFServerWrapper.RFServerWrapperDeviceStartupVisibility setVisibility = RFServerWrapper.RFServerWrapperDeviceStartupVisibility.PromptToAllow;
				switch (device.PromptResult)
				{
					case (Device.PromptResults.ApprovedAndShown):
						setVisibility = RFServerWrapper.RFServerWrapperDeviceStartupVisibility.ShowWindowOnDeviceExpand;
						break;

					case (Device.PromptResults.ApprovedAndHidden):
						setVisibility = RFServerWrapper.RFServerWrapperDeviceStartupVisibility.DoNotShowWindowOnDeviceExpand;
						break;

					default:
						break;
				}
				SetDeviceStartupVisibility(device, setVisibility, true);
			}
			SetDeviceIsFullyConnected(device);
			CreateOrUpdateDeviceWindow(device);
		}


		bool CheckDeviceSavedStartupVisibility(Device device, bool promptedByCore)
		{
			// Returns true when the device may connect now. Webcams, local displays and every
			// device in non-prompt modes always may. Otherwise the remembered result, or an entry
			// consumed from the approval table, decides; without either, the device is parked in
			// ConnectedDevicesWaitingOnPrompt.
			if (device.DeviceCategory == Device.DeviceCategories.Webcam || device.DeviceCategory == Device.DeviceCategories.LocalDisplay)
			{
				return true;
			}
			if (ReflectorSettings.OnConnection != RFServerWrapper.RFServerWrapperDeviceStartupVisibility.PromptToAllow)
			{
				return true;
			}
			bool isPromptedAndApproved = true;
			RFServerWrapper.RFServerWrapperDeviceStartupVisibility? setVisibility = null;
			if (device.IsPromptResultRemembered == true || CheckDevicesPromptedAndApproved(device, promptedByCore) == true)
			{
				Logger.P("[UX] [APRVPRMT] Device " + device.Name + " has previous prompt to approve choice " + device.PromptResult);
				switch (device.PromptResult)
				{
					// A remembered "disconnect" answer closes the connection at once, so the
					// device never reaches the waiting list.
					case (Device.PromptResults.Disconnected):
						isPromptedAndApproved = false;
						CloseConnection(device.ClientIndex, false, device, null);
						break;

					case (Device.PromptResults.ApprovedAndHidden):
						setVisibility = RFServerWrapper.RFServerWrapperDeviceStartupVisibility.DoNotShowWindowOnDeviceExpand;
						break;

					case (Device.PromptResults.ApprovedAndShown):
						setVisibility = RFServerWrapper.RFServerWrapperDeviceStartupVisibility.ShowWindowOnDeviceExpand;
						break;

					// Any other remembered result, such as NotYetPrompted, means no answer yet.
					// The device is parked without opening the prompt from this branch.
					default:
						isPromptedAndApproved = false;
						if (ConnectedDevicesWaitingOnPrompt.ContainsKey(device.ClientIndex) == false)
						{
							Logger.P("[UX] [APRVPRMT] Adding device " + device.Name + " to list of waiting on prompt");
							ConnectedDevicesWaitingOnPrompt.Add(device.ClientIndex, device);
						}
						break;
				}
				// Once a device is approved, its entry is removed from an open prompt window, so
				// the user is not asked about it again.
				if (isPromptedAndApproved == true && DevicePromptWindowInstance != null)
				{
					DevicePromptWindowInstance.RemoveDevice(device.ClientIndex);
				}
			}
			else
			{
				Logger.P("[UX] [APRVPRMT] Device " + (string.IsNullOrEmpty(device.Name) ? "[null]" : device.Name) + " doesn't have previous prompt to approve choice");
				isPromptedAndApproved = false;
				if (ConnectedDevicesWaitingOnPrompt.ContainsKey(device.ClientIndex) == false)
				{
					Logger.P("[UX] [APRVPRMT] Adding device " + device.Name + " to list of waiting on prompt");
					ConnectedDevicesWaitingOnPrompt.Add(device.ClientIndex, device);
					// When the core is prompting, the caller shows the prompt instead, as
					// CheckDeviceStartupVisibility does.
					if (promptedByCore == false)
					{
						ShowPromptToApproveWindow(device);
					}
				}
			}
			if (setVisibility.HasValue == true)
			{
				SetDeviceStartupVisibility(device, setVisibility.Value, true);
			}
			return isPromptedAndApproved;
		}


		bool CheckDevicesPromptedAndApproved(Device device, bool promptedByCore)
		{
			if (device == null)
			{
				return false;
			}
			// Finds a remembered approval for the device by any of its three ids. A matching entry
			// is removed and its result is copied onto the device.
			if (DevicesPromptedAndApproved == null || DevicesPromptedAndApproved.Count == 0)
			{
				return false;
			}
			int size = 3;
			string clientVid = null;
			string deviceId = null;
			string serialNumber = null;
			device.GetPossibleIds(out clientVid, out deviceId, out serialNumber);
			if (string.IsNullOrWhiteSpace(clientVid) && string.IsNullOrWhiteSpace(deviceId) && string.IsNullOrWhiteSpace(serialNumber))
			{
				// A device with no ids cannot be matched. It is prompted here unless the core is
				// prompting.
				if (promptedByCore == false)
				{
					Logger.P("[UX] [REMDVCS] [APRVPRMT] Unable to get any ids about device.  Must prompt user to approve.");
					ShowPromptToApproveWindow(device);
				}
				return false;
			}
			Device.PromptResults promptResult = Device.PromptResults.NotYetPrompted;
			bool foundMatch = false;
			string[] foundMatchedItem = null;
			string matchedOn = null;
			bool foundClientVidMatch = false;
			bool foundDeviceIdMatch = false;
			bool foundSerialNumberMatch = false;
			foreach (KeyValuePair<string[], Device.PromptResults> kvp in DevicesPromptedAndApproved)
			{
				string[] storedIds = kvp.Key;
				if (storedIds.Count() == size)
				{
					// Any one equal, non-empty id position counts as a match, and the first such entry ends
					// the search.
					if ((string.IsNullOrEmpty(clientVid) == false && storedIds[0] == clientVid) || (string.IsNullOrEmpty(deviceId) == false && storedIds[1] == deviceId) || (string.IsNullOrEmpty(serialNumber) == false && storedIds[2] == serialNumber))
					{
						foundMatch = true;
						foundMatchedItem = storedIds;
						promptResult = kvp.Value;
						// matchedOn prefers clientVid, then deviceId, then serialNumber. For
						// example, a stored entry ["A","B","C"] checked against ids (null, "B",
						// "C") matches, sets matchedOn to "B", and sets both the deviceId and
						// serial-number flags.
						if (string.IsNullOrEmpty(clientVid) == false && storedIds[0] == clientVid)
						{
							foundClientVidMatch = true;
							matchedOn = clientVid;
						}
						if (string.IsNullOrEmpty(deviceId) == false && storedIds[1] == deviceId)
						{
							foundDeviceIdMatch = true;
							if (string.IsNullOrEmpty(matchedOn) == true)
							{
								matchedOn = deviceId;
							}
						}
						if (string.IsNullOrEmpty(serialNumber) == false && storedIds[2] == serialNumber)
						{
							foundSerialNumberMatch = true;
							if (string.IsNullOrEmpty(matchedOn) == true)
							{
								matchedOn = serialNumber;
							}
							break;
						}
						break;
					}
				}
			}
			Logger.P("[UX] [REMDVCS] [APRVPRMT] Results from check for current session device: " + promptedByCore + ", " + foundMatch + ", " + foundClientVidMatch + ", " + foundDeviceIdMatch + ", " + foundSerialNumberMatch);
			if (foundMatch == false || foundMatchedItem == null || string.IsNullOrWhiteSpace(matchedOn))
			{
				return false;
			}
			// The matched entry is consumed before its result is judged, so each remembered
			// approval is used for at most one reconnect, even when it is then refused.
			DevicesPromptedAndApproved.Remove(foundMatchedItem);
			if (promptResult == Device.PromptResults.NotYetPrompted)
			{
				ReflectorSettings.LogRememberedDevicesWriteLine(" [APRVPRMT] Found prompted and approved device that was somehow not yet prompted: " + device.ToString());
				return false;
			}
			// When this app does the prompting and the serial number did not match, the approval
			// holds only if the device disconnected within DEVICERECONNECTGRACEPERIOD
			// milliseconds. For a disconnect at time T and a grace period G, the approval is
			// accepted while now is no later than T + G. With no recorded disconnect time, the
			// approval is accepted.
			if (promptedByCore == false && foundSerialNumberMatch == false)
			{
				DateTime? lastConnect = null;
				GetDeviceLastDisconnectTime(device, out lastConnect);
				if (lastConnect.HasValue)
				{
					DateTime lastConnectTime = lastConnect.Value;
					ReflectorSettings.LogRememberedDevicesWriteLine(" [APRVPRMT] Device last connected " + lastConnect);
					if (lastConnectTime.AddMilliseconds(DEVICERECONNECTGRACEPERIOD) < DateTime.Now)
					{
						ReflectorSettings.LogRememberedDevicesWriteLine(" [APRVPRMT] Found prompted and approved device, but it last disconnected too long ago: " + device.ToString());
						Logger.P("[UX] [REMDVCS] [APRVPRMT] Disconnecting device " + device.Name + " because it was last conected too long ago");
						CloseConnection(device.ClientIndex, false);
						return false;
					}
				}
			}
			ReflectorSettings.LogRememberedDevicesWriteLine(" [APRVPRMT] Found prompted and approved device " + device.ToString());
			device.PromptResult = promptResult;
			return true;
		}


		bool CheckIfRestartBroadcastRequired()
		{
			// Returns true when a valid broadcast interface is Up now but was not Up in the stored
			// states, or when it has no stored state at all. The search ends at the first such
			// interface. Without a network, or without stored states, the result is false.
			bool restartBroadcast = false;
			if (NetworkInterface.GetIsNetworkAvailable() == true && BroadcastNetworkInterfaceStates != null)
			{
				NetworkInterface[] networks = NetworkInterface.GetAllNetworkInterfaces();
				foreach (NetworkInterface network in networks)
				{
					if (CheckIfValidBroadcastInterface(network) == true)
					{
						if (BroadcastNetworkInterfaceStates.ContainsKey(network.Id))
						{
							OperationalStatus previousState = BroadcastNetworkInterfaceStates[network.Id];
							if (network.OperationalStatus == OperationalStatus.Up && previousState != OperationalStatus.Up)
							{
								restartBroadcast = true;
								// StoreStateOfBroadcastNetworkInterfaces is called before true is
								// returned, so the next call compares against states taken at this
								// point.
								StoreStateOfBroadcastNetworkInterfaces();
								break;
							}
						}
						else
						{
							Logger.V(TAG, "[UX] [NETPROPS] Needs to restart broadcast");
							restartBroadcast = true;
							StoreStateOfBroadcastNetworkInterfaces();
							break;
						}
					}
				}
			}
			if (restartBroadcast == false)
			{
				Logger.V(TAG, "[UX] [NETPROPS] No need to restart broadcast");
			}
			return restartBroadcast;
		}
		#endregion
	}
}
