/*
 * Device wraps one RFWinClientConnection for data binding. It holds per-device media state (audio
 * metadata, album artwork, video progress, preview image, recording and prompt state) alongside
 * values read through the connection, which fall back to fixed defaults when there is no
 * connection. Assigning Client stores the connection, refreshes the cached name through UpdateName
 * and then announces the client-derived properties in one pass; most other settable properties
 * store their field and announce themselves through the inherited NotifyPropertyChanged. Oriented
 * sizes, the landscape check and the display texts are computed on each read from the connection
 * and DeviceState. GetPossibleIds builds candidate identifiers from the connection's id, type,
 * index and name, ToString formats selected groups of these values, and static helpers translate
 * between connection device types, DeviceTypes, DeviceCategories, cast ratios and readable names.
 */
using RFServerWrapper;
using SquirrelsWPFObjects;
using System;
using System.Windows.Media;

using Reflector;

namespace Reflector {

    /// <summary>
    /// Computed properties have no setter of their own, so their change notifications come from
    /// whatever changes their inputs: chiefly the Client setter, UpdateName and the
    /// PreviewImageSource setter.
    /// </summary>
    public class Device : SquirrelsBaseClass {

        /// <summary>
        /// Fixed width limit exposed only through MaxListItemTextWidth; it does not change at run
        /// time.
        /// </summary>
        private const double MAXLISTITEMTEXTWIDTH = 170;

        private ImageSource _AlbumArtworkImageSource;

        private double _AudioLoaded;

        private string _AudioAlbum;

        private string _AudioArtist;

        private string _AudioTrackName;

        /// <summary>
        /// The connection every Client-prefixed property reads. It stays null on a device built
        /// with the parameterless constructor or with a null client, and then those properties
        /// return their fixed fallbacks.
        /// </summary>
        private RFWinClientConnection _Client;

        /// <summary>
        /// Besides backing DeviceState, this field is read by ClientHeight and ClientWidth, which
        /// swap dimensions while rotated video is streaming.
        /// </summary>
        private DeviceStates _DeviceState;

        /// <summary>
        /// Cached name. UpdateName fills it from the client's name, and when there is no client,
        /// Name rewrites it from DeviceType on each read.
        /// </summary>
        private string _Name;

        /// <summary>
        /// Starts at the application default scale from ReflectorSettings rather than at the enum's
        /// zero value.
        /// </summary>
        private RFWinLayoutScaleMode _Scaling = ReflectorSettings.DefaultScale;

        private ImageSource _PreviewImageSource;

        private double _StreamHeight;

        private double _StreamWidth;

        private double _VideoDuration;

        private double _VideoLoaded;

        private double _VideoPosition;

        /// <summary>
        /// Starts as Playing rather than at the enum's zero value.
        /// </summary>
        private RFServerWrapperAirPlayHTTPVideoClientState _VideoState = RFServerWrapperAirPlayHTTPVideoClientState.Playing;

        private bool _WindowShouldWaitForPixelBuffer;

        private DeviceFrame _Frame;

        private bool _IsRecording;

        private PromptResults _PromptResult;


        /// <summary>
        /// When true, DisplayText and DisplayTextNoAudioInfo return ClassHubUserName instead of the
        /// device name or track text.
        /// </summary>
        public bool HasClassHubProperties;


        public bool IsDebugDevice;

        public bool IsDeviceEmphasized;


        public bool? SwitchForFrameLessContent;

        private DeviceTypes _DeviceType;

        /// <summary>
        /// Shared by all Device instances; each instance exposes the same object through
        /// AppVariantInformation.
        /// </summary>
        public static AppVariantInfo APPVARIANTINFO;

        /// <summary>
        /// Shared by all Device instances and read per instance through OSRequiresListBoxSpacer.
        /// </summary>
        public static bool OSREQUIRESLISTBOXSPACER;

        /// <summary>
        /// HasAlbumArtwork has no field of its own and tests this value on each read.
        /// </summary>
        public ImageSource AlbumArtworkImageSource {
            get => _AlbumArtworkImageSource;
            set {
                _AlbumArtworkImageSource = value;
                NotifyPropertyChanged("AlbumArtworkImageSource");
            }
        }

        public AppVariantInfo AppVariantInformation => APPVARIANTINFO;

        public double AudioLoaded {
            get => _AudioLoaded;
            set {
                _AudioLoaded = value;
                NotifyPropertyChanged("AudioLoaded");
            }
        }

        public string AudioAlbum {
            get => _AudioAlbum;
            set {
                _AudioAlbum = value;
                NotifyPropertyChanged("AudioAlbum");
            }
        }

        public string AudioArtist {
            get => _AudioArtist;
            set {
                _AudioArtist = value;
                NotifyPropertyChanged("AudioArtist");
            }
        }

        public string AudioTrackName {
            get => _AudioTrackName;
            set {
                _AudioTrackName = value;
                NotifyPropertyChanged("AudioTrackName");
            }
        }

        /// <summary>
        /// The four ClassHub members return fixed null values here, so DisplayText yields null
        /// whenever HasClassHubProperties is true.
        /// </summary>
        public string ClassHubUserId => null;

        public string ClassHubUserName => null;

        public string ClassHubUserAvatarUrl => null;

        public ImageSource ClassHubUserAvatar => null;

        /// <summary>
        /// _Client is stored first so that UpdateName and every getter announced after it read the
        /// new connection. UpdateName reads _Client.Name, so the assigned value must not be null;
        /// the constructor skips this setter for a null client for the same reason.
        /// </summary>
        public RFWinClientConnection Client {
            get => _Client;
            set {
                _Client = value;
                NotifyPropertyChanged("Client");

                // UpdateName announces Name and both display texts only when the converted name
                // changed, while Name is announced again below on every assignment.
                UpdateName();
                NotifyPropertyChanged("ClientConnectionDeviceType");
                NotifyPropertyChanged("ClientCurrentlyStreaming");
                NotifyPropertyChanged("ClientHeight");
                NotifyPropertyChanged("ClientIndex");
                NotifyPropertyChanged("ClientOrientation");
                NotifyPropertyChanged("ClientRotation");
                NotifyPropertyChanged("ClientWidth");
                NotifyPropertyChanged("DeviceCategory");
                NotifyPropertyChanged("DeviceInfo");
                NotifyPropertyChanged("Id");
                NotifyPropertyChanged("ClientInitialWidth");
                NotifyPropertyChanged("ClientInitialHeight");
                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("ClientDeviceStartupVisibility");
                NotifyPropertyChanged("ClientIsEmphasized");
                NotifyPropertyChanged("ClientIsVisible");
                NotifyPropertyChanged("ClientScaleMode");
                NotifyPropertyChanged("ClientForcedOrientation");
                NotifyPropertyChanged("ClientDeviceFrameString");
            }
        }

