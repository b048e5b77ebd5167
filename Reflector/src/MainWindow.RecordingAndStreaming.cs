/*
 * Static helpers on the main window that pass recording, live-streaming, voice-over, webcam,
 * network-interface and device-approval actions to the shared ServerWrapper. They also keep the
 * main window header and every open DeviceWindow header in step with that state. The helpers share
 * static state: IsLiveStreaming, IsVoiceOverOn, IsWebcamOn, the selected audio and webcam devices,
 * and the AudioInputDevices and WebcamDevices dictionaries. Changing a selection persists the
 * chosen Id to ReflectorSettings, or "[NULL]" when nothing is selected. Starting a live stream
 * with alertRecordingEngine set reads the encoding type, endpoint and stream name from
 * LiveStreamDataInstance for each visible client.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;

using Squirrels;
using SquirrelsWPFControls;
using SquirrelsWPFObjects;

using RFServerWrapper;
using System.Windows.Threading;

namespace Reflector
{
	public partial class MainWindow : Window, IRFServerWrapperCallback, ISQLicenseValidationCallback
	{

		/// <summary>
		/// Returns the wrapper's success flag unchanged and touches no window state;
		/// RendererVideoSetSize below works the same way.
		/// </summary>
		internal static bool RendererVideoSetAdapterPoint( int clientIndex, int xPoint, int yPoint )
		{
			bool result = ServerWrapper.RendererVideoSetAdapterPoint( clientIndex, xPoint, yPoint );

			return result;
		}

		internal static bool RendererVideoSetSize( int clientIndex, int width, int height )
		{
			bool result = ServerWrapper.RendererVideoSetWindowSize( clientIndex, width, height );

			return result;
		}

		/// <summary>
		/// Builds two lists of native interfaces from the NetworkInterfaces entries whose Id is in
		/// includeKeys or priorityKeys. One interface can land in both lists. For example,
		/// includeKeys {A,B} with priorityKeys {B} sends [A,B] and [B].
		/// </summary>
		internal static void SaveNetworkInterfaces( List<string> includeKeys, List<string> priorityKeys )
		{
			Logger.P( "[UX] Saving network interfaces" );

			List<RFWinNetworkInterface> interfacesToSend = null;
			List<RFWinNetworkInterface> priorityInterfacesToSend = null;

			// When the specific-interfaces setting is off, or no interfaces are known, both lists
			// stay null and null is what the wrapper receives.
			if( ReflectorSettings.UseSpecificNetworkInterfaces && NetworkInterfaces != null && NetworkInterfaces.Count > 0 )
			{
				foreach( RFNetworkInterface rfinterface in NetworkInterfaces.Values )
				{
					if( includeKeys != null && includeKeys.Contains( rfinterface.Id ) )
					{
						// Lists are created only on the first match, so a list with no matches
						// reaches the wrapper as null rather than empty.
						if( interfacesToSend == null )
						{
							interfacesToSend = new List<RFWinNetworkInterface>();
						}
						interfacesToSend.Add( rfinterface.NativeInterface );
						Logger.P( "[UX] [PREFS] Setting enabled interface: " + rfinterface.NativeInterface );
					}
					if( priorityKeys != null && priorityKeys.Contains( rfinterface.Id ) )
					{
						if( priorityInterfacesToSend == null )
						{
							priorityInterfacesToSend = new List<RFWinNetworkInterface>();
						}
						priorityInterfacesToSend.Add( rfinterface.NativeInterface );
						Logger.P( "[UX] [PREFS] Setting priority interface: " + rfinterface.NativeInterface );
					}
				}
			}

			MainWindow.ServerWrapper.SetNetworkInterfaces( interfacesToSend, priorityInterfacesToSend );
		}

		internal static void SeekVideo( Device device, double time )
		{
			MainWindowInstance.SeekVideoForDevice( device, time );
		}

		internal static void SetForcedOrientation( Device device, RFServerWrapperDeviceOrientation forcedOrientation, RFServerWrapperCurrentlyStreaming currentlyStreaming )
		{
			ServerWrapper.SetClientForcedOrientation( device.Client, forcedOrientation, currentlyStreaming );
		}

		/// <summary>
		/// RecordingMode is switched to Broadcast on every call, whether streaming starts or stops.
		/// alertRecordingEngine decides whether the recording engine is also started or stopped, or
		/// only the UI is updated.
		/// </summary>
		internal static void SetIsLiveStreaming( bool isLiveStreaming, bool alertRecordingEngine )
		{
			MainWindowInstance.RecordingMode = RecordMode.Broadcast;
			if( isLiveStreaming )
			{
				MainWindow.IsLiveStreaming = isLiveStreaming;
				if( alertRecordingEngine )
				{
					StartLiveStream();
				}
				MainWindowInstance.RecordModeBroadcastIconOnImage.Visibility = Visibility.Visible;

				MainWindowInstance.RecordModeButtonTextBlock.Text = Reflector.Properties.Resources.Stop;	
				MainWindowInstance.RecordModeSelectionViewbox.IsEnabled = false;

				// While streaming, per-device record buttons are disabled and hidden so a separate
				// recording cannot be started alongside the broadcast.
				if( DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count > 0 )
				{
					foreach( DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values )
					{
						deviceWindow.HeaderRecordButton.IsEnabled = false;

						deviceWindow.HeaderRecordButton.Visibility = Visibility.Collapsed;
					}
				}
			}
			else
			{
				MainWindow.IsLiveStreaming = isLiveStreaming;
				MainWindowInstance.RecordModeBroadcastIconOnImage.Visibility = Visibility.Hidden;

				MainWindowInstance.RecordModeButtonTextBlock.Text = Reflector.Properties.Resources.Broadcast;
				MainWindowInstance.RecordModeSelectionViewbox.IsEnabled = true;

				// An open setup window is told to end its stream, with true passed to
				// EndLiveStream.
				if( MainWindowInstance.LiveStreamSetupWindowInstance != null )
				{
					MainWindowInstance.LiveStreamSetupWindowInstance.EndLiveStream( true );
				}

				// Only with alertRecordingEngine set does each open window get its timer reset to
				// zero and stopped, its device flagged as not recording, and its record controls
				// restored.
				if( alertRecordingEngine )
				{
					MainWindow.IsLiveStreaming = false;
					if( DeviceWindow.OpenDeviceWindows != null )
					{
						foreach( DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values )
						{
							deviceWindow.RecordingRunningTime = 0;
							deviceWindow.RecordingTimer.Stop();
							deviceWindow.Device.IsRecording = false;
							deviceWindow.HeaderMirroringControlsGrid.Visibility = Visibility.Collapsed;
							deviceWindow.HeaderRecordGrid.Visibility = Visibility.Visible;
							deviceWindow.HeaderRecordButton.Visibility = Visibility.Visible;
							deviceWindow.HeaderRecordButton.IsEnabled = true;

							// Only clients currently visible are told to stop recording; hidden
							// ones get just the UI reset.
							if( deviceWindow.Device.ClientIsVisible )
							{
								ServerWrapper.StopRecordingClient( deviceWindow.Device.ClientIndex );
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The flag is stored before the engine call so that the device windows refreshed
		/// afterwards read the new value. StartRecordingVoiceOver stops voice-over instead when no
		/// audio source is selected, so turning it on without a source leaves it stopped.
		/// </summary>
		internal static void SetIsVoiceOverOn( bool isVoiceOverOn )
		{
			MainWindow.IsVoiceOverOn = isVoiceOverOn;
			if( isVoiceOverOn )
			{
				MainWindowInstance.HeaderAudioButtonAudioOnImage.Visibility = Visibility.Visible;
				MainWindowInstance.HeaderAudioButtonAudioOnImage.ToolTip = Reflector.Properties.Resources.DisableVoiceover;
				StartRecordingVoiceOver();
			}
			else
			{
				MainWindowInstance.HeaderAudioButtonAudioOnImage.Visibility = Visibility.Hidden;
				MainWindowInstance.HeaderAudioButtonAudioOnImage.ToolTip = Reflector.Properties.Resources.EnableVoiceover;
				StopRecordingVoiceOver();
			}

			if( DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count > 0 )
			{
				foreach( DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values )
				{
					deviceWindow.RefreshVoiceRecordingState();
				}
			}
		}

		/// <summary>
		/// Shows or hides the webcam-on icon, toggles camera recording in the wrapper, and swaps
		/// the tooltip to offer the opposite action.
		/// </summary>
		internal static void SetIsWebcamOn( bool isWebcamOn )
		{
			MainWindow.IsWebcamOn = isWebcamOn;
			if( isWebcamOn )
			{
				MainWindowInstance.HeaderWebcamButtonWebcamOnImage.Visibility = Visibility.Visible;
				StartWebcam();
				MainWindowInstance.HeaderWebcamButtonWebcamOnImage.ToolTip = Reflector.Properties.Resources.DisableWebcam;
			}
			else
			{
				MainWindowInstance.HeaderWebcamButtonWebcamOnImage.Visibility = Visibility.Hidden;
				StopWebcam();
				MainWindowInstance.HeaderWebcamButtonWebcamOnImage.ToolTip = Reflector.Properties.Resources.EnableWebcam;
			}
		}

		/// <summary>
		/// Keeps at most one audio device marked IsSelected, matching by Id, and persists the
		/// choice. The wrapper is not called here; the selected Id is used later when voice-over
		/// recording starts.
		/// </summary>
		internal static void SetSelectedAudioSource( RFWinAudioInputDevice audioSource )
		{
			Logger.P("Audio source selected: " + ( ( audioSource == null ) ? "null" : audioSource.Name ) );
			MainWindow.SelectedAudioInputDevice = audioSource;
			if(audioSource == null)
			{
				// Clearing the source also turns voice-over off, which stops voice-over in the
				// wrapper and refreshes every open device window.
				SetIsVoiceOverOn( false );
				foreach( RFWinAudioInputDevice inDevice in AudioInputDevices.Values )
				{
					inDevice.IsSelected = false;
				}
			}
			else
			{
				audioSource.IsSelected = true;
				foreach( RFWinAudioInputDevice inDevice in AudioInputDevices.Values )
				{
					if( inDevice.Id != audioSource.Id )
					{
						inDevice.IsSelected = false;
					}
				}
				// The audio-on icon is shown again only if voice-over was already on, so selecting
				// a source never turns voice-over on by itself.
				if( MainWindow.IsVoiceOverOn )
				{
					MainWindowInstance.HeaderAudioButtonAudioOnImage.Visibility = Visibility.Visible;
				}
			}

			if( audioSource == null )
			{
				// "[NULL]" is written as a marker so the setting records an explicit choice of no
				// device.
				ReflectorSettings.LastRecordingInputDevice = "[NULL]";
			}
			else
			{
				ReflectorSettings.LastRecordingInputDevice = audioSource.Id;
			}
			ReflectorSettings.SaveSettings();
		}

		/// <summary>
		/// Returns early when the requested device equals the current selection, so reselecting it
		/// neither resends it to the wrapper nor saves settings again.
		/// </summary>
		internal static void SetSelectedWebcamSource( RFWinWebcamDevice webcamSource )
		{
			if( SelectedWebcamDevice == webcamSource )
			{
				return;
			}

			MainWindow.SelectedWebcamDevice = webcamSource;
			// The wrapper receives the new device, including null, before the UI and selection
			// flags are updated.
			ServerWrapper.SetCameraCaptureDevice( webcamSource );

			if( webcamSource == null )
			{
				// A null webcam turns the webcam off, which also stops camera recording through
				// StopWebcam.
				SetIsWebcamOn( false );
				foreach( RFWinWebcamDevice inWebcam in WebcamDevices.Values )
				{
					inWebcam.IsSelected = false;
				}
			}
			else
			{
				webcamSource.IsSelected = true;
				foreach( RFWinWebcamDevice inWebcam in WebcamDevices.Values )
				{
					if( inWebcam.Id != webcamSource.Id )
					{
						inWebcam.IsSelected = false;
					}
				}
				if( MainWindow.IsWebcamOn )
				{
					MainWindowInstance.HeaderWebcamButtonWebcamOnImage.Visibility = Visibility.Visible;
				}
			}

			if( webcamSource == null )
			{
				ReflectorSettings.LastWebcamDevice = "[NULL]";
			}
			else
			{
				ReflectorSettings.LastWebcamDevice = webcamSource.Id;
			}
			ReflectorSettings.SaveSettings();
		}

		/// <summary>
		/// For each open device window, restarts its running time from zero, shows its mirroring
		/// controls and flags its device as recording. Only clients that are visible are asked to
		/// record, carrying the live-stream encoding type, endpoint and stream name.
		/// </summary>
		private static void StartLiveStream()
		{
			foreach( DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values )
			{
				deviceWindow.Visibility = Visibility.Collapsed;
				deviceWindow.Visibility = Visibility.Visible;
				deviceWindow.MinWidth = 190;
				deviceWindow.RecordingRunningTime = 0;
				deviceWindow.RecordingTimer.Start();
				deviceWindow.HeaderMirroringControlsGrid.Visibility = Visibility.Visible;
				deviceWindow.Device.IsRecording = true;

				if( deviceWindow.Device.ClientIsVisible )
				{
					// The second argument is true unless the recording mode is BestForAppStore,
					// matching StartRecordingClient.
					ServerWrapper.StartRecordingClientWithUserInfo( deviceWindow.Device.ClientIndex, ReflectorSettings.RecordingMode != ReflectorSettings.RFRecordingMode.RFRecordingModeBestForAppStore, LiveStreamDataInstance.EncodingType.ToString(), LiveStreamDataInstance.StreamEndpoint, LiveStreamDataInstance.StreamName );
				}
			}
		}

		/// <summary>
		/// Voice-over is started before client recording, and only when both a source is selected
		/// and voice-over is on. UpdateRecordingState is then called to refresh the recording
		/// state.
		/// </summary>
		internal static void StartRecordingClient( int clientIndex )
		{
			if( SelectedAudioInputDevice != null && IsVoiceOverOn )
			{
				ServerWrapper.StartRecordingVoiceOver( SelectedAudioInputDevice.Id );
			}
			ServerWrapper.StartRecordingClient( clientIndex, ReflectorSettings.RecordingMode != ReflectorSettings.RFRecordingMode.RFRecordingModeBestForAppStore );
			UpdateRecordingState();
		}

		internal static void StartRecordingVoiceOver()
		{
			if( SelectedAudioInputDevice == null )
			{
				ServerWrapper.StopRecordingVoiceOver();
				return;
			}
			ServerWrapper.StartRecordingVoiceOver( SelectedAudioInputDevice.Id );
		}

		private static void StartWebcam()
		{
			ServerWrapper.ToggleCameraRecording( true );
		}

		public static void StopLiveStream()
		{
		}

		/// <summary>
		/// Remembers which window stopped in DeviceWindowThatStoppedRecording before telling the
		/// wrapper. It then scans the other open windows; for example, with windows A and B
		/// recording, stopping A finds B still recording, so voice-over continues.
		/// </summary>
		internal static void StopRecordingClient( int clientIndex, DeviceWindow deviceWindow )
		{
			DeviceWindowThatStoppedRecording = deviceWindow;
			ServerWrapper.StopRecordingClient( clientIndex );

			bool anotherDeviceIsRecording = false;
			foreach( DeviceWindow otherDeviceWindow in DeviceWindow.OpenDeviceWindows.Values )
			{
				if( otherDeviceWindow != deviceWindow && otherDeviceWindow.Device.IsRecording )
				{
					anotherDeviceIsRecording = true;
					break;
				}
			}

			//Voice-over keeps running while another device is still recording
			if( !anotherDeviceIsRecording )
			{
				ServerWrapper.StopRecordingVoiceOver();
			}

			// During a live stream the recording state is not refreshed here, since
			// SetIsLiveStreaming manages the UI for that mode.
			if( !IsLiveStreaming )
			{
				UpdateRecordingState();
			}
		}

		internal static void StopRecordingVoiceOver()
		{
			ServerWrapper.StopRecordingVoiceOver();
		}

		private static void StopWebcam()
		{
			ServerWrapper.ToggleCameraRecording( false );
		}

		/// <summary>
		/// Syncs AudioInputDevices with the wrapper's current list by mark and sweep. Every device
		/// seen in this pass is stamped with the same `now` value. New devices are added with
		/// IsSelected taken from the current selection. Existing entries are updated in place, so
		/// their object and IsSelected flag are kept.
		/// </summary>
		private static void UpdateAudioInputDevices()
		{
			DateTime now = DateTime.Now;

			List<RFWinAudioInputDevice> audioInputDevices = MainWindow.ServerWrapper.GetAudioInputDevices();
			if( audioInputDevices != null && audioInputDevices.Count > 0 )
			{
				foreach( RFWinAudioInputDevice audioDevice in audioInputDevices )
				{
					if( AudioInputDevices.ContainsKey( audioDevice.Id ) == false )
					{
						if( SelectedAudioInputDevice != null && audioDevice.Id == SelectedAudioInputDevice.Id )
						{
							audioDevice.IsSelected = true;
						}
						else
						{
							audioDevice.IsSelected = false;
						}
						audioDevice.LastUpdated = now;
						AudioInputDevices.Add( audioDevice.Id, audioDevice );
					}
					else
					{
						RFWinAudioInputDevice existingAudioDevice = AudioInputDevices[ audioDevice.Id ];
						existingAudioDevice.Name = audioDevice.Name;
						existingAudioDevice.Bus = audioDevice.Bus;
						existingAudioDevice.LastUpdated = now;
					}
				}

				List<RFWinAudioInputDevice> audioInputDevicesToRemove = new List<RFWinAudioInputDevice>();
				foreach( RFWinAudioInputDevice audioDevice in AudioInputDevices.Values )
				{
					// Any entry whose stamp differs from this pass's `now` was not reported this
					// time. Entries are collected first because the dictionary cannot be changed
					// while it is being enumerated.
					if( audioDevice.LastUpdated != now )
					{
						audioInputDevicesToRemove.Add( audioDevice );
					}
				}
				if( audioInputDevicesToRemove.Count > 0 )
				{
					foreach( RFWinAudioInputDevice audioDevice in audioInputDevicesToRemove )
					{
						//Need to remove this device from being selected device, otherwise
						//application is unable to know which audio input device to use.
						if( SelectedAudioInputDevice != null && audioDevice.Id == SelectedAudioInputDevice.Id )
						{
							// This also turns voice-over off and saves "[NULL]" as the last
							// recording input device.
							SetSelectedAudioSource( null );
						}
						AudioInputDevices.Remove( audioDevice.Id );
					}
				}

				if( audioInputDevices.Count >= 1 )
				{
					MainWindowInstance.HeaderAudioSourceSelectionButton.Visibility = Visibility.Visible;
					MainWindowInstance.HeaderAudioSourceSelectionButton.IsEnabled = true;
				}
				else
				{
					MainWindowInstance.HeaderAudioSourceSelectionButton.Visibility = Visibility.Hidden;
					MainWindowInstance.HeaderAudioSourceSelectionButton.IsEnabled = false;
				}
				MainWindowInstance.HeaderAudioButton.ToolTip = Reflector.Properties.Resources.EnableVoiceover;
				MainWindowInstance.HeaderAudioButton.IsEnabled = true;
			}
			else
			{
				// When the wrapper returns null or an empty list, all known devices are dropped
				// and the voice-over and source-selection buttons are disabled.
				Logger.P( "No audio input devices" );
				AudioInputDevices.Clear();
				MainWindowInstance.HeaderAudioButton.IsEnabled = false;
				MainWindowInstance.HeaderAudioSourceSelectionButton.Visibility = Visibility.Hidden;
				MainWindowInstance.HeaderAudioSourceSelectionButton.IsEnabled = false;
				MainWindowInstance.HeaderAudioSourceSelectionButton.ToolTip = Reflector.Properties.Resources.NoMicrophoneDetected;
			}
		}

		/// <summary>
		/// Applies a prompt result to a device. Disconnected and NotYetPrompted close the
		/// connection; any other result marks the device fully connected and creates or updates its
		/// window. The startup visibility defaults to AvailableToMirror, becomes
		/// HiddenUntilUnhidden for InvalidCertificate, and HiddenUntilApproved for
		/// ApprovedAndHidden.
		/// </summary>
		internal static void UpdateDeviceFromPromptWindow( Device device)
		{
			bool deviceIsFullyConnected = true;
			if( device.PromptResult == Device.PromptResults.Disconnected || device.PromptResult == Device.PromptResults.NotYetPrompted )
			{
				deviceIsFullyConnected = false;
			}

			RFServerWrapperDeviceStartupVisibility visibility = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityAvailableToMirror;
			if( device.PromptResult == Device.PromptResults.InvalidCertificate )
			{
				visibility = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityHiddenUntilUnhidden;
			}
			if( device.PromptResult == Device.PromptResults.ApprovedAndHidden )
			{
				visibility = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityHiddenUntilApproved;
			}

			// Visibility and the approved-device list are updated with the device as passed in,
			// before any waiting entry is merged.
			MainWindowInstance.SetDeviceStartupVisibility( device, visibility, true );
			MainWindowInstance.AddPromptedAndApprovedDevice( device );

			// If a device with the same ClientIndex is waiting on a prompt, the result and its
			// remembered flag are copied onto that waiting instance. That instance is then removed
			// from the waiting list.
			if( MainWindowInstance.ConnectedDevicesWaitingOnPrompt.ContainsKey( device.ClientIndex ) )
			{
				Device foundDevice = MainWindowInstance.ConnectedDevicesWaitingOnPrompt[ device.ClientIndex ];
				foundDevice.PromptResult = device.PromptResult;
				foundDevice.IsPromptResultRemembered = device.IsPromptResultRemembered;
				// From here on the waiting instance, not the prompt's copy, is the one connected
				// or closed.
				device = foundDevice;

				Logger.P( "[UX] [APRVPRMT] Removing device " + ( String.IsNullOrEmpty( device.Name ) ? "[null]" : device.Name ) + " from list of waiting on prompt (got prompt result)" );
				MainWindowInstance.ConnectedDevicesWaitingOnPrompt.Remove( device.ClientIndex );
			}
			if( deviceIsFullyConnected )
			{
				MainWindowInstance.SetDeviceIsFullyConnected( device );
				MainWindowInstance.CreateOrUpdateDeviceWindow( device );
			}
			else
			{
				CloseConnection( device.ClientIndex, false, device, null );
			}
		}
	}
}
