/*
 * Exposes each string in the program's resource table as a static property that looks the text up
 * by key every time it is read. A single ResourceManager, created on first use, serves every
 * lookup, and the shared Culture property picks the language for each one. Because no string is
 * cached, assigning Culture changes what every later read returns, with no other step needed.
 */
using System.Globalization;
using System.Resources;

namespace Reflector.Properties
{
    /// <summary>
    /// The strings of Resources.resx, read in the culture set in Culture.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Backing field for the lazily created manager; it stays null until ResourceManager is
        /// first read.
        /// </summary>
        private static ResourceManager _ResourceManager;

        /// <summary>
        /// Passed to every GetString call. When it is null, ResourceManager uses the current
        /// thread's UI culture. A key missing from the chosen culture falls back through parent
        /// cultures to the neutral resources.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static ResourceManager ResourceManager
        {
            // The base name must match the embedded .resources name in this assembly. If it does
            // not, the constructor still succeeds and the first GetString call throws
            // MissingManifestResourceException.
            get { return _ResourceManager ?? (_ResourceManager = new ResourceManager("Reflector.Properties.Resources", typeof(Resources).Assembly)); }
        }

        /// <summary>
        /// Each key string equals its property's name, but the two are separate literals. Renaming
        /// one without the other, or using a key that no culture holds, makes that property return
        /// null.
        /// </summary>
        internal static string AboutReflector => ResourceManager.GetString("AboutReflector", Culture);
        internal static string AllConnectedDevices => ResourceManager.GetString("AllConnectedDevices", Culture);
        /// <summary>
        /// Like every property below, this one reads Culture at call time, so a string fetched
        /// before a culture change keeps the old language only where the caller stored it.
        /// </summary>
        internal static string Always => ResourceManager.GetString("Always", Culture);
        internal static string Automatically => ResourceManager.GetString("Automatically", Culture);
        internal static string BestForAppStore => ResourceManager.GetString("BestForAppStore", Culture);
        internal static string BestForRetina => ResourceManager.GetString("BestForRetina", Culture);
        internal static string BestForSingleDevice => ResourceManager.GetString("BestForSingleDevice", Culture);
        internal static string Broadcast => ResourceManager.GetString("Broadcast", Culture);
        internal static string Cancel => ResourceManager.GetString("Cancel", Culture);
        internal static string CheckForUpdates => ResourceManager.GetString("CheckForUpdates", Culture);
        internal static string ClearDeviceCache => ResourceManager.GetString("ClearDeviceCache", Culture);
        internal static string ClearDeviceCachePrompt => ResourceManager.GetString("ClearDeviceCachePrompt", Culture);
        internal static string ConnectAndHideDevice => ResourceManager.GetString("ConnectAndHideDevice", Culture);
        internal static string ConnectAndShowDevice => ResourceManager.GetString("ConnectAndShowDevice", Culture);
        internal static string ConnectingToReflector => ResourceManager.GetString("ConnectingToReflector", Culture);
        internal static string Debug => ResourceManager.GetString("Debug", Culture);
        internal static string DefaultSize => ResourceManager.GetString("DefaultSize", Culture);
        internal static string Disabled => ResourceManager.GetString("Disabled", Culture);
        internal static string DisableVoiceover => ResourceManager.GetString("DisableVoiceover", Culture);
        internal static string DisableWebcam => ResourceManager.GetString("DisableWebcam", Culture);
        internal static string EasilyUseReflectorWithLite => ResourceManager.GetString("EasilyUseReflectorWithLite", Culture);
        internal static string Enabled => ResourceManager.GetString("Enabled", Culture);
        internal static string EnableVoiceover => ResourceManager.GetString("EnableVoiceover", Culture);
        internal static string EnableWebcam => ResourceManager.GetString("EnableWebcam", Culture);
        internal static string FillScreen => ResourceManager.GetString("FillScreen", Culture);
        internal static string HelpAndSupport => ResourceManager.GetString("HelpAndSupport", Culture);
        internal static string High => ResourceManager.GetString("High", Culture);
        internal static string Low => ResourceManager.GetString("Low", Culture);
        internal static string Medium => ResourceManager.GetString("Medium", Culture);
        internal static string NoDevicesConnected => ResourceManager.GetString("NoDevicesConnected", Culture);
        internal static string NoMicrophoneDetected => ResourceManager.GetString("NoMicrophoneDetected", Culture);
        internal static string None => ResourceManager.GetString("None", Culture);
        internal static string Normal => ResourceManager.GetString("Normal", Culture);
        internal static string NotConnected => ResourceManager.GetString("NotConnected", Culture);
        internal static string NoWebcamDetected => ResourceManager.GetString("NoWebcamDetected", Culture);
        internal static string Off => ResourceManager.GetString("Off", Culture);
        internal static string Ok => ResourceManager.GetString("Ok", Culture);
        internal static string OnHover => ResourceManager.GetString("OnHover", Culture);
        internal static string OnscreenCode => ResourceManager.GetString("OnscreenCode", Culture);
        internal static string Password => ResourceManager.GetString("Password", Culture);
        internal static string Preferences => ResourceManager.GetString("Preferences", Culture);
        internal static string PromptToApprove => ResourceManager.GetString("PromptToApprove", Culture);
        internal static string QuitReflector => ResourceManager.GetString("QuitReflector", Culture);
        internal static string Register => ResourceManager.GetString("Register", Culture);
        /// <summary>
        /// The message and its title are separate keys, each looked up independently.
        /// </summary>
        internal static string RestartReflectorMessage => ResourceManager.GetString("RestartReflectorMessage", Culture);
        internal static string RestartReflectorTitle => ResourceManager.GetString("RestartReflectorTitle", Culture);
        internal static string Stop => ResourceManager.GetString("Stop", Culture);
        internal static string Verbose => ResourceManager.GetString("Verbose", Culture);
        internal static string VeryHigh => ResourceManager.GetString("VeryHigh", Culture);
        internal static string VeryLow => ResourceManager.GetString("VeryLow", Culture);
    }
}