        /// <summary>
        /// Client-backed getters return a fixed fallback with no client: None here, Nothing for
        /// streaming, Portrait for orientations, null for strings, false for flags, -1 for
        /// ClientHeight, ClientWidth and ClientIndex, and 0 for the other integers. The raw integer
        /// is cast to the enum, so a value with no matching member passes through unnamed.
        /// </summary>
        public RFWinClientDeviceType ClientConnectionDeviceType {
            get {
                if (_Client == null) { return RFWinClientDeviceType.None; }
                else { return (RFWinClientDeviceType)_Client.DeviceType; }
            }
        }

        public RFServerWrapperCurrentlyStreaming ClientCurrentlyStreaming {
            get {
                if (_Client == null) { return RFServerWrapperCurrentlyStreaming.Nothing; }
                else { return (RFServerWrapperCurrentlyStreaming)_Client.CurrentlyStreaming; }
            }
        }

        public string ClientDeviceFrameString {
            get {
                if (_Client == null) { return null; }
                else { return _Client.DeviceFrameString; }
            }
        }

        /// <summary>
        /// Returns the height as currently oriented by swapping in Width when InitialOrientation is
        /// non-zero and either ForcedOrientation is 1 or 2, or ForcedOrientation is 0 and Rotation
        /// is 90, -90, 270 or -1. Inside the parentheses &amp;&amp; binds tighter than ||, so the
        /// rotation test applies only when ForcedOrientation is 0. Example: InitialOrientation 1,
        /// ForcedOrientation 0, Rotation -90, Width 1920, Height 1080 gives 1920; with
        /// InitialOrientation 0 it gives 1080.
        /// </summary>
        public int ClientCurrentHeight {
            get {
                if (_Client == null) { return 0; }

                else {

                    if (_Client.InitialOrientation != 0
                        && (_Client.ForcedOrientation == 0 && (Math.Abs(_Client.Rotation) == 90 || _Client.Rotation == 270 || _Client.Rotation == -1)
                        || _Client.ForcedOrientation == 1 || _Client.ForcedOrientation == 2))
                    { return _Client.Width; }
                    else
                        return _Client.Height;
                }
            }
        }

        /// <summary>
        /// Uses the same condition as ClientCurrentHeight with the opposite sides, so the two come
        /// out swapped or unswapped together; keep the two conditions identical when editing
        /// either.
        /// </summary>
        public int ClientCurrentWidth {
            get {
                if (_Client == null) { return 0; }
                else {

                    if (_Client.InitialOrientation != 0
                        && (_Client.ForcedOrientation == 0 && (Math.Abs(_Client.Rotation) == 90 || _Client.Rotation == 270 || _Client.Rotation == -1)
                        || _Client.ForcedOrientation == 1 || _Client.ForcedOrientation == 2))
                    { return _Client.Height; }
                    else
                        return _Client.Width;
                }
            }
        }

        public int ClientDeviceStartupVisibility {
            get {
                if (_Client == null) { return 0; }
                else { return _Client.ClientDeviceStartupVisibility; }
            }
        }

        public RFServerWrapperDeviceOrientation ClientForcedOrientation {
            get {
                if (_Client == null) { return RFServerWrapperDeviceOrientation.Portrait; }
                else { return (RFServerWrapperDeviceOrientation)_Client.ForcedOrientation; }
            }
        }

        public int ClientForcedRotation {
            get {
                if (_Client == null) { return 0; }
                else { return _Client.ForcedRotation; }
            }
        }

        public bool ClientHasMirroringPixelBuffer {
            get {
                if (_Client == null) { return false; }
                else { return _Client.MirroringHasPixelBuffer; }
            }
        }

        public bool ClientHasVideoPixelBuffer {
            get {
                if (_Client == null) { return false; }
                else { return _Client.VideoHasPixelBuffer; }
            }
        }

        /// <summary>
        /// Unlike ClientCurrentHeight, this swaps only while DeviceState is StreamingVideo and
        /// Rotation is 90 or -90; a Rotation of 270 does not swap here. Listeners hear of changes
        /// to it from the Client setter; the DeviceState setter announces only DeviceState.
        /// </summary>
        public int ClientHeight {
            get {
                if (_Client == null) { return -1; }
                else {

                    // If video is being streamed and the stream is rotated, use the width.
                    if (_DeviceState == DeviceStates.StreamingVideo && Math.Abs(ClientRotation) == 90) { return _Client.Width; }
                    else { return _Client.Height; }
                }
            }
        }

        public int ClientIndex {
            get {
                if (_Client == null) { return -1; }
                else { return _Client.Index; }
            }
        }

        public int ClientInitialHeight {
            get {
                if (_Client == null) { return 0; }
                else { return _Client.InitialHeight; }
            }
        }

        public int ClientInitialWidth {
            get {
                if (_Client == null) { return 0; }
                else { return _Client.InitialWidth; }
            }
        }

        public bool ClientIsVisible {
            get {
                if (_Client == null) { return false; }
                else { return _Client.IsVisible; }
            }
        }


        /// <summary>
        /// With no client ClientIsVisible is false, so this is false as well; otherwise it is false
        /// only while music is streaming.
        /// </summary>
        public bool ClientIsVisibleAndIsNotStreamingAudioOnly {
            get {
                if (ClientIsVisible == true && IsStreamingAudioOnly == false) { return true; }
                else { return false; }
            }
        }

        public bool ClientIsEmphasized {
            get {
                if (_Client == null) { return false; }
                else { return _Client.IsEmphasized; }
            }
        }

