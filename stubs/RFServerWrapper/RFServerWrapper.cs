// Stand-in for the native receiver engine behind RFServerWrapper: it keeps what the program tells it
// and answers from that, runs until stopped and reports its start. No device ever connects to it,
// its renderer draws nothing and no online service is reachable from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;

namespace RFServerWrapper
{
    public class RFServerWrapper
    {
        private IRFServerWrapperCallback Callback;
        private readonly ManualResetEvent StopRequested = new ManualResetEvent(false);
        private readonly Dictionary<string, object> Settings = new Dictionary<string, object>();
        private readonly Dictionary<int, string> Frames = new Dictionary<int, string>();
        private readonly Dictionary<int, bool> EmphasizedClients = new Dictionary<int, bool>();
        private readonly Dictionary<string, string>[] KVStores = { new Dictionary<string, string>(), new Dictionary<string, string>() };
        private string KVStoreFolder;
        private string DittoLastErrorMessage;

        public bool usingSystemName { get; set; }
        public bool DisplayCaptureEnabled { get; private set; }

        #region Engine

        public void SetNativeCallback(IRFServerWrapperCallback callback) { Callback = callback; }

        /// <summary>
        /// Loads the key-value store from the roaming or the local application-data folder.
        /// </summary>
        public void Setup(bool useRoamingFolder, bool useClassicRenderer)
        {
            Keep(useClassicRenderer);
            KVStoreFolder = Path.Combine(Environment.GetFolderPath(useRoamingFolder ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData), "RFServerWrapper");
            for (int store = 0; store < KVStores.Length; store++)
            {
                if (File.Exists(KVStorePath(store)))
                {
                    foreach (string line in File.ReadAllLines(KVStorePath(store)))
                    {
                        string[] pair = line.Split('=');
                        KVStores[store][Uri.UnescapeDataString(pair[0])] = Uri.UnescapeDataString(pair[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the caller's thread: reports the start, then waits until NativeStop.
        /// </summary>
        public void NativeRun(string broadcastName, string password, RFServerWrapperOptimizeMode optimizeMode)
        {
            SetBroadcastName(broadcastName);
            SetPassword(password);
            SetOptimizeMode(optimizeMode);
            Callback.RFServerWrapperDidStart();
            StopRequested.WaitOne();
            StopRequested.Reset();
        }

        public void NativeStop() { StopRequested.Set(); }
        public void NativeDestroy() { SaveKVStores(); }
        public void SetIsClosing() { Keep(true); }

        // Nothing is registered, advertised or batched by the stand-in.
        public void RegisterInstance() { }
        public void RestartBroadcast() { }
        public void BeginTransaction() { }
        public void EndTransaction() { }

        // The stand-in's licence check refuses every key.
        public bool CheckLicenseKey(string key) { return false; }

        // The stand-in finds no settings of an earlier version to import.
        public bool CanMigrateFromRF2() { return false; }
        public void MigrateFromRF2() { }

        #endregion

        #region Settings

        public void SetBroadcastName(string broadcastName) { Keep(broadcastName); }
        public void SetPassword(string password) { Keep(password); }
        public void SetPasswordMode(RFServerWrapperPasswordMode passwordMode) { Keep(passwordMode); }
        public void SetAirPlayPassword(string password) { Keep(password); }
        public void SetAirPlaySecurityMode(RFServerWrapperAirPlaySecurityMode securityMode) { Keep(securityMode); }
        public void SetSSPSecurityMode(RFServerWrapperSSPSecurityMode securityMode) { Keep(securityMode); }
        public void SetOptimizeMode(RFServerWrapperOptimizeMode optimizeMode) { Keep(optimizeMode); }
        public void SetCustomBaseAudioPort(int port) { Keep(port); }
        public void SetAlwaysOnTop(bool alwaysOnTop) { Keep(alwaysOnTop); }
        public void SetShowClientName(int showClientName) { Keep(showClientName); }
        public void SetDefaultScaling(RFWinLayoutScaleMode scaleMode) { Keep(scaleMode); }
        public void SetDefaultIsFullscreen(bool isFullscreen) { Keep(isFullscreen); }
        public void SetShowFrame(bool showFrame) { Keep(showFrame); }
        public void SetUseDesktopForFullscreenBackground(bool useDesktop) { Keep(useDesktop); }
        public void SetLaunchAtLogin(bool launchAtLogin) { Keep(launchAtLogin); }
        public void SetDeviceStartupVisibilityMode(RFServerWrapperDeviceStartupVisibility visibility) { Keep(visibility); }
        public void SetDisableAirPlay(bool disable) { Keep(disable); }
        public void SetDisableChromecast(bool disable) { Keep(disable); }
        public void SetDisableMiracast(bool disable) { Keep(disable); }
        public void SetDisableSSP(bool disable) { Keep(disable); }
        public void SetEnableReflectorRemoteBroadcast(bool enable) { Keep(enable); }
        public void SetEnableReflectorStudentBroadcast(bool enable) { Keep(enable); }
        public void SetEnableDecodedFrameLogging(bool enable) { Keep(enable); }
        public void SetShowQuickConnectWindow(bool show) { Keep(show); }
        public void SetVoiceOverVolume(double volume) { Keep(volume); }
        public void SetRecordingBackgroundColor(int red, int green, int blue) { Keep(new int[] { red, green, blue }); }
        public void SetCameraCaptureDevice(RFWinWebcamDevice webcam) { Keep(webcam); }
        public void UpdateRemoteDisplayQuickConnectCode(string quickConnectCode) { Keep(quickConnectCode); }

        /// <summary>
        /// Tells the renderer the product is registered; the stand-in renderer shows no startup prompts.
        /// </summary>
        public void SetPRD() { Keep(true); }

        public void SetRecordingProperties(int mode, int quality, int width, int height, float frameRate, int resolution, int secondMode, int secondQuality)
        {
            Keep(new object[] { mode, quality, width, height, frameRate, resolution, secondMode, secondQuality });
        }

        /// <summary>
        /// Keeps the interfaces' ids in the saved key-value store; a null list is no list.
        /// </summary>
        public void SetNetworkInterfaces(List<RFWinNetworkInterface> includedInterfaces, List<RFWinNetworkInterface> priorityInterfaces)
        {
            KeepInterfaceIds("IncludedNetworkInterfaces", includedInterfaces);
            KeepInterfaceIds("PriorityNetworkInterfaces", priorityInterfaces);
            SaveKVStores();
        }

        /// <summary>
        /// This computer's interfaces; with no included list kept, every interface is included.
        /// </summary>
        public List<RFWinNetworkInterface> GetNetworkInterfaces()
        {
            string included = GetValueFromSQKVStore("IncludedNetworkInterfaces", false);
            string priority = GetValueFromSQKVStore("PriorityNetworkInterfaces", false);
            return NetworkInterface.GetAllNetworkInterfaces().Select(nic => new RFWinNetworkInterface
            {
                Id = nic.Id,
                Name = nic.Name,
                IsIncluded = included == null || included.Split(',').Contains(nic.Id),
                IsPriority = priority != null && priority.Split(',').Contains(nic.Id)
            }).ToList();
        }

        private void KeepInterfaceIds(string key, List<RFWinNetworkInterface> interfaces)
        {
            if (interfaces == null)
            {
                KVStores[0].Remove(key);
            }
            else
            {
                KVStores[0][key] = string.Join(",", interfaces.Select(i => i.Id));
            }
        }

        private void Keep(object value, [CallerMemberName] string setting = null) { lock (Settings) { Settings[setting] = value; } }

        #endregion

        #region Key-value store

        public void SetValueInKVStore(string key, string value, bool useSecure, bool deferPersist)
        {
            KVStores[useSecure ? 1 : 0][key] = value;
            if (!deferPersist)
            {
                SaveKVStores();
            }
        }

        public string GetValueFromSQKVStore(string key, bool useSecure)
        {
            string value;
            return KVStores[useSecure ? 1 : 0].TryGetValue(key, out value) ? value : null;
        }

        public void ClearValueInKVStore(string key, bool useSecure)
        {
            KVStores[useSecure ? 1 : 0].Remove(key);
            SaveKVStores();
        }

        private string KVStorePath(int store) { return Path.Combine(KVStoreFolder, store == 1 ? "secure.kv" : "plain.kv"); }

        private void SaveKVStores()
        {
            Directory.CreateDirectory(KVStoreFolder);
            for (int store = 0; store < KVStores.Length; store++)
            {
                File.WriteAllLines(KVStorePath(store), KVStores[store].Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value)));
            }
        }

        #endregion

        #region Clients (none ever connects)

        public void SetClientEmphasized(int clientIndex, bool emphasized) { EmphasizedClients[clientIndex] = emphasized; }
        public bool GetClientEmphasized(int clientIndex) { bool emphasized; return EmphasizedClients.TryGetValue(clientIndex, out emphasized) && emphasized; }
        public void AddFrameToFrameDictionary(int clientIndex, string frameName) { Frames[clientIndex] = frameName; }
        public void SendClientFrameSelected(string frameName, int clientIndex) { Frames[clientIndex] = frameName; }
        public void SetClientVisibility(int clientIndex, bool isVisible) { }
        public void SetDeviceStartupVisibility(int clientIndex, RFServerWrapperDeviceStartupVisibility visibility) { }
        public void SetClientForcedOrientation(RFWinClientConnection client, RFServerWrapperDeviceOrientation orientation, RFServerWrapperCurrentlyStreaming currentlyStreaming) { }
        public void RemoveAllConnectionsForClient(int clientIndex) { }
        public void PauseVideoForClient(int clientIndex) { }
        public void PlayVideoForClient(int clientIndex) { }
        public void SeekVideoForClient(double position, int clientIndex) { }
        public void StartRecordingClient(int clientIndex, bool notBestForAppStore) { }
        public void StartRecordingClientWithUserInfo(int clientIndex, bool notBestForAppStore, string encodingType, string streamEndpoint, string streamName) { }
        public void StopRecordingClient(int clientIndex) { }
        public void StartRecordingVoiceOver(string audioInputId) { }
        public void StopRecordingVoiceOver() { }
        public void ToggleCameraRecording(bool record) { }

        /// <summary>
        /// Keeps the flag and reports it to the program; the stand-in captures nothing.
        /// </summary>
        public void ToggleDisplayCapture(bool enable)
        {
            DisplayCaptureEnabled = enable;
            Callback.RFServerWrapperDisplayCaptureToggled(enable);
        }

        public byte[] TakeScreenshot(int clientIndex) { return null; }
        public List<RFWinAudioInputDevice> GetAudioInputDevices() { return new List<RFWinAudioInputDevice>(); }
        public List<RFWinWebcamDevice> GetWebcamDevices() { return new List<RFWinWebcamDevice>(); }
        public bool GetIsMiracastSupported() { return false; }
        public List<RFWinPairedRemote> GetPairedRemotesList() { return new List<RFWinPairedRemote>(); }
        public void DenyRemotePairing(int remoteId) { }
        public void SendRemotePairCode(string code, int remoteId) { }
        public bool IsDirectorConnected() { return false; }
        public string GetConnectedDirectorName() { return null; }
        public int NumberOfStudentsConnected() { return 0; }

        /// <summary>
        /// Nothing can connect, so there is no quick-connect code; its QR picture is one blank pixel.
        /// </summary>
        public string GetQuickConnectCode() { return null; }

        public void GetQuickConnectQRPixels(ref byte[] pixels, ref int width, ref int height)
        {
            pixels = new byte[] { 255, 255, 255, 255 };
            width = 1;
            height = 1;
        }

        /// <summary>
        /// No layout engine: each device keeps the bestRect its caller set (its current place).
        /// </summary>
        public void ComputeLayouts(List<RFWinLayoutDevice> devices, List<RFWinLayoutScreen> screens, bool forceArrange) { }

        #endregion

        #region Renderer (draws nothing)

        public void RendererDestroy(int clientIndex) { }
        public void RendererDumpDirectX() { }
        public void RendererLock(RFWinClientConnection client) { }
        public void RendererUnlock(RFWinClientConnection client) { }
        public void RendererUpdate(int clientIndex) { }
        public void RendererMirroringForceRebuild(int clientIndex) { }
        public void RendererMirroringGetBackBuffer(int clientIndex, ref IntPtr buffer) { buffer = IntPtr.Zero; }
        public bool RendererMirroringGetBackBufferDirty(RFWinClientConnection client) { return false; }
        public bool RendererMirroringRender(int clientIndex) { return false; }
        public void RendererMirroringRequestRender(RFWinClientConnection client) { }
        public bool RendererMirroringSetAdapterPoint(int clientIndex, int x, int y) { return false; }
        public bool RendererMirroringSetWindowSize(int clientIndex, int width, int height) { return false; }
        public void RendererVideoForceRebuild(int clientIndex) { }
        public void RendererVideoGetBackBuffer(int clientIndex, ref IntPtr buffer) { buffer = IntPtr.Zero; }
        public bool RendererVideoGetBackBufferDirty(RFWinClientConnection client) { return false; }
        public bool RendererVideoRender(int clientIndex) { return false; }
        public void RendererVideoRequestRender(RFWinClientConnection client) { }
        public bool RendererVideoSetAdapterPoint(int clientIndex, int x, int y) { return false; }
        public bool RendererVideoSetWindowSize(int clientIndex, int width, int height) { return false; }

        #endregion

        #region Online service (not reachable)

        public bool RequestDittoStatus() { return Unreachable(); }
        public bool RequestDittoGeneratePairingCode() { return Unreachable(); }
        public bool PairWithCodeAndToken(string pairingCode, string pairingToken) { return Unreachable(); }
        public bool PairWithOrganizationDeploymentCode(string orgId, string deploymentCode, string room, string deviceName) { return Unreachable(); }
        public bool ReportAlertDisplayStatus(string alertId, bool didAlertGetDisplayed, string intendedShowTimeInGMTEpoch, WinDTAlertDisplayScreenState screenState, string notes) { return Unreachable(); }
        public void RefreshDittoNetworkProperties(bool overrideChangeComparison) { }
        public void ClearDittoPairing() { }
        public void ShutdownDittoCore() { }
        public void SkipCurrentSignageContent(bool didPlayTilEnd) { }
        public List<Dictionary<string, int>> GetPreCacheStatus() { return new List<Dictionary<string, int>>(); }
        public string GetDittoLastErrorMessage() { return DittoLastErrorMessage; }

        // Never paired, so the service has sent no pairing, room, branding or help-desk values.
        public string GetDittoPairingCode() { return null; }
        public string GetDittoRoomCode() { return null; }
        public string GetDittoRoomName() { return null; }
        public string GetDittoOrganizationName() { return null; }
        public string GetDittoBrandingBackgroundColor() { return null; }
        public string GetDittoBrandingBackgroundImageUrl() { return null; }
        public string GetDittoBrandingCustomDomainUrl() { return null; }
        public string GetDittoBrandingLogoImageUrl() { return null; }
        public string GetDittoBrandingTextColor() { return null; }
        public string GetDittoHelpDeskEmail() { return null; }
        public string GetDittoHelpDeskPhone() { return null; }
        public string GetDittoHelpDeskURL() { return null; }
        public string GetDittoHelpText() { return null; }
        public int GetDittoSettingsGeneralScreenDimPercent() { return 0; }

        private bool Unreachable()
        {
            DittoLastErrorMessage = "The online service is not reachable.";
            return false;
        }

        #endregion
    }
}
