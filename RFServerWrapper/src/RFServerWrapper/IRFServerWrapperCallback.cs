/*
 * Defines every notification the receiver engine sends to the program, so the engine only depends
 * on this interface and the program supplies the reactions. Clients are named in two ways:
 * per-client calls pass the int client index that DeviceWindow.OpenDeviceWindows is keyed by,
 * while connect, visibility and remote-update calls pass the whole RFWinClientConnection. Settings
 * arrive one value per call, each method carrying only the new value, and images arrive as raw
 * byte arrays rather than decoded bitmaps. Connect passes a connection object but disconnect
 * passes only an index, so an implementation has to keep its own index-to-client mapping to undo
 * what it built on connect.
 */
namespace RFServerWrapper
{
    /// <summary>
    /// Calls from the receiver engine to the program (MainWindow implements them).
    /// </summary>
    public interface IRFServerWrapperCallback
    {
        /// <summary>
        /// Takes no arguments, so the implementation decides itself which license message is
        /// cleared; the Wrong OS, Wrong Product and Wrong Version calls further down each set one
        /// of these states.
        /// </summary>
        void RFServerWarapperLicenseClearErrorMessage();
        void RFServerWrapperAudioHasAlbumArtwork(int clientIndex, byte[] bytes);
        void RFServerWrapperAudioHasSongInfo(int clientIndex, string artist, string album, string trackName);
        void RFServerWrapperAudioInputDeviceUpdated();
        /// <summary>
        /// The streaming state comes as a plain int, not as an enum, so an implementation has to
        /// cast or compare it to its own streaming-state type.
        /// </summary>
        void RFServerWrapperClientDidChangeStreamingState(int clientIndex, int currentlyStreaming);
        /// <summary>
        /// The full connection object is passed here, unlike the index-only disconnect below, so
        /// everything needed to create per-client state (such as a DeviceWindow) is present at this
        /// point.
        /// </summary>
        void RFServerWrapperClientDidConnect(RFWinClientConnection clientConnection);
        /// <summary>
        /// Only the index survives a disconnect; any window or renderer for that index has to be
        /// found through the implementation's own lookup.
        /// </summary>
        void RFServerWrapperClientDidDisconnect(int index);
        void RFServerWrapperClientNameChanged(int clientIndex);
        /// <summary>
        /// Passes the connection so the implementation can answer for that specific client; the
        /// interface has no return value, so any answer has to go back through another call into
        /// the engine.
        /// </summary>
        void RFServerWrapperClientWantsVisibilityPermission(RFWinClientConnection clientConnection);
        void RFServerWrapperDidStart();
        void RFServerWrapperDisableFullscreen();
        void RFServerWrapperDisplayCaptureToggled(bool enabled);
        void RFServerWrapperDittoAPIDeviceIDChanged(string apiDeviceID);
        void RFServerWrapperDittoAPITokenPrivateChanged(string apiTokenPrivate);
        void RFServerWrapperDittoAPITokenPublicChanged(string apiTokenPublic);
        /// <summary>
        /// Every field of the alert is passed as a separate argument; the times come as the strings
        /// updatedAtString and expirationTimeString, so any parsing into dates is left to the
        /// implementation.
        /// </summary>
        void RFServerWrapperDittoAlertStarted(string id, string language, string identifier, WinDTAlertStatus status, WinDTAlertMessageType messageType, string scope, string note, string eventString,
            string title, string responseType, string affectedArea, WinDTAlertCategory category, WinDTAlertUrgency urgency, WinDTAlertSeverity severity, string description, string instruction,
            string updatedAtString, string expirationTimeString);
        void RFServerWrapperDittoAlertStopped();
        void RFServerWrapperDittoAlertsEnabledChanged(bool areAlertsEnabled);
        void RFServerWrapperDittoBrandingBackgroundColorChanged(string backgroundColor);
        /// <summary>
        /// Both the image's location (imageUrl) and its bytes are passed, with imageType naming the
        /// format, so the implementation can show the bytes without fetching the URL.
        /// </summary>
        void RFServerWrapperDittoBrandingBackgroundImageChanged(string imageUrl, byte[] imageData, string imageType);
        void RFServerWrapperDittoBrandingCustomURLChanged(string customURL);
        void RFServerWrapperDittoBrandingLogoImageChanged(string imageUrl, byte[] imageData, string imageType);
        void RFServerWrapperDittoMirroringEnabledChanged(bool isMirroringEnabled);
        void RFServerWrapperDittoOnscreenCodePositionChanged(WinDTReceiverOnscreenCodePosition position);
        void RFServerWrapperDittoOrganizationNameChanged(string organizationName);
        void RFServerWrapperDittoPairingCodeChanged(string pairingCode);
        void RFServerWrapperDittoRoomCodeChanged(string roomCode);
        void RFServerWrapperDittoRoomNameChanged(string roomName);
        void RFServerWrapperDittoSettingsAdvancedAirPlayEnabledChanged(bool settingsAdvancedAirplayEnabled);
        void RFServerWrapperDittoSettingsAdvancedCastEnabledChanged(bool settingsAdvancedCastEnabled);
        void RFServerWrapperDittoSettingsAdvancedLaunchAtLoginChanged(bool settingsAdvancedLaunchAtLogin);
        void RFServerWrapperDittoSettingsAdvancedLoggingLevelChanged(string settingsAdvancedLoggingLevel);
        void RFServerWrapperDittoSettingsAdvancedMiracastEnabledChanged(bool settingsAdvancedMiracastEnabled);
        void RFServerWrapperDittoSettingsAdvancedSSPEnabledChanged(bool settingsAdvancedSSPEnabled);
        void RFServerWrapperDittoSettingsAdvancedUseClassicRendererChanged(bool settingsAdvancedUseClassicRenderer);
        /// <summary>
        /// Comes as a pair with EndTransaction on the next line, and neither carries data; any
        /// grouping of the settings-changed calls that arrive between them is left to the
        /// implementation.
        /// </summary>
        void RFServerWrapperDittoSettingsChangedBeginTransaction();
        void RFServerWrapperDittoSettingsChangedEndTransaction();
        void RFServerWrapperDittoSettingsConnectionAirPlayPasswordChanged(string settingsConnectionPassword);
        /// <summary>
        /// Uses RFServerWrapperOptimizeMode, whose int values follow its declaration order starting
        /// at 0.
        /// </summary>
        void RFServerWrapperDittoSettingsConnectionAirPlayResolutionChanged(RFServerWrapperOptimizeMode settingsConnectionAirPlayResolution);
        /// <summary>
        /// Off is 0, and the three names that follow all share the value 1, so any of them compares
        /// equal to the password mode.
        /// </summary>
        void RFServerWrapperDittoSettingsConnectionAirPlaySecurityChanged(RFServerWrapperAirPlaySecurityMode settingsConnectionAirPlaySecurity);
        void RFServerWrapperDittoSettingsConnectionDefaultScaleChanged(RFWinLayoutScaleMode settingsConnectionDefaultScale);
        void RFServerWrapperDittoSettingsConnectionDisplayFullscreenChanged(bool settingsConnectionDisplayFullscreen);
        void RFServerWrapperDittoSettingsConnectionFullscreenBackgroundChanged(string settingsConnectionFullscreenBackground);
        void RFServerWrapperDittoSettingsConnectionSSPSecurityModeChanged(RFServerWrapperSSPSecurityMode settingsConnectionSSPSecurityMode);
        void RFServerWrapperDittoSettingsConnectionShowFrameChanged(bool settingsConnectionShowFrame);
        void RFServerWrapperDittoSettingsGeneralAlwaysOnTopChanged(bool settingsGeneralAlwaysOnTop);
        void RFServerWrapperDittoSettingsGeneralBroadcastNameChanged(string settingsGeneralBroadcastName);
        void RFServerWrapperDittoSettingsGeneralBroadcastUseSystemNameChanged(bool settingsGeneralBroadcastUseSystemName);
        void RFServerWrapperDittoSettingsGeneralDisableScreensaverChanged(bool settingsGeneralDisableScreensaver);
        /// <summary>
        /// The dim level arrives as an int percentage; the interface does not limit its range.
        /// </summary>
        void RFServerWrapperDittoSettingsGeneralScreenDimPercentChanged(int settingsScreenDimPercent);
        void RFServerWrapperDittoSettingsGeneralShowClientNameChanged(string settingsGeneralShowClientName);
        /// <summary>
        /// Visibility and position arrive together, so a hidden state still carries a position.
        /// </summary>
        void RFServerWrapperDittoShowConnectionInfoChanged(bool showConnectionInfo, WinDTReceiverConnectionInfoPosition connectionInfoPosition);
        void RFServerWrapperDittoSiginageDownloadProgress(float percent);
        void RFServerWrapperDittoSignageCacheMiss(string id);
        void RFServerWrapperDittoSignageCacheStall(string id);
        /// <summary>
        /// All signage parameters come in one call: whether signage is on, where it goes, the
        /// content id, its local path, image or video, sound, loop count and whether to play to the
        /// end.
        /// </summary>
        void RFServerWrapperDittoSignageChangedWithFile(bool signageEnabled, WinDTReceiverConnectionInfoPosition position, string id, string path, WinDTSignageContentType type, bool playSound, int loopCount, bool playUntilEnd);
        /// <summary>
        /// Carries the same id, path and type as the signage-changed call, but without the display
        /// options.
        /// </summary>
        void RFServerWrapperDittoSignagePrecacheFile(string id, string path, WinDTSignageContentType type);
        void RFServerWrapperDittoStatusChanged(WinDTReceiverStatus status);
        void RFServerWrapperDittoTextColorChanged(string textColor);
        void RFServerWrapperEnableFullscreen();
        /// <summary>
        /// Reports whether a mirroring pixel buffer exists for the client, as a bool rather than
        /// the buffer; DeviceWindow.RefreshMirroringBackBuffer is the window-side method that
        /// fetches and presents it.
        /// </summary>
        void RFServerWrapperHasMirroringPixelBuffer(int clientIndex, bool hasMirroringPixelBuffer);
        void RFServerWrapperHasThumbnailPreview(int clientIndex, byte[] imageData);
        void RFServerWrapperHasVideoPixelBuffer(int clientIndex, bool hasVideoPixelBuffer);
        void RFServerWrapperHasVoiceRating(int voiceRating);
        void RFServerWrapperHideOnScreenCode();
        void RFServerWrapperHideQuickConnect();
        void RFServerWrapperInvalidateTrial();
        void RFServerWrapperLicenseForWrongOS();
        void RFServerWrapperLicenseForWrongProduct();
        void RFServerWrapperLicenseForWrongVersion();
        void RFServerWrapperMirroringDidSetClientFrame(RFWinClientConnection clientConnection);
        /// <summary>
        /// Passes both the old and the new state, so a handler can react to specific transitions
        /// such as Processing to Closed.
        /// </summary>
        void RFServerWrapperRecorderChangedState(RFServerWrapperRecorderState previousState, RFServerWrapperRecorderState nextState);
        void RFServerWrapperRecorderHasAuxiliaryFiles(string[] paths);
        /// <summary>
        /// The path and extension are separate arguments, so the extension does not have to be
        /// split off the path.
        /// </summary>
        void RFServerWrapperRecorderHasFile(string path, string extension);
        /// <summary>
        /// The implementation fills data, size, width and height through ref, and the engine reads
        /// them back after the call returns; smallSkin selects which variant is asked for.
        /// </summary>
        void RFServerWrapperRecorderNeedsSkinTheme(string skinTheme, ref byte[] data, ref int size, ref int width, ref int height, bool smallSkin);
        /// <summary>
        /// The counts are ulong and total may be any value, so a handler that turns them into a
        /// percentage must handle a zero total.
        /// </summary>
        void RFServerWrapperRecorderProgress(ulong writtenPackets, ulong totalPackets);
        void RFServerWrapperRefreshMirroringBackBuffer(int clientIndex);
        /// <summary>
        /// Video counterpart of RefreshMirroringBackBuffer; DeviceWindow.RefreshVideoBackBuffer is
        /// the window-side method that presents this back buffer.
        /// </summary>
        void RFServerWrapperRefreshVideoBackBuffer(int clientIndex);
        /// <summary>
        /// Carries the remote's name and id for an authorization request; the interface returns
        /// nothing, so the decision has to go back through another call.
        /// </summary>
        void RFServerWrapperRemoteAuthorization(string remoteName, int remoteId);
        void RFServerWrapperRemoteDidConnect(string remoteName, int remoteIndex);
        void RFServerWrapperRemoteDidDisconnect(int remoteIndex);
        void RFServerWrapperRemoteLayoutUpdate();
        void RFServerWrapperRemoteUpdateClientName(RFWinClientConnection clientConnection);
        void RFServerWrapperRemoteUpdateEmphasize(RFWinClientConnection clientConnection);
        void RFServerWrapperRemoteUpdateFrame(RFWinClientConnection clientConnection);
        void RFServerWrapperRemoteUpdateOrientation(RFWinClientConnection clientConnection);
        void RFServerWrapperRemoteUpdateRecording(RFWinClientConnection clientConnection);
        void RFServerWrapperRemoteUpdateScale(RFWinClientConnection clientConnection);
        void RFServerWrapperRemoteUpdateStartupVisibility(RFWinClientConnection clientConnection);
        void RFServerWrapperRemoteUpdateVisibility(RFWinClientConnection clientConnection);
        void RFServerWrapperRendererHasRendered(int clientIndex);
        void RFServerWrapperShowOnScreenCode(string onscreenCode);
        void RFServerWrapperShowQuickConnect();
        void RFServerWrapperSystemDeviceStateChanged();
        void RFServerWrapperUpdatedNetworkList();
        void RFServerWrapperVideoDidChangeState(int clientIndex, int state);
        void RFServerWrapperVideoDidSeek(int clientIndex, double position);
        void RFServerWrapperVideoDidSetClientFrame(RFWinClientConnection clientConnection);
        void RFServerWrapperVideoDidStop(int index);
        /// <summary>
        /// Duration and position are passed as double, in the same units DeviceWindow's position
        /// slider uses for its Maximum and its Value.
        /// </summary>
        void RFServerWrapperVideoProgress(int clientIndex, double duration, double position, double audioLoaded, double videoLoaded);
    }
}
