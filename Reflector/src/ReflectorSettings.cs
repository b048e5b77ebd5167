/*
 * Holds the user's preferences as static properties and moves them to and from SquirrelsSettings.
 * LoadSettings first loads the store, then copies every key into a property and falls back to a
 * default for absent keys. SaveSettings hands every property back and then persists the store, so
 * the two lists of keys must stay in step. The remembered-device list travels through the same
 * store as one XML string. AddRememberedDevice, GetRememberedDeviceWithCurrentDevice and
 * FindRememberedDevice keep that list keyed by two ids, preferring a client id over a
 * type-and-name id, and each change to the list saves the whole settings set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using RFServerWrapper;
using Squirrels;
using SquirrelsWPFObjects;
namespace Reflector
{
    /// <summary>
    /// The user's settings, kept through SquirrelsSettings. Each XValueChanged flag is raised by
    /// whoever changes X and cleared by MainWindow once the change is applied.
    /// </summary>
    public static class ReflectorSettings
    {
        #region Settings

        public static string AirPlayPassword
        {
            // AirPlayPassword is another name for the stored receiver Password.
            get { return ReflectorSettings.Password; }
            set { ReflectorSettings.Password = value; }
        }

        /// <summary>
        /// Assigning a setting only changes memory: nothing is written until SaveSettings, and the
        /// setter does not set the matching flag in Change flags.
        /// </summary>
        public static RFServerWrapperAirPlaySecurityMode AirPlaySecurityMode { get; set; }

        public static bool AllowReflectorRemoteDiscovery { get; set; }

        public static bool AllowReflectorStudentDiscovery { get; set; }

        public static bool AlwaysOnTop { get; set; }

        /// <summary>
        /// Defaults to Environment.MachineName when the store has no value.
        /// </summary>
        public static string BroadcastName { get; set; }

        public static bool ClassHubHideIntroWindow { get; set; }

        public static int CustomBaseAudioPort { get; set; }

        public static RFServerWrapperOptimizeMode DefaultResolution { get; set; }

        public static RFWinLayoutScaleMode DefaultScale { get; set; }

        public static bool DisableAirPlay { get; set; }

        public static bool DisableChromecast { get; set; }

        public static bool DisableMiracast { get; set; }

        public static bool DisableScreensaver { get; set; }

        public static bool DisableSsp { get; set; }

        public static bool DisplayFullscreen { get; set; }

        public static string FullscreenBackground { get; set; }

        public static bool IncludeControlWindowInAutoLayout { get; set; }

        /// <summary>
        /// LastRecordingInputDevice and LastWebcamDevice default to null and, unlike most settings,
        /// have no change flag.
        /// </summary>
        public static string LastRecordingInputDevice { get; set; }

        public static string LastWebcamDevice { get; set; }

        public static LogLevel LoggingLevel { get; set; }

        public static RFServerWrapperDeviceStartupVisibility OnConnection { get; set; }

        /// <summary>
        /// The shared storage behind AirPlayPassword; LogSettings prints only whether it is set.
        /// </summary>
        public static string Password { get; set; }

        /// <summary>
        /// Colour text in #AARRGGBB form; the default #FF000000 is opaque black.
        /// </summary>
        public static string RecordingBackground { get; set; }

        public static RFRecordingFrameRate RecordingFrameRate { get; set; }

        public static RFRecordingMode RecordingMode { get; set; }

        public static RFRecorderOutputVideoQuality RecordingQuality { get; set; }

        public static RFRecordingResolution RecordingResolution { get; set; }

        public static RFServerWrapperPasswordMode Security { get; set; }

        public static DeviceWindow.ShowClientNameOptions ShowClientName
        {
            // Kept as a number, so loading and saving never need the window class.
            get { return (DeviceWindow.ShowClientNameOptions)ReflectorSettings._ShowClientName; }
            set { ReflectorSettings._ShowClientName = (int)value; }
        }

        public static bool ShowFrame { get; set; }

        public static bool ShowQuickConnectWindowOnStartup { get; set; }

        /// <summary>
        /// Defaults to default(RFServerWrapperSSPSecurityMode), the enum's zero value, whichever
        /// member that is.
        /// </summary>
        public static RFServerWrapperSSPSecurityMode SSPSecurityMode { get; set; }

        public static bool UseDesktopBackground { get; set; }

        public static bool UseSpecificNetworkInterfaces { get; set; }

        public static bool UseSystemName { get; set; }

        /// <summary>
        /// Defaults to 1.0; this class enforces no range.
        /// </summary>
        public static double VoiceOverVolume { get; set; }

        #endregion

        #region Change flags

        /// <summary>
        /// AirPlayPasswordValueChanged and PasswordValueChanged are separate flags even though both
        /// properties share one stored value; setting one flag does not set the other.
        /// </summary>
        public static bool AirPlayPasswordValueChanged { get; set; }

        public static bool AirPlaySecurityModeValueChanged { get; set; }

        public static bool AllowReflectorRemoteDiscoveryValueChanged { get; set; }

        public static bool AllowReflectorStudentDiscoveryValueChanged { get; set; }

        public static bool AlwaysOnTopValueChanged { get; set; }

        public static bool BroadcastNameValueChanged { get; set; }

        public static bool CustomBaseAudioPortValueChanged { get; set; }

        public static bool DefaultResolutionValueChanged { get; set; }

        public static bool DefaultScaleValueChanged { get; set; }

        public static bool DisableAirPlayValueChanged { get; set; }

        public static bool DisableChromecastValueChanged { get; set; }

        public static bool DisableMiracastValueChanged { get; set; }

        public static bool DisableScreensaverValueChanged { get; set; }

        public static bool DisableSspValueChanged { get; set; }

        public static bool DisplayFullscreenValueChanged { get; set; }

        public static bool FullscreenBackgroundValueChanged { get; set; }

        public static bool LoggingLevelValueChanged { get; set; }

        public static bool OnConnectionValueChanged { get; set; }

        public static bool PasswordValueChanged { get; set; }

        public static bool SecurityValueChanged { get; set; }

        public static bool ShowClientNameValueChanged { get; set; }

        public static bool ShowFrameValueChanged { get; set; }

        public static bool ShowQuickConnectWindowOnStartupValueChanged { get; set; }

        public static bool SSPSecurityModeValueChanged { get; set; }

        public static bool UseDesktopBackgroundValueChanged { get; set; }

        public static bool UseSpecificNetworkInterfacesValueChanged { get; set; }

        /// <summary>
        /// ClassHubHideIntroWindow, IncludeControlWindowInAutoLayout, the last-device names, the
        /// recording settings and VoiceOverVolume have no flag here.
        /// </summary>
        public static bool UseSystemNameValueChanged { get; set; }

        #endregion

        #region Load and save

        /// <summary>
        /// Reads the settings file; a setting it does not hold gets its default.
        /// </summary>
        public static void LoadSettings()
        {
            // Must come first, because every GetValue below reads from the store this call fills.
            SquirrelsSettings.LoadSettings();
            // The second argument is returned when the key is absent and also fixes the value's
            // type, so each default must have the setting's type.
            ReflectorSettings.AirPlaySecurityMode = SquirrelsSettings.GetValue("AirPlaySecurityMode", RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityMode_Off);
            ReflectorSettings.AllowReflectorRemoteDiscovery = SquirrelsSettings.GetValue("AllowReflectorRemoteDiscovery", true);
            ReflectorSettings.AllowReflectorStudentDiscovery = SquirrelsSettings.GetValue("AllowReflectorStudentDiscovery", true);
            ReflectorSettings.AlwaysOnTop = SquirrelsSettings.GetValue("AlwaysOnTop", false);
            ReflectorSettings.BroadcastName = SquirrelsSettings.GetValue("BroadcastName", Environment.MachineName);
            ReflectorSettings.ClassHubHideIntroWindow = SquirrelsSettings.GetValue("ClassHubHideIntroWindow", false);
            ReflectorSettings.CustomBaseAudioPort = SquirrelsSettings.GetValue("CustomBaseAudioPort", 0);
            ReflectorSettings.DefaultResolution = SquirrelsSettings.GetValue("DefaultResolution", RFServerWrapperOptimizeMode.RFServerWrapperOptimizeTenEightyP);
            ReflectorSettings.DefaultScale = SquirrelsSettings.GetValue("DefaultScale", RFWinLayoutScaleMode.eFillScreen);
            ReflectorSettings.DisableAirPlay = SquirrelsSettings.GetValue("DisableAirPlay", false);
            ReflectorSettings.DisableChromecast = SquirrelsSettings.GetValue("DisableChromecast", false);
            ReflectorSettings.DisableMiracast = SquirrelsSettings.GetValue("DisableMiracast", false);
            ReflectorSettings.DisableScreensaver = SquirrelsSettings.GetValue("DisableScreensaver", false);
            ReflectorSettings.DisableSsp = SquirrelsSettings.GetValue("DisableSsp", false);
            ReflectorSettings.DisplayFullscreen = SquirrelsSettings.GetValue("DisplayFullscreen", false);
            // The explicit <string> is needed because a bare null default gives the compiler no
            // type to infer.
            ReflectorSettings.FullscreenBackground = SquirrelsSettings.GetValue<string>("FullscreenBackground", null);
            ReflectorSettings.IncludeControlWindowInAutoLayout = SquirrelsSettings.GetValue("IncludeControlWindowInAutoLayout", false);
            ReflectorSettings.LastRecordingInputDevice = SquirrelsSettings.GetValue<string>("LastRecordingInputDevice", null);
            ReflectorSettings.LastWebcamDevice = SquirrelsSettings.GetValue<string>("LastWebcamDevice", null);
            ReflectorSettings.LoggingLevel = SquirrelsSettings.GetValue("LoggingLevel", LogLevel.Normal);
            ReflectorSettings.OnConnection = SquirrelsSettings.GetValue("OnConnection", RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceVisible);
            ReflectorSettings.Password = SquirrelsSettings.GetValue<string>("Password", null);
            ReflectorSettings.RecordingBackground = SquirrelsSettings.GetValue("RecordingBackground", "#FF000000");
            ReflectorSettings.RecordingFrameRate = SquirrelsSettings.GetValue("RecordingFrameRate", RFRecordingFrameRate.RFRecordingThirtyFramesPerSecond);
            ReflectorSettings.RecordingMode = SquirrelsSettings.GetValue("RecordingMode", RFRecordingMode.RFRecordingModeBestForSingleDevice);
            ReflectorSettings.RecordingQuality = SquirrelsSettings.GetValue("RecordingQuality", RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityHigh);
            ReflectorSettings.RecordingResolution = SquirrelsSettings.GetValue("RecordingResolution", RFRecordingResolution.RFRecordingAutomatic);
            ReflectorSettings.Security = SquirrelsSettings.GetValue("Security", RFServerWrapperPasswordMode.RFServerWrapperPasswordModeNone);
            // Written straight to the int backing field, so the default enum member is converted
            // to a number here.
            ReflectorSettings._ShowClientName = SquirrelsSettings.GetValue("ShowClientName", (int)DeviceWindow.ShowClientNameOptions.Always);
            ReflectorSettings.ShowFrame = SquirrelsSettings.GetValue("ShowFrame", true);
            ReflectorSettings.ShowQuickConnectWindowOnStartup = SquirrelsSettings.GetValue("ShowQuickConnectWindowOnStartup", false);
            ReflectorSettings.SSPSecurityMode = SquirrelsSettings.GetValue("SSPSecurityMode", default(RFServerWrapperSSPSecurityMode));
            ReflectorSettings.UseDesktopBackground = SquirrelsSettings.GetValue("UseDesktopBackground", false);
            ReflectorSettings.UseSpecificNetworkInterfaces = SquirrelsSettings.GetValue("UseSpecificNetworkInterfaces", false);
            ReflectorSettings.UseSystemName = SquirrelsSettings.GetValue("UseSystemName", true);
            ReflectorSettings.VoiceOverVolume = SquirrelsSettings.GetValue("VoiceOverVolume", 1.0);

            string rememberedDevices = SquirrelsSettings.GetValue<string>("RememberedDevices", null);
            // A missing or empty string yields an empty list. Otherwise the XML is deserialized;
            // malformed XML makes Deserialize throw InvalidOperationException before the
            // assignment, so the earlier list stays in place.
            ReflectorSettings.RememberedDevices = string.IsNullOrEmpty(rememberedDevices) ? new List<RememberedDevice>() : (List<RememberedDevice>)RememberedDevicesSerializer.Deserialize(new StringReader(rememberedDevices));
        }

        public static void SaveSettings()
        {
            // Values are handed to the store under the same key names that LoadSettings reads;
            // SquirrelsSettings.SaveSettings at the end persists them.
            SquirrelsSettings.SetValue("AirPlaySecurityMode", ReflectorSettings.AirPlaySecurityMode);
            SquirrelsSettings.SetValue("AllowReflectorRemoteDiscovery", ReflectorSettings.AllowReflectorRemoteDiscovery);
            SquirrelsSettings.SetValue("AllowReflectorStudentDiscovery", ReflectorSettings.AllowReflectorStudentDiscovery);
            SquirrelsSettings.SetValue("AlwaysOnTop", ReflectorSettings.AlwaysOnTop);
            SquirrelsSettings.SetValue("BroadcastName", ReflectorSettings.BroadcastName);
            SquirrelsSettings.SetValue("ClassHubHideIntroWindow", ReflectorSettings.ClassHubHideIntroWindow);
            SquirrelsSettings.SetValue("CustomBaseAudioPort", ReflectorSettings.CustomBaseAudioPort);
            SquirrelsSettings.SetValue("DefaultResolution", ReflectorSettings.DefaultResolution);
            SquirrelsSettings.SetValue("DefaultScale", ReflectorSettings.DefaultScale);
            SquirrelsSettings.SetValue("DisableAirPlay", ReflectorSettings.DisableAirPlay);
            SquirrelsSettings.SetValue("DisableChromecast", ReflectorSettings.DisableChromecast);
            SquirrelsSettings.SetValue("DisableMiracast", ReflectorSettings.DisableMiracast);
            SquirrelsSettings.SetValue("DisableScreensaver", ReflectorSettings.DisableScreensaver);
            SquirrelsSettings.SetValue("DisableSsp", ReflectorSettings.DisableSsp);
            SquirrelsSettings.SetValue("DisplayFullscreen", ReflectorSettings.DisplayFullscreen);
            SquirrelsSettings.SetValue("FullscreenBackground", ReflectorSettings.FullscreenBackground);
            SquirrelsSettings.SetValue("IncludeControlWindowInAutoLayout", ReflectorSettings.IncludeControlWindowInAutoLayout);
            SquirrelsSettings.SetValue("LastRecordingInputDevice", ReflectorSettings.LastRecordingInputDevice);
            SquirrelsSettings.SetValue("LastWebcamDevice", ReflectorSettings.LastWebcamDevice);
            SquirrelsSettings.SetValue("LoggingLevel", ReflectorSettings.LoggingLevel);
            SquirrelsSettings.SetValue("OnConnection", ReflectorSettings.OnConnection);
            SquirrelsSettings.SetValue("Password", ReflectorSettings.Password);
            SquirrelsSettings.SetValue("RecordingBackground", ReflectorSettings.RecordingBackground);
            SquirrelsSettings.SetValue("RecordingFrameRate", ReflectorSettings.RecordingFrameRate);
            SquirrelsSettings.SetValue("RecordingMode", ReflectorSettings.RecordingMode);
            SquirrelsSettings.SetValue("RecordingQuality", ReflectorSettings.RecordingQuality);
            SquirrelsSettings.SetValue("RecordingResolution", ReflectorSettings.RecordingResolution);
            SquirrelsSettings.SetValue("Security", ReflectorSettings.Security);
            // The raw int is stored, matching how LoadSettings reads it back.
            SquirrelsSettings.SetValue("ShowClientName", ReflectorSettings._ShowClientName);
            SquirrelsSettings.SetValue("ShowFrame", ReflectorSettings.ShowFrame);
            SquirrelsSettings.SetValue("ShowQuickConnectWindowOnStartup", ReflectorSettings.ShowQuickConnectWindowOnStartup);
            SquirrelsSettings.SetValue("SSPSecurityMode", ReflectorSettings.SSPSecurityMode);
            SquirrelsSettings.SetValue("UseDesktopBackground", ReflectorSettings.UseDesktopBackground);
            SquirrelsSettings.SetValue("UseSpecificNetworkInterfaces", ReflectorSettings.UseSpecificNetworkInterfaces);
            SquirrelsSettings.SetValue("UseSystemName", ReflectorSettings.UseSystemName);
            SquirrelsSettings.SetValue("VoiceOverVolume", ReflectorSettings.VoiceOverVolume);

            StringWriter rememberedDevices = new StringWriter();
            // The whole list is written each time. In this class only ClearRememberedDevices
            // removes entries, so the string grows with every distinct device remembered.
            RememberedDevicesSerializer.Serialize(rememberedDevices, ReflectorSettings.RememberedDevices);
            SquirrelsSettings.SetValue("RememberedDevices", rememberedDevices.ToString());
            // Called last, after every value, including the remembered-device XML, has been set.
            SquirrelsSettings.SaveSettings();
        }

        public static void LogSettings()
        {
            Logger.P("[UX] [Startup] [SETTINGS] BroadcastName: " + ReflectorSettings.BroadcastName + ", UseSystemName: " + ReflectorSettings.UseSystemName + ", AlwaysOnTop: " + ReflectorSettings.AlwaysOnTop + ", DisplayFullscreen: " + ReflectorSettings.DisplayFullscreen + ", ShowQuickConnectWindowOnStartup: " + ReflectorSettings.ShowQuickConnectWindowOnStartup);
            // Password is reduced to [set] or [none] before logging.
            Logger.P("[UX] [Startup] [SETTINGS] Security: " + ReflectorSettings.Security + ", AirPlaySecurityMode: " + ReflectorSettings.AirPlaySecurityMode + ", SSPSecurityMode: " + ReflectorSettings.SSPSecurityMode + ", Password: " + (string.IsNullOrEmpty(ReflectorSettings.Password) ? "[none]" : "[set]") + ", OnConnection: " + ReflectorSettings.OnConnection);
            // ShowClientName is logged as its stored number, not the enum name.
            Logger.P("[UX] [Startup] [SETTINGS] DefaultResolution: " + ReflectorSettings.DefaultResolution + ", DefaultScale: " + ReflectorSettings.DefaultScale + ", ShowFrame: " + ReflectorSettings.ShowFrame + ", ShowClientName: " + ReflectorSettings._ShowClientName + ", FullscreenBackground: " + ReflectorSettings.FullscreenBackground + ", UseDesktopBackground: " + ReflectorSettings.UseDesktopBackground);
            Logger.P("[UX] [Startup] [SETTINGS] DisableAirPlay: " + ReflectorSettings.DisableAirPlay + ", DisableChromecast: " + ReflectorSettings.DisableChromecast + ", DisableMiracast: " + ReflectorSettings.DisableMiracast + ", DisableSsp: " + ReflectorSettings.DisableSsp + ", DisableScreensaver: " + ReflectorSettings.DisableScreensaver + ", CustomBaseAudioPort: " + ReflectorSettings.CustomBaseAudioPort + ", UseSpecificNetworkInterfaces: " + ReflectorSettings.UseSpecificNetworkInterfaces);
            Logger.P("[UX] [Startup] [SETTINGS] AllowReflectorRemoteDiscovery: " + ReflectorSettings.AllowReflectorRemoteDiscovery + ", AllowReflectorStudentDiscovery: " + ReflectorSettings.AllowReflectorStudentDiscovery + ", IncludeControlWindowInAutoLayout: " + ReflectorSettings.IncludeControlWindowInAutoLayout + ", LoggingLevel: " + ReflectorSettings.LoggingLevel + ", ClassHubHideIntroWindow: " + ReflectorSettings.ClassHubHideIntroWindow);
            Logger.P("[UX] [Startup] [SETTINGS] RecordingMode: " + ReflectorSettings.RecordingMode + ", RecordingQuality: " + ReflectorSettings.RecordingQuality + ", RecordingResolution: " + ReflectorSettings.RecordingResolution + ", RecordingFrameRate: " + ReflectorSettings.RecordingFrameRate + ", RecordingBackground: " + ReflectorSettings.RecordingBackground + ", VoiceOverVolume: " + ReflectorSettings.VoiceOverVolume);
        }

        #endregion

        #region Remembered devices

        /// <summary>
        /// Remembers the device's prompt result, frame, scaling and window position under its ids. A
        /// device without ids yet is marked, so it can be added again once it has them.
        /// </summary>
        public static void AddRememberedDevice(Device device)
        {
            string clientId;
            string typeAndNameId;
            // Either id may come back null; only when both are null does remembering stop.
            device.GetPossibleIds(out clientId, out typeAndNameId);
            // Assigned on every call, so a later successful add clears a mark left by an earlier
            // failure; nothing is saved on the failing path.
            device.UnableToAddToRememberedDevicesPreviously = (clientId == null && typeAndNameId == null);
            if (device.UnableToAddToRememberedDevicesPreviously)
            {
                ReflectorSettings.LogRememberedDevicesWriteLine(" Unable to remember device without ids: " + device.ToString());
                return;
            }

            // Reusing a matching entry keeps one entry per device, as long as one of its ids still
            // matches.
            RememberedDevice rememberedDevice = ReflectorSettings.FindRememberedDevice(clientId, typeAndNameId);
            if (rememberedDevice == null)
            {
                // A new entry is appended at the end, so when ids collide, earlier entries win in
                // FindRememberedDevice.
                rememberedDevice = new RememberedDevice();
                ReflectorSettings.RememberedDevices.Add(rememberedDevice);
            }
            // Both ids are overwritten, not merged. Example: an entry {ClientId null,
            // TypeAndNameId "T"} matched by a device with ids "C" and "T" becomes {"C", "T"}, so
            // later lookups find it by client id. A null id from the device also replaces a stored
            // one.
            rememberedDevice.ClientId = clientId;
            rememberedDevice.TypeAndNameId = typeAndNameId;
            rememberedDevice.PromptResult = (int)device.PromptResult;
            rememberedDevice.IsPromptResultRemembered = device.IsPromptResultRemembered;
            // Only the frame's name is kept; GetRememberedDeviceWithCurrentDevice turns it back
            // into a frame with DeviceFrame.GetDeviceFrameFromString.
            rememberedDevice.Frame = (device.Frame == null) ? null : device.Frame.Name;
            rememberedDevice.Scaling = (int)device.Scaling;
            rememberedDevice.Left = device.RememberedDeviceWindowLeft;
            rememberedDevice.Top = device.RememberedDeviceWindowTop;
            ReflectorSettings.LogRememberedDevicesWriteLine(" Remembering device " + device.ToString());
            // Saves every setting, not just the list, on each remembered change.
            ReflectorSettings.SaveSettings();
        }

        public static void ClearRememberedDevices()
        {
            ReflectorSettings.RememberedDevices.Clear();
            ReflectorSettings.LogRememberedDevicesWriteLine(" Cleared remembered devices");
            ReflectorSettings.SaveSettings();
        }

        /// <summary>
        /// A device holding what is remembered for the given device (matched by client id, then by
        /// type and name), or null.
        /// </summary>
        public static Device GetRememberedDeviceWithCurrentDevice(Device device)
        {
            string clientId;
            string typeAndNameId;
            // Same id lookup as AddRememberedDevice, but a device with both ids null simply finds
            // nothing.
            device.GetPossibleIds(out clientId, out typeAndNameId);
            RememberedDevice rememberedDevice = ReflectorSettings.FindRememberedDevice(clientId, typeAndNameId);
            if (rememberedDevice == null)
            {
                return null;
            }

            // The returned device is newly created and carries only the remembered fields;
            // everything else keeps Device's defaults.
            Device output = new Device();
            // Stored ints are cast back without checking, so a number outside the enum survives as
            // that number.
            output.PromptResult = (Device.PromptResults)rememberedDevice.PromptResult;
            output.IsPromptResultRemembered = rememberedDevice.IsPromptResultRemembered;
            output.Frame = DeviceFrame.GetDeviceFrameFromString(rememberedDevice.Frame);
            output.Scaling = (RFWinLayoutScaleMode)rememberedDevice.Scaling;
            output.RememberedDeviceWindowLeft = rememberedDevice.Left;
            output.RememberedDeviceWindowTop = rememberedDevice.Top;
            return output;
        }

        public static void LogRememberedDevices()
        {
            // Logs a count line, then one line per entry in list order.
            ReflectorSettings.LogRememberedDevicesWriteLine(" " + ReflectorSettings.RememberedDevices.Count + " remembered devices");
            foreach (RememberedDevice rememberedDevice in ReflectorSettings.RememberedDevices)
            {
                ReflectorSettings.LogRememberedDevicesWriteLine(" Id: " + rememberedDevice.ClientId + ", Type and name: " + rememberedDevice.TypeAndNameId + ", Prompt result: " + rememberedDevice.PromptResult + (rememberedDevice.IsPromptResultRemembered ? " (remembered)" : "") + ", Frame: " + rememberedDevice.Frame + ", Scaling: " + rememberedDevice.Scaling + ", Position: " + rememberedDevice.Left + "," + rememberedDevice.Top);
            }
        }

        public static void LogRememberedDevicesWriteLine(string line)
        {
            // Every line gets the [REMDVCS] tag; callers begin their text with a space so it reads
            // after the tag.
            Logger.P("[UX] [REMDVCS]" + line);
        }

        private static RememberedDevice FindRememberedDevice(string clientId, string typeAndNameId)
        {
            // The whole list is searched by client id before any type-and-name match, and the null
            // checks stop a null id from matching entries whose id is also null. Example: with
            // entries A{"C1","T"} and B{null,"T2"}, ids ("C1","T2") give A, ids (null,"T2") give
            // B, and ids (null,null) give null. With duplicates, the first entry in list order
            // wins.
            return ReflectorSettings.RememberedDevices.Find((RememberedDevice d) => clientId != null && d.ClientId == clientId)
                ?? ReflectorSettings.RememberedDevices.Find((RememberedDevice d) => typeAndNameId != null && d.TypeAndNameId == typeAndNameId);
        }

        /// <summary>
        /// What is kept of one device; enums are kept as numbers.
        /// </summary>
        public class RememberedDevice
        {
            /// <summary>
            /// XmlSerializer writes and reads these public fields through the implicit
            /// parameterless constructor. Field names become element names, so renaming a field
            /// means a saved list no longer fills it.
            /// </summary>
            public string ClientId;

            public string TypeAndNameId;

            /// <summary>
            /// Holds a Device.PromptResults value as a number.
            /// </summary>
            public int PromptResult;

            public bool IsPromptResultRemembered;

            public string Frame;

            /// <summary>
            /// Holds an RFWinLayoutScaleMode value as a number.
            /// </summary>
            public int Scaling;

            /// <summary>
            /// Starts as NaN, which no real coordinate takes, until AddRememberedDevice copies a
            /// window position in.
            /// </summary>
            public double Left = double.NaN;

            public double Top = double.NaN;
        }

        #endregion

        #region Enums

        /// <summary>
        /// Members take implicit values from 0 in order, VeryHigh 0 through VeryLow 4; inserting or
        /// reordering members changes those numbers.
        /// </summary>
        public enum RFRecorderOutputVideoQuality
        {
            RFRecorderOutputVideoQualityVeryHigh,
            RFRecorderOutputVideoQualityHigh,
            RFRecorderOutputVideoQualityMedium,
            RFRecorderOutputVideoQualityLow,
            RFRecorderOutputVideoQualityVeryLow
        }

        /// <summary>
        /// Implicit values from 0, so RFRecordingThirtyFramesPerSecond, the loading default, is 3.
        /// </summary>
        public enum RFRecordingFrameRate
        {
            RFRecordingFifteenFramesPerSecond,
            RFRecordingTwentyFourFramesPerSecond,
            RFRecordingTwentyNinePointNineSevenFramesPerSecond,
            RFRecordingThirtyFramesPerSecond,
            RFRecordingSixtyFramesPerSecond
        }

        /// <summary>
        /// The loading default, RFRecordingModeBestForSingleDevice, has the implicit value 1.
        /// </summary>
        public enum RFRecordingMode
        {
            RFRecordingModeBestForAppStore,
            RFRecordingModeBestForSingleDevice,
            RFRecordingModeAllConnectedDevices
        }

        /// <summary>
        /// RFRecordingAutomatic, the loading default, is 0, the same as
        /// default(RFRecordingResolution).
        /// </summary>
        public enum RFRecordingResolution
        {
            RFRecordingAutomatic,
            RFRecordingiPad,
            RFRecordingiPhone4s,
            RFRecordingiPhone5s,
            RFRecordingiPhone6,
            RFRecordingiPhone6Plus,
            RFRecordingFourK,
            RFRecordingTenEightyP,
            RFRecordingSevenTwentyP,
            RFRecordingFourEightyP
        }

        #endregion

        /// <summary>
        /// Built once for the list type and reused for every load and save.
        /// </summary>
        private static readonly XmlSerializer RememberedDevicesSerializer = new XmlSerializer(typeof(List<RememberedDevice>));

        /// <summary>
        /// Starts empty, so the remembered-device methods work before LoadSettings; LoadSettings
        /// replaces this list object rather than filling it.
        /// </summary>
        private static List<RememberedDevice> RememberedDevices = new List<RememberedDevice>();

        /// <summary>
        /// Backing number for ShowClientName; the load, save and log code read and write it
        /// directly.
        /// </summary>
        private static int _ShowClientName;
    }
}