        public RFServerWrapperDeviceOrientation ClientOrientation {
            get {
                if (_Client == null) { return RFServerWrapperDeviceOrientation.Portrait; }
                else { return (RFServerWrapperDeviceOrientation)_Client.Orientation; }
            }
        }

        public int ClientRotation {
            get {
                if (_Client == null) { return 0; }
                else { return _Client.Rotation; }
            }
        }


        public int ClientScaleMode {
            get {
                if (_Client == null) { return 0; }
                else { return _Client.ScaleMode; }
            }
        }

        /// <summary>
        /// Pairs with ClientHeight: under the same StreamingVideo and 90-degree condition it
        /// returns Height instead of Width.
        /// </summary>
        public int ClientWidth {
            get {
                if (_Client == null) { return -1; }
                else {

                    // If video is being streamed and the stream is rotated, use the height.
                    if (_DeviceState == DeviceStates.StreamingVideo && Math.Abs(ClientRotation) == 90) { return _Client.Height; }
                    else { return _Client.Width; }
                }
            }
        }

        /// <summary>
        /// Derived from the connection type, so with no client the type is None and the category
        /// comes out Unknown.
        /// </summary>
        public DeviceCategories DeviceCategory => GetDeviceCategoryByClientConnectionDeviceType(ClientConnectionDeviceType);

        /// <summary>
        /// A null Id concatenates as empty, so a device with no client and DeviceType left Unknown
        /// reads "Name: [Unknown Device] ID:  Index: -1".
        /// </summary>
        public string DeviceInfo => ("Name: " + Name) + " ID: " + Id + " Index: " + ClientIndex.ToString();

        public DeviceStates DeviceState {
            get => _DeviceState;
            set {
                _DeviceState = value;
                NotifyPropertyChanged("DeviceState");
            }
        }

        public DeviceTypes DeviceType {
            get => _DeviceType;
            set {
                _DeviceType = value;
                NotifyPropertyChanged("DeviceType");
            }
        }


        /// <summary>
        /// ClassHub data wins first, then music metadata, then the device name. Example: streaming
        /// Music with artist "A" and track "T" gives "A - T"; with an empty track it gives "A";
        /// with an empty artist it falls through to Name.
        /// </summary>
        public string DisplayText {
            get {
                if (HasClassHubProperties) {
                    return ClassHubUserName;
                }
                else if (ClientCurrentlyStreaming == RFServerWrapperCurrentlyStreaming.Music && !string.IsNullOrEmpty(AudioArtist)) {
                    return AudioArtist + (string.IsNullOrEmpty(AudioTrackName) ? "" : " - " + AudioTrackName);
                }
                else {
                    return Name;
                }
            }
        }

        /// <summary>
        /// Follows the same precedence as DisplayText but leaves out the music branch, so it never
        /// shows artist or track.
        /// </summary>
        public string DisplayTextNoAudioInfo {
            get {
                if (HasClassHubProperties) {
                    return ClassHubUserName;
                }
                else {
                    return Name;
                }
            }
        }

        public bool HasAlbumArtwork {
            get {
                if (AlbumArtworkImageSource != null) { return true; }
                else { return false; }
            }
        }

        public bool HasIcon => false;

        public bool HasIconMenu => false;

        /// <summary>
        /// Returns the preview image or null, which is the same value as PreviewImageSource; the
        /// PreviewImageSource setter also announces IconSource so the two stay in step.
        /// </summary>
        public ImageSource IconSource {
            get {
                if (_PreviewImageSource != null) { return PreviewImageSource; }
                else { return null; }
            }
        }

        public string Id {
            get {
                if (_Client == null) { return null; }
                else { return _Client.Id; }
            }
        }

        /// <summary>
        /// Music is the only streaming kind treated as audio-only. With no client
        /// ClientCurrentlyStreaming is Nothing, so this is false.
        /// </summary>
        public bool IsStreamingAudioOnly {
            get {

                if (ClientCurrentlyStreaming == RFServerWrapperCurrentlyStreaming.Music) { return true; }
                else { return false; }
            }
        }

        public double MaxListItemTextWidth => MAXLISTITEMTEXTWIDTH;

        /// <summary>
        /// Never returns null or empty: a missing name becomes the literal "[Unknown Device]".
        /// </summary>
        public string Name {
            get {

                // Without a client the cached name is overwritten from DeviceType on every read,
                // in its non-display form; for example, iPadPro10_5 gives "iPad Pro 10.5" instead
                // of "iPad Pro".
                if (_Client == null) {
                    _Name = GetDeviceTypeName(DeviceType, false);
                }

                // Covers both the null that GetDeviceTypeName returns for Unknown and a blank name
                // converted from the client.
                if (string.IsNullOrEmpty(_Name)) { return "[Unknown Device]"; }
                return _Name;
            }
        }

        public bool OSRequiresListBoxSpacer => OSREQUIRESLISTBOXSPACER;

        public ImageSource PreviewImageSource {
            get => _PreviewImageSource;
            set {
                _PreviewImageSource = value;
                NotifyPropertyChanged("PreviewImageSource");
                NotifyPropertyChanged("IconSource");
            }
        }

        /// <summary>
        /// This is the device's own scaling choice, separate from ClientScaleMode, which reads the
        /// connection's integer ScaleMode.
        /// </summary>
        public RFWinLayoutScaleMode Scaling {
            get => _Scaling;
            set {
                _Scaling = value;
                NotifyPropertyChanged("Scaling");
            }
        }

        /// <summary>
        /// Compares the oriented sizes, so a 1080 by 1920 client whose orientation swaps the
        /// dimensions reads 1920 wide by 1080 high and gives true. Equal sizes give false.
        /// </summary>
        public bool ShouldBeLandscapeOrientation {
            get {
                if (_Client == null) { return false; }
                if (ClientCurrentWidth > ClientCurrentHeight) {
                    return true;
                }
                else {
                    return false;
                }
            }
        }

        public double StreamHeight {
            get => _StreamHeight;
            set {
                _StreamHeight = value;
                NotifyPropertyChanged("StreamHeight");
            }
        }

