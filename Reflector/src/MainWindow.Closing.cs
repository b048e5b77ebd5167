/*
 * Handles the receiver window's shutdown, along with several timer handlers and small helpers in
 * the same partial class. CloseReflector runs one guarded teardown in a fixed order: it sets the
 * closing flags, shuts down the core, invokes StartCloseHangTimer, closes owned windows, stops
 * streaming and connections, stops and joins the server thread, destroys the native server, then
 * closes the window and forces app shutdown. CloseHangTimer's tick also forces shutdown if that
 * sequence stalls. The other members poll for work-area changes, run device-window layout off the
 * UI thread, decide whether to auto-pair, filter network interfaces, and push AirPlay and color
 * state to the connection window.
 */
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
		static private void SystemEvents_TimeChanged(object sender, EventArgs e)
		{
			Logger.I(TAG, "System event time changed.");
			// Clears cached time zone data so later conversions pick up the changed system
			// settings.
			TimeZoneInfo.ClearCachedData();
		}

		private void CheckDisplaySizesTimer_Tick(object sender, EventArgs e)
		{
			// Polls for a working-area change (for example the taskbar moving or resizing).
			// DisplaySettingsChanged does not report that, and the recheck runs at Background
			// priority.
			// Compares against the area stored by the last CheckDisplaySizes; once that call
			// refreshes it, later ticks do nothing until the work area changes again.
			if (PrimaryScreenWorkingArea != System.Windows.Forms.Screen.PrimaryScreen.WorkingArea)
			{
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
				{
					CheckDisplaySizes();
					// Screens are re-read only after CheckDisplaySizes has run on the same
					// dispatcher pass.
					DeviceWindow.GetScreens();
				}
				));
			}
		}

		private void CloseHangTimer_Tick(object sender, EventArgs e)
		{
			// Stopping first makes the tick one-shot, so ForceAppShutdown is not reached a second
			// time.
			CloseHangTimer.Stop();
			Logger.E(TAG, "[UX] [CLOSE] There was a hang while closing.  The timer has fired to fix the issue and stop the app");
			ForceAppShutdown();
		}

		private void UpdateDeviceWindowLayoutTimer_Tick(object sender, EventArgs e)
		{
			UpdateDeviceWindowLayoutTimer.Stop();
			// The force flag is read and cleared before the async call, so a request made during
			// this layout sets it afresh for the next tick.
			bool forceArrange = UpdateDeviceWindowLayoutForceArrange;
			UpdateDeviceWindowLayoutForceArrange = false;
			UpdateDeviceWindowLayoutAsyncDelegate _async = new UpdateDeviceWindowLayoutAsyncDelegate(UpdateDeviceWindowLayoutDoLayout);
			// Delegate BeginInvoke runs the layout on a thread-pool thread, and the delegate
			// itself is the state object handed to AsyncDelegateDidCallback.
			_async.BeginInvoke(forceArrange, AsyncDelegateDidCallback, _async);
		}

		/// <summary>
		/// Returns true only when an auto-pair attempt was started. With a deployment code that is
		/// overridden, it returns false and does not fall back to the stored pairing code.
		/// </summary>
		private Boolean CheckIfNeedToPairWithPreGeneratedInfo()
		{
			Logger.V(TAG, "[UX] [DT] [STATUS] [PAIR] [AUTOPAIR] Checking if need to auto-pair");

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
						// Only this branch loads the registry pairing code and token before
						// attempting.
						DittoPairingWindowInstance.SetPairingCodeAndToken(ReflectorRegistrySettings.DittoPairingCode, ReflectorRegistrySettings.DittoPairingToken);
						DittoPairingWindowInstance.AttemptToAutoPair();
						return true;
					}
				}
			}
			return false;
		}

		private bool CheckIfValidBroadcastInterface(NetworkInterface networkInterface)
		{
			// Only Ethernet and Wi-Fi interfaces pass this check.
			if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
			{
				if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
				{
					return false;
				}
			}

			try
			{
				// Each address family is read only to see whether querying the IP properties
				// throws. An interface with no unicast addresses still returns true.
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

		private void CloseDittoMainWindow()
		{
			if (DittoMainWindowInstance != null)
			{
				Logger.V(TAG, "[UX] [DT] [CONNWND] Closing connection info window.");
				DittoMainWindowInstance.SetWindowFullscreenMode(false);
				DittoMainWindowInstance.WasAutoClosed = true;
				DittoMainWindowInstance.Close();
			}

			// ParentWindow is cleared even when there is no connection window. The pairing close
			// below clears it only if it points at the pairing window.
			ParentWindow = null;
		}

		private void CloseDittoPairingWindow()
		{
			if (DittoPairingWindowInstance != null)
			{
				Logger.V(TAG, "[DT] [UX] [PAIRWND] Closing pairing window");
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
			// The check and set happen together under the lock, so only the first caller runs the
			// teardown and any later caller returns at once.
			lock (IsReflectorClosingLock)
			{
				if (IsReflectorClosing == true)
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
			// Both windows are allowed to close before the Close calls later in this sequence.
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

			// Invoke at Send priority runs StartCloseHangTimer synchronously before the blocking
			// sleeps and join below.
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
							// A failure on one owned window is logged, and the loop moves on to
							// the rest.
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
			// The session handler is unregistered only if it was registered.
			if (UserSessionChangedHandlerRegistered == true)
			{
				SquirrelsWindowsSystemFunctions.UnregisterSessionChangeHandler(this);
			}

			Logger.I(TAG, "[UX] [CLOSE] Stopping display checking timer");
			if (CheckDisplaySizesTimer != null)
			{
				CheckDisplaySizesTimer.Stop();
			}

			if (IsLiveStreaming)
			{
				Logger.P("[UX] [CLOSE] Stopping live streaming");

				SetIsLiveStreaming(false, true);

				Logger.P("[UX] [CLOSE] Live streaming stopped");

				// Fixed one-second pause. With live streaming and open connections, this and the
				// later sleep add two seconds in all to shutdown.
				System.Threading.Thread.Sleep(1000);
			}

			if (HasConnectedDevices == true)
			{
				Logger.I(TAG, "[UX] [CLOSE] Connections still active.  Closing connections");
				CloseAllConnections();
				Logger.I(TAG, "[UX] [CLOSE] Connections closed");
				// A one-second pause follows closing the connections and comes before the server
				// is stopped.
				Thread.Sleep(1000);
			}

			Logger.I(TAG, "[UX] [CLOSE] Stopping server");
			// The server is stopped before its thread is joined.
			ServerWrapper.NativeStop();
			Logger.I(TAG, "[UX] [CLOSE] Server stopped");

			//  Join the thread
			if (ServerThread != null)
			{
				Logger.I(TAG, "[UX] [CLOSE] Joining server thread");
				bool threadJoined = false;
				try
				{
					// Join waits at most DEVICERECONNECTGRACEPERIOD. A timeout or exception counts
					// as not joined, and ServerThread is cleared either way.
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
			// A failure to destroy the native server is only logged, so the window close and app
			// shutdown still run.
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
				// Close exceptions are swallowed so that ForceAppShutdown always runs.
				Close();
			}
			catch (Exception)
			{
			}
			ForceAppShutdown();
		}

		static private string GetLocalDeviceID()
		{
			// The order is the stored ID, then the system device ID, then a new "GENERATED-" GUID.
			// The result is stored on every call, so a generated ID persists and later calls
			// return it.
			string localDeviceID = SquirrelsProgramData.GetStoredValueForKey("LocalDeviceID", true);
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
		private void RefreshDittoMainWindowAirPlayStatus()
		{
			// Runs synchronously on the UI dispatcher and does nothing if the connection window is
			// not open.
			UiThreadDispatcher.Invoke(new System.Action(() =>
			{
				if (DittoMainWindowInstance == null) return;

				Boolean enableAirPlayIfPossible = true;
				// AirPlay stays enabled only if neither the user settings nor the config settings
				// disable it.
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
				// The branding color string from the server wrapper is passed on unchanged.
				string brandingColor = ServerWrapper.GetDittoBrandingBackgroundColor();
				SetDittoMainWindowBackgroundColor(brandingColor);
			}));
        }
	}
}