        public double StreamWidth {
            get => _StreamWidth;
            set {
                _StreamWidth = value;
                NotifyPropertyChanged("StreamWidth");
            }
        }

        public double VideoDuration {
            get => _VideoDuration;
            set {
                _VideoDuration = value;
                NotifyPropertyChanged("VideoDuration");
            }
        }

        public double VideoLoaded {
            get => _VideoLoaded;
            set {
                _VideoLoaded = value;
                NotifyPropertyChanged("VideoLoaded");
            }
        }

        public double VideoPosition {
            get => _VideoPosition;
            set {
                _VideoPosition = value;
                NotifyPropertyChanged("VideoPosition");
            }
        }

        public RFServerWrapperAirPlayHTTPVideoClientState VideoState {
            get => _VideoState;
            set {
                _VideoState = value;
                NotifyPropertyChanged("VideoState");
            }
        }

        public bool WindowShouldWaitForPixelBuffer {
            get => _WindowShouldWaitForPixelBuffer;
            set {
                _WindowShouldWaitForPixelBuffer = value;
                NotifyPropertyChanged("WindowShouldWaitForPixelBuffer");
            }
        }

        public DeviceFrame Frame {
            get => _Frame;
            set {
                _Frame = value;
                NotifyPropertyChanged("Frame");
            }
        }

        /// <summary>
        /// Whether the device's open window shows its frame; false without a window.
        /// </summary>
        public bool IsFrameShown => DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.ContainsKey(ClientIndex) && DeviceWindow.OpenDeviceWindows[ClientIndex].IsFrameShown;

        /// <summary>
        /// Plain auto-property: unlike PromptResult, it raises no change notification when set.
        /// </summary>
        public bool IsPromptResultRemembered { get; set; }

        public bool IsRecording {
            get => _IsRecording;
            set {
                _IsRecording = value;
                NotifyPropertyChanged("IsRecording");
            }
        }

        /// <summary>
        /// The scaling (as a number) to restore when full screen ends.
        /// </summary>
        public int PreFullScreenClientScaleMode { get; set; }

        public PromptResults PromptResult {
            get => _PromptResult;
            set {
                _PromptResult = value;
                NotifyPropertyChanged("PromptResult");
            }
        }

        public bool RememberedDataRecovered { get; set; }

        /// <summary>
        /// NaN until a window position is remembered.
        /// </summary>
        public double RememberedDeviceWindowLeft { get; set; } = double.NaN;

        /// <summary>
        /// Starts as NaN, like RememberedDeviceWindowLeft. Test it with double.IsNaN, because NaN
        /// == NaN is false.
        /// </summary>
        public double RememberedDeviceWindowTop { get; set; } = double.NaN;

        /// <summary>
        /// Set by ReflectorSettings.AddRememberedDevice when the device had no ids to be remembered by.
        /// </summary>
        public bool UnableToAddToRememberedDevicesPreviously { get; internal set; }

        #region Constructor

        /// <summary>
        /// Leaves Client null, so every client-backed property returns its fallback and Name is
        /// derived from DeviceType.
        /// </summary>
        public Device() { }

        public Device(RFWinClientConnection client) {

            // Returning here keeps Client null without entering the setter, whose UpdateName call
            // reads _Client.Name.
            if (client == null) { return; }
            Client = client;
        }

        #endregion //Constructor

        #region Methods

        /// <summary>
        /// Overload for callers that need only the first two ids; the index-and-name id is computed
        /// and discarded.
        /// </summary>
        internal void GetPossibleIds(out string clientId, out string typeAndNameId) {

            string unusedIndexAndName = null;
            GetPossibleIds(out clientId, out typeAndNameId, out unusedIndexAndName);
        }

        /// <summary>
        /// Each output starts null and is filled only when its inputs are present. With no client,
        /// all three outputs stay null.
        /// </summary>
        internal void GetPossibleIds(out string clientId, out string typeAndNameId, out string indexAndName) {

            clientId = null;
            typeAndNameId = null;
            indexAndName = null;

            if (Client != null) {

                // An id equal to App.UNKNOWNDEVICEID is reported as null rather than as a usable
                // id.
                clientId = (Client.Id == App.UNKNOWNDEVICEID) ? null : Client.Id;

                // Enum ToString gives the member name, for example IPhone7, which becomes the
                // prefix of typeAndNameId.
                string clientDeviceTypeString = (ClientConnectionDeviceType == RFWinClientDeviceType.None) ? null : ClientConnectionDeviceType.ToString();

                // The blank check happens before conversion, and the conversion is the same call
                // UpdateName makes, so these ids carry the same name text that Name shows.
                string clientNameString = string.IsNullOrWhiteSpace(_Client.Name) ? null : SquirrelsConversion.ConvertSpecialChars(_Client.Name, true);

                if (!string.IsNullOrWhiteSpace(clientDeviceTypeString) && !string.IsNullOrWhiteSpace(clientNameString)) {
                    // Built only when both the type and the name are present. Example: type
                    // IPhone7 with converted name N gives "IPhone7_N".
                    typeAndNameId = clientDeviceTypeString + "_" + clientNameString;
                }

                if (!string.IsNullOrWhiteSpace(clientNameString)) {
                    // Needs only the name; the raw client index is used as it is. Example: index 3
                    // with converted name N gives "3_N".
                    indexAndName = _Client.Index.ToString() + "_" + clientNameString;
                }
            }
        }

        /// <summary>
        /// Passing null selects the default groups in ToString(string).
        /// </summary>
        public override string ToString() {
            return ToString(null);
        }

        /// <summary>
        /// Group names are matched case-insensitively by substring. SIZE adds ClientHeight and
        /// ClientWidth, STATE adds visibility, rotation and streaming, ICON adds the icon members,
        /// and either SIZE or REMEMBERED adds Scaling.
        /// </summary>
        public string ToString(string outputGroups) {

            string output = "Device - ";

            if (string.IsNullOrEmpty(outputGroups)) {
                outputGroups = "PROMPT, SIZE, FRAME, STATE, ICON";
            }
            // REMEMBERED drops the "Device - " prefix here and the Id, Index and type below. For
            // example, ToString("remembered") yields "Name: X, Scaling: Y".
            if (outputGroups.ToUpper().Contains("REMEMBERED")) {
                output = "";
            }

            // Upper-casing once makes the later Contains checks case-insensitive; the REMEMBERED
            // test above upper-cases inline because it runs before this step.
            outputGroups = outputGroups.ToUpper();

            output += "Name: " + ((Name == null) ? "[null]" : Name);

            if (!outputGroups.Contains("REMEMBERED")) {
                output += ", Id: " + ((Id == null) ? "[null]" : Id);
                output += ", Index: " + ClientIndex.ToString();
                output += ", ClientConnectionDeviceType: " + ClientConnectionDeviceType.ToString();
            }
            if (outputGroups.Contains("SIZE")) {
                output += ", ClientHeight: " + ClientHeight.ToString();
                output += ", ClientWidth: " + ClientWidth.ToString();
            }
            if (outputGroups.Contains("STATE")) {
                output += ", ClientIsVisible: " + ClientIsVisible.ToString();
                output += ", ClientRotation: " + ClientRotation.ToString();
                output += ", ClientCurrentlyStreaming: " + ClientCurrentlyStreaming.ToString();
            }

            if (outputGroups.Contains("SIZE") || outputGroups.Contains("REMEMBERED")) {
                output += ", Scaling: " + Scaling.ToString();
            }

            if (outputGroups.Contains("ICON")) {
                output += ", HasIcon: " + HasIcon.ToString();
                output += ", HasIconMenu: " + HasIconMenu.ToString();
                output += ", IconSource: " + ((IconSource == null) ? "[null]" : IconSource.ToString());
            }

            return output;
        }


        /// <summary>
        /// Recomputes the cached name from the client and announces Name and both display texts
        /// only when the converted text changed, so repeated calls with an unchanged name raise
        /// nothing. The != compares string contents. Requires a non-null Client.
        /// </summary>
        internal void UpdateName() {

            string oldName = _Name;
            _Name = SquirrelsConversion.ConvertSpecialChars(_Client.Name, true);

            if (oldName != _Name) {

                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("DisplayText");
                NotifyPropertyChanged("DisplayTextNoAudioInfo");

            }

        }

        #endregion //Methods

        #region Static Methods 

        /// <summary>
        /// Only LandscapeLeft and LandscapeRight count as landscape; every other orientation,
        /// including an unnamed value, gives false.
        /// </summary>
        public static bool CheckOrientationIsLandscape(RFServerWrapperDeviceOrientation orientation) {

            switch (orientation) {

                case RFServerWrapperDeviceOrientation.LandscapeLeft:
                case RFServerWrapperDeviceOrientation.LandscapeRight:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Types not listed give NonCastDevice, while GalaxyS8, Pixel2XL and PixelC give None,
        /// which keeps them apart from ordinary non-cast devices. AndroidChromecastDevice is
        /// treated as 16:9.
        /// </summary>
        public static CastDeviceRatio GetCastDeviceRatioByClientDeviceType(RFWinClientDeviceType deviceType) {

            CastDeviceRatio output = CastDeviceRatio.NonCastDevice;
            switch (deviceType) {

                case RFWinClientDeviceType.AndroidChromecastDevice:
                    output = CastDeviceRatio.CastDevice16by9;
                    break;

                case RFWinClientDeviceType.CastDevice4by3:
                    output = CastDeviceRatio.CastDevice4by3;
                    break;

                case RFWinClientDeviceType.CastDevice3by2:
                    output = CastDeviceRatio.CastDevice3by2;
                    break;

                case RFWinClientDeviceType.CastDevice16by9:
                    output = CastDeviceRatio.CastDevice16by9;
                    break;

                case RFWinClientDeviceType.CastDevice16by10:
                    output = CastDeviceRatio.CastDevice16by10;
                    break;

                case RFWinClientDeviceType.CastDevice5by3:
                    output = CastDeviceRatio.CastDevice5by3;
                    break;

                case RFWinClientDeviceType.GalaxyS8:
                    output = CastDeviceRatio.None;
                    break;

                case RFWinClientDeviceType.Pixel2XL:
                    output = CastDeviceRatio.None;
                    break;

                case RFWinClientDeviceType.PixelC:
                    output = CastDeviceRatio.None;
                    break;

            }

            return output;
        }

        /// <summary>
        /// Returns the empty string for None and NonCastDevice. Example: CastDevice16by10 gives
        /// "16:10".
        /// </summary>
        public static string GetCastRatioString(CastDeviceRatio ratio) {

            string output = "";
            switch (ratio) {

                case CastDeviceRatio.CastDevice4by3:
                    output = "4:3";
                    break;

                case CastDeviceRatio.CastDevice3by2:
                    output = "3:2";
                    break;

                case CastDeviceRatio.CastDevice16by9:
                    output = "16:9";
                    break;

                case CastDeviceRatio.CastDevice16by10:
                    output = "16:10";
                    break;

                case CastDeviceRatio.CastDevice5by3:
                    output = "5:3";
                    break;

            }

            return output;
        }

        /// <summary>
        /// Reverses GetDeviceCategoryByType where that mapping is one-to-one; categories that cover
        /// several types pick one of them, so Desktop gives MacDesktop, ChromecastAndroid gives
        /// Pixel and iPhone4 gives iPhone4s. A PCDesktop type therefore comes back as MacDesktop.
        /// Unmatched categories, including Unknown, give Unknown.
        /// </summary>
        public static DeviceTypes GetDefaultDeviceTypeByCategory(DeviceCategories deviceCategories) {
            switch (deviceCategories) {
                case DeviceCategories.iPhone4: return DeviceTypes.iPhone4s;
                case DeviceCategories.iPhone5: return DeviceTypes.iPhone5;
                case DeviceCategories.iPhone5c: return DeviceTypes.iPhone5c;
                case DeviceCategories.iPhone5s: return DeviceTypes.iPhone5s;
                case DeviceCategories.iPhoneSe: return DeviceTypes.iPhoneSe;
                case DeviceCategories.iPhone6: return DeviceTypes.iPhone6;
                case DeviceCategories.iPhone6Plus: return DeviceTypes.iPhone6Plus;
                case DeviceCategories.iPhone6s: return DeviceTypes.iPhone6s;
                case DeviceCategories.iPhone6sPlus: return DeviceTypes.iPhone6sPlus;
                case DeviceCategories.iPhone7: return DeviceTypes.iPhone7;
                case DeviceCategories.iPhone7Plus: return DeviceTypes.iPhone7Plus;
                case DeviceCategories.iPhone8: return DeviceTypes.iPhone8;
                case DeviceCategories.iPhone8Plus: return DeviceTypes.iPhone8Plus;
                case DeviceCategories.iPhoneX: return DeviceTypes.iPhoneX;
                case DeviceCategories.iPhoneXS: return DeviceTypes.iPhoneXS;
                case DeviceCategories.iPhoneXSMax: return DeviceTypes.iPhoneXSMax;
                case DeviceCategories.iPhoneXR: return DeviceTypes.iPhoneXR;
                case DeviceCategories.iPod: return DeviceTypes.iPod;

                case DeviceCategories.iPad: return DeviceTypes.iPad;
                case DeviceCategories.iPadAir: return DeviceTypes.iPadAir;
                case DeviceCategories.iPadmini: return DeviceTypes.iPadmini;
                case DeviceCategories.iPadPro: return DeviceTypes.iPadPro;
                case DeviceCategories.iPadPro9_7: return DeviceTypes.iPadPro9_7;
                case DeviceCategories.iPadPro10_5: return DeviceTypes.iPadPro10_5;
                case DeviceCategories.iPadPro11_2018: return DeviceTypes.iPadPro11_2018;
                case DeviceCategories.iPadPro12_9_2018: return DeviceTypes.iPadPro12_9_2018;

                case DeviceCategories.Desktop: return DeviceTypes.MacDesktop;
                case DeviceCategories.Webcam: return DeviceTypes.Webcam;
                case DeviceCategories.LocalDisplay: return DeviceTypes.LocalDisplay;

                case DeviceCategories.GalaxyS8: return DeviceTypes.GalaxyS8;
                case DeviceCategories.Pixel2XL: return DeviceTypes.Pixel2XL;
                case DeviceCategories.PixelC: return DeviceTypes.PixelC;
                case DeviceCategories.ChromecastAndroid: return DeviceTypes.Pixel;
            }
            return DeviceTypes.Unknown;
        }

        /// <summary>
        /// Several types share a category: MacDesktop and PCDesktop go to Desktop, and Pixel,
        /// Pixel2, GalaxyPhone, GalaxyTab and NexusPhone go to ChromecastAndroid. GalaxyS8,
        /// Pixel2XL and PixelC keep categories of their own.
        /// </summary>
        public static DeviceCategories GetDeviceCategoryByType(DeviceTypes deviceType) {
            switch (deviceType) {
                case DeviceTypes.iPhone4s: return DeviceCategories.iPhone4;
                case DeviceTypes.iPhone5: return DeviceCategories.iPhone5;
                case DeviceTypes.iPhone5c: return DeviceCategories.iPhone5c;
                case DeviceTypes.iPhone5s: return DeviceCategories.iPhone5s;
                case DeviceTypes.iPhoneSe: return DeviceCategories.iPhoneSe;
                case DeviceTypes.iPhone6: return DeviceCategories.iPhone6;
                case DeviceTypes.iPhone6Plus: return DeviceCategories.iPhone6Plus;
                case DeviceTypes.iPhone6s: return DeviceCategories.iPhone6s;
                case DeviceTypes.iPhone6sPlus: return DeviceCategories.iPhone6sPlus;
                case DeviceTypes.iPhone7: return DeviceCategories.iPhone7;
                case DeviceTypes.iPhone7Plus: return DeviceCategories.iPhone7Plus;
                case DeviceTypes.iPhone8: return DeviceCategories.iPhone8;
                case DeviceTypes.iPhone8Plus: return DeviceCategories.iPhone8Plus;
                case DeviceTypes.iPhoneX: return DeviceCategories.iPhoneX;
                case DeviceTypes.iPhoneXS: return DeviceCategories.iPhoneXS;
                case DeviceTypes.iPhoneXSMax: return DeviceCategories.iPhoneXSMax;
                case DeviceTypes.iPhoneXR: return DeviceCategories.iPhoneXR;
                case DeviceTypes.iPod: return DeviceCategories.iPod;

                case DeviceTypes.iPad: return DeviceCategories.iPad;
                case DeviceTypes.iPadAir: return DeviceCategories.iPadAir;
                case DeviceTypes.iPadmini: return DeviceCategories.iPadmini;
                case DeviceTypes.iPadPro: return DeviceCategories.iPadPro;
                case DeviceTypes.iPadPro9_7: return DeviceCategories.iPadPro9_7;
                case DeviceTypes.iPadPro10_5: return DeviceCategories.iPadPro10_5;
                case DeviceTypes.iPadPro11_2018: return DeviceCategories.iPadPro11_2018;
                case DeviceTypes.iPadPro12_9_2018: return DeviceCategories.iPadPro12_9_2018;

                case DeviceTypes.MacDesktop:
                case DeviceTypes.PCDesktop: return DeviceCategories.Desktop;
                case DeviceTypes.Webcam: return DeviceCategories.Webcam;
                case DeviceTypes.LocalDisplay: return DeviceCategories.LocalDisplay;

                case DeviceTypes.Pixel:
                case DeviceTypes.Pixel2:
                case DeviceTypes.GalaxyPhone:
                case DeviceTypes.GalaxyTab:
                case DeviceTypes.NexusPhone: return DeviceCategories.ChromecastAndroid;

                case DeviceTypes.GalaxyS8: return DeviceCategories.GalaxyS8;
                case DeviceTypes.Pixel2XL: return DeviceCategories.Pixel2XL;
                case DeviceTypes.PixelC: return DeviceCategories.PixelC;
            }
            return DeviceCategories.Unknown;
        }

        /// <summary>
        /// Translates the connection's type enum, whose members are spelled differently (IPhone5C
        /// against iPhone5c). Both iPod types give iPod, Mac, Desktop4K and Desktop5K give Desktop,
        /// and the Android cast device and every CastDevice ratio give ChromecastAndroid. Types not
        /// listed, including GalaxyS8, Pixel2XL, PixelC and None, give Unknown.
        /// </summary>
        public static DeviceCategories GetDeviceCategoryByClientConnectionDeviceType(RFWinClientDeviceType ClientConnectionDeviceType) {
            switch (ClientConnectionDeviceType) {
                case RFWinClientDeviceType.IPhone4: return DeviceCategories.iPhone4;
                case RFWinClientDeviceType.IPhone5: return DeviceCategories.iPhone5;
                case RFWinClientDeviceType.IPhone5C: return DeviceCategories.iPhone5c;
                case RFWinClientDeviceType.IPhone5S: return DeviceCategories.iPhone5s;
                case RFWinClientDeviceType.IPhoneSE: return DeviceCategories.iPhoneSe;
                case RFWinClientDeviceType.IPhone6: return DeviceCategories.iPhone6;
                case RFWinClientDeviceType.IPhone6Plus: return DeviceCategories.iPhone6Plus;
                case RFWinClientDeviceType.IPhone6S: return DeviceCategories.iPhone6s;
                case RFWinClientDeviceType.IPhone6SPlus: return DeviceCategories.iPhone6sPlus;
                case RFWinClientDeviceType.IPhone7: return DeviceCategories.iPhone7;
                case RFWinClientDeviceType.IPhone7Plus: return DeviceCategories.iPhone7Plus;
                case RFWinClientDeviceType.IPhone8: return DeviceCategories.iPhone8;
                case RFWinClientDeviceType.IPhone8Plus: return DeviceCategories.iPhone8Plus;
                case RFWinClientDeviceType.IPhoneX: return DeviceCategories.iPhoneX;
                case RFWinClientDeviceType.IPhoneXS: return DeviceCategories.iPhoneXS;
                case RFWinClientDeviceType.IPhoneXSMAX: return DeviceCategories.iPhoneXSMax;
                case RFWinClientDeviceType.IPhoneXR: return DeviceCategories.iPhoneXR;
                case RFWinClientDeviceType.IPodTouch: return DeviceCategories.iPod;
                case RFWinClientDeviceType.IPodTouch6: return DeviceCategories.iPod;

                case RFWinClientDeviceType.IPad: return DeviceCategories.iPad;

                case RFWinClientDeviceType.IPadAir: return DeviceCategories.iPadAir;

                case RFWinClientDeviceType.IPadMini: return DeviceCategories.iPadmini;

                case RFWinClientDeviceType.IPadPro: return DeviceCategories.iPadPro;
                case RFWinClientDeviceType.IPadPro9_7: return DeviceCategories.iPadPro9_7;
                case RFWinClientDeviceType.IPadPro10_5: return DeviceCategories.iPadPro10_5;
                case RFWinClientDeviceType.IPadPro11_2018: return DeviceCategories.iPadPro11_2018;
                case RFWinClientDeviceType.IPadPro12_9_2018: return DeviceCategories.iPadPro12_9_2018;

                case RFWinClientDeviceType.Mac:
                case RFWinClientDeviceType.Desktop4K:
                case RFWinClientDeviceType.Desktop5K: return DeviceCategories.Desktop;

                case RFWinClientDeviceType.Webcam: return DeviceCategories.Webcam;
                case RFWinClientDeviceType.LocalDisplay: return DeviceCategories.LocalDisplay;

                case RFWinClientDeviceType.AndroidChromecastDevice: return DeviceCategories.ChromecastAndroid;
                case RFWinClientDeviceType.CastDevice4by3: return DeviceCategories.ChromecastAndroid;
                case RFWinClientDeviceType.CastDevice3by2: return DeviceCategories.ChromecastAndroid;
                case RFWinClientDeviceType.CastDevice16by9: return DeviceCategories.ChromecastAndroid;
                case RFWinClientDeviceType.CastDevice16by10: return DeviceCategories.ChromecastAndroid;
                case RFWinClientDeviceType.CastDevice5by3: return DeviceCategories.ChromecastAndroid;
            }
            return DeviceCategories.Unknown;
        }

        /// <summary>
        /// Defaults to the display form, which collapses the sized iPad Pro types into one name.
        /// </summary>
        public static string GetDeviceTypeName(DeviceTypes deviceType) {
            return GetDeviceTypeName(deviceType, true);
        }

        /// <summary>
        /// returnDisplayName matters only for the four sized iPad Pro types: true gives "iPad Pro",
        /// while false keeps the size, so iPadPro12_9_2018 gives "iPad Pro 12.9". MacDesktop,
        /// PCDesktop and LocalDisplay all read "Desktop". Unknown and unlisted values give null,
        /// which Name turns into "[Unknown Device]".
        /// </summary>
        public static string GetDeviceTypeName(DeviceTypes deviceType, bool returnDisplayName) {
            switch (deviceType) {
                case DeviceTypes.iPhone4s: return "iPhone 4s";
                case DeviceTypes.iPhone5: return "iPhone 5";
                case DeviceTypes.iPhone5c: return "iPhone 5c";
                case DeviceTypes.iPhone5s: return "iPhone 5s";
                case DeviceTypes.iPhoneSe: return "iPhone SE";
                case DeviceTypes.iPhone6: return "iPhone 6";
                case DeviceTypes.iPhone6Plus: return "iPhone 6 Plus";
                case DeviceTypes.iPhone6s: return "iPhone 6s";
                case DeviceTypes.iPhone6sPlus: return "iPhone 6s Plus";
                case DeviceTypes.iPhone7: return "iPhone 7";
                case DeviceTypes.iPhone7Plus: return "iPhone 7 Plus";
                case DeviceTypes.iPhone8: return "iPhone 8";
                case DeviceTypes.iPhone8Plus: return "iPhone 8 Plus";
                case DeviceTypes.iPhoneX: return "iPhone X";
                case DeviceTypes.iPhoneXS: return "iPhone XS";
                case DeviceTypes.iPhoneXSMax: return "iPhone XS Max";
                case DeviceTypes.iPhoneXR: return "iPhone XR";
                case DeviceTypes.iPod: return "iPod Touch";

                case DeviceTypes.iPad: return "iPad";
                case DeviceTypes.iPadAir: return "iPad Air";
                case DeviceTypes.iPadmini: return "iPad mini";
                case DeviceTypes.iPadPro: return "iPad Pro";

                case DeviceTypes.iPadPro9_7: if (returnDisplayName) { return "iPad Pro"; } else { return "iPad Pro 9.7"; }
                case DeviceTypes.iPadPro10_5: if (returnDisplayName) { return "iPad Pro"; } else { return "iPad Pro 10.5"; }
                case DeviceTypes.iPadPro11_2018: if (returnDisplayName) { return "iPad Pro"; } else { return "iPad Pro 11"; }
                case DeviceTypes.iPadPro12_9_2018: if (returnDisplayName) { return "iPad Pro"; } else { return "iPad Pro 12.9"; }

                case DeviceTypes.MacDesktop: return "Desktop";
                case DeviceTypes.PCDesktop: return "Desktop";
                case DeviceTypes.Webcam: return "Webcam";
                case DeviceTypes.LocalDisplay: return "Desktop";

                case DeviceTypes.NexusPhone: return "Nexus Phone";
                case DeviceTypes.GalaxyPhone: return "Galaxy Phone";
                case DeviceTypes.GalaxyTab: return "Galaxy Tablet";

                case DeviceTypes.GalaxyS8: return "Galaxy S8";
                case DeviceTypes.Pixel: return "Pixel";
                case DeviceTypes.Pixel2: return "Pixel 2";
                case DeviceTypes.Pixel2XL: return "Pixel 2XL";
                case DeviceTypes.PixelC: return "Pixel C";
            }
            return null;
        }

        /// <summary>
        /// True exactly for the eight types numbered 291 through 320 in DeviceTypes; the iPhone,
        /// iPad, iPod, desktop, webcam and local display types give false.
        /// </summary>
        public static bool IsCastDeviceType(DeviceTypes type) {
            switch (type) {
                case DeviceTypes.GalaxyS8:
                case DeviceTypes.Pixel:
                case DeviceTypes.Pixel2:
                case DeviceTypes.Pixel2XL:
                case DeviceTypes.PixelC:
                case DeviceTypes.GalaxyPhone:
                case DeviceTypes.GalaxyTab:
                case DeviceTypes.NexusPhone: return true;
            }
            return false;
        }

        #endregion //Static Methods

        #region Enums

        /// <summary>
        /// None marks one of the three known devices that has no cast ratio, and NonCastDevice
        /// marks every other non-ratio type; GetCastRatioString gives the empty string for both.
        /// </summary>
        public enum CastDeviceRatio {
            None,
            NonCastDevice,
            CastDevice4by3,
            CastDevice3by2,
            CastDevice16by9,
            CastDevice16by10,
            CastDevice5by3
        }

        /// <summary>
        /// NotYetPrompted is the zero value, so it is the PromptResult of a new Device until that
        /// property is set.
        /// </summary>
        public enum PromptResults {
            NotYetPrompted,
            ApprovedAndShown,
            ApprovedAndHidden,
            Disconnected,
            InvalidCertificate
        }

        /// <summary>
        /// The zero value is ChromecastAndroid rather than Unknown, so an unassigned
        /// DeviceCategories variable reads as ChromecastAndroid.
        /// </summary>
        public enum DeviceCategories {
            ChromecastAndroid,
            Desktop,
            iPad,
            iPadAir,
            iPadmini,
            iPadPro,
            iPadPro9_7,
            iPadPro10_5,
            iPadPro11_2018,
            iPadPro12_9_2018,
            iPhone4,
            iPhone5,
            iPhone5c,
            iPhone5s,
            iPhoneSe,
            iPhone6,
            iPhone6Plus,
            iPhone6s,
            iPhone6sPlus,
            iPhone7,
            iPhone7Plus,
            iPhone8,
            iPhone8Plus,
            iPhoneX,
            iPhoneXS,
            iPhoneXSMax,
            iPhoneXR,
            GalaxyS8,
            Pixel2XL,
            PixelC,
            iPod,
            Webcam,
            LocalDisplay,
            Unknown
        };

        // Enum deviceStates
        public enum DeviceStates {
            /// <summary>
            /// NotFullyConnected is the zero value, so it is the state of a new Device until
            /// DeviceState is set.
            /// </summary>
            NotFullyConnected,
            FullyConnected,
            StreamingAudio,
            Mirroring,
            StreamingVideo, Connected, NotConnected
        }

        // Enum deviceType
        public enum DeviceTypes {
            /// <summary>
            /// Values are explicit: reordering members keeps each number, but changing a number
            /// changes which member any stored or cast integer maps to. Unknown is 0, so it is the
            /// DeviceType of a new Device.
            /// </summary>
            Unknown = 0,
            iPhoneXR = 4,
            iPhoneXSMax = 5,
            iPhoneXS = 6,
            iPhoneX = 7,
            iPhone8 = 8,
            iPhone8Plus = 9,
            iPhone7Plus = 10,
            iPhone7 = 20,
            iPhone6s = 30,
            iPhone6sPlus = 40,
            iPhone6 = 50,
            iPhone6Plus = 60,
            iPhoneSe = 70,
            iPhone5s = 80,
            iPhone5c = 90,
            iPhone5 = 100,
            iPhone4s = 110,
            iPad = 200,
            iPadAir = 210,
            iPadmini = 220,
            iPadPro = 230,
            iPadPro9_7 = 240,
            iPadPro10_5 = 250,
            iPadPro11_2018 = 260,
            iPadPro12_9_2018 = 270,
            iPod = 290,
            GalaxyS8 = 291,
            Pixel = 292,
            Pixel2 = 293,
            Pixel2XL = 294,
            PixelC = 295,
            GalaxyPhone = 300,
            GalaxyTab = 310,
            NexusPhone = 320,
            MacDesktop = 500,
            PCDesktop = 510,
            Webcam = 600,
            LocalDisplay = 610
        }

        #endregion //Enums

    }

}
