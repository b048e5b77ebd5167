/*
 * Backs a WPF preferences dialog that shows stored application settings in checkboxes, combo
 * boxes, color pickers and a network-interface grid, and writes the user's edits back. On Loaded,
 * the combo boxes are first filled with tagged options. LoadPreferences then selects the items
 * whose Tag matches ReflectorSettings and ReflectorRegistrySettings. SavePreferences, reached from
 * OK or Apply, validates the form, flags each changed setting, writes the new values and notifies
 * MainWindow and the owner window. The shared InProcessOfManuallySettingValue flag is raised
 * around programmatic changes so change handlers do not mark the form dirty, while
 * SettingsNeedSaved and the Apply button track whether a save is pending.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SquirrelsWPFControls;
using SquirrelsWPFObjects;
using Squirrels;
using Xceed.Wpf.Toolkit;
using Reflector.Properties;
using Color = System.Windows.Media.Color;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    public partial class PreferencesWindow
    {

        #region Constants, Enums, Structs, Variables

        /// <summary>
        /// Highest port accepted for the custom base audio port, the largest value a 16-bit TCP or
        /// UDP port number can hold. The constructor gives both bounds to the numeric port textbox,
        /// and LoadPreferences reuses them to decide whether a stored port is displayed.
        /// </summary>
        private const int MAXBASEPORT = 65535;
        /// <summary>
        /// Lowest accepted custom base audio port, the first number above the well-known port
        /// range. A stored 1023 falls below it and is therefore not put into the textbox when
        /// loading.
        /// </summary>
        private const int MINBASEPORT = 1024;

        /// <summary>
        /// Guard raised while code, not the user, changes control values. Change handlers check it
        /// and return early, and SetApplyButtonIsEnabled ignores calls while it is set, so loading
        /// values or filling lists does not mark the form as needing a save. Whoever sets it to
        /// true must set it back to false afterwards, or later user edits are ignored.
        /// </summary>
        private bool InProcessOfManuallySettingValue;
        /// <summary>
        /// Becomes true only at the very end of LoadPreferences. Until then,
        /// SetApplyButtonIsEnabled and the renderer and localization handlers do nothing, so events
        /// raised while the window is first populated cannot enable Apply or show restart notices.
        /// </summary>
        private bool PreferencesLoaded;
        /// <summary>
        /// Pending-save flag read by the OK button: while it is false, OK closes without calling
        /// SavePreferences. SetApplyButtonIsEnabled(true) and the two recording helpers set it, and
        /// only a successful SavePreferences clears it.
        /// </summary>
        private bool SettingsNeedSaved;
        /// <summary>
        /// Set when the renderer checkbox differs from App.UseClassicRenderer, or when
        /// SavePreferences writes the renderer setting to the registry. It is internal so other
        /// code in the assembly can read it after the dialog closes; nothing in this class resets
        /// it to false.
        /// </summary>
        internal bool RestartRequired;

        #endregion

        #region Initialization

        /// <summary>
        /// Default initializer
        /// </summary>
        public PreferencesWindow()
        {
            // InitializeComponent applies XAML values, which can raise Checked, SelectionChanged
            // or TextChanged on controls with wired handlers; the guard makes those handlers
            // return before they treat the values as user edits.
            InProcessOfManuallySettingValue = true;
            InitializeComponent();
            InProcessOfManuallySettingValue = false;

            Icon = App.GetIcon();

            // The text is built in code so the registered-symbol string from SquirrelsWPFSettings
            // can be inserted into the sentence.
            ClassHubAboutText.Text = "ClassHub is a new technology from the creators of Reflector Teacher"+SquirrelsWPFSettings.RegisteredSymbol+" that manages common classroom devices.  It works great with the Reflector software already deployed in more than 100,000 classrooms.";
            // The numeric port box gets its limits from the same constants that LoadPreferences
            // checks, so the range a user can enter matches the range that is later shown.
            CustomBaseAudioPortTextBox.MaxValue = MAXBASEPORT;
            CustomBaseAudioPortTextBox.MinValue = MINBASEPORT;

            // CheckPreferenceOverrides sets IsChecked on several checkboxes, and the guard keeps
            // their Checked handlers from reacting. It runs before Loaded, so machine-wide locks
            // are already in place when LoadPreferences fills in the stored values.
            InProcessOfManuallySettingValue = true;
            CheckPreferenceOverrides();
            InProcessOfManuallySettingValue = false;

            // Removes the Transparent entry from the recording color picker's standard palette, so
            // that list offers no fully transparent recording background. Names are compared
            // case-insensitively by upper-casing, the search stops at the first match, and the
            // edited collection is assigned back to StandardColors.
            var colors = RecordingColorPicker.StandardColors;
            ColorItem unwantedColorItem = null;
            foreach (var colorItem in colors)
            {
                if (colorItem.Name.ToUpper() == "TRANSPARENT")
                {
                    unwantedColorItem = colorItem;
                    break;
                }
            }
            colors.Remove(unwantedColorItem);
            RecordingColorPicker.StandardColors = colors;

            // These tabs and the account label and sign-out button are made visible here, whatever
            // visibility the XAML gave them.
            PreferencesTabControlDirectorTab.Visibility = Visibility.Visible;
            PreferencesTabControlStudentTab.Visibility = Visibility.Visible;

            YouTubeAccountLabel.Visibility = Visibility.Visible;
            YouTubeSignOutButton.Visibility = Visibility.Visible;

            ClassHubTabItem.Visibility = Visibility.Visible;
        }

        #endregion

        #region Event Handlers

        #region Control
        /// <summary>
        /// Saves without closing. The Apply button is disabled only when SavePreferences succeeds;
        /// after a validation failure it stays enabled, so the user can correct the field and apply
        /// again.
        /// </summary>
        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [PREFS] User clicked Apply button");
            if (SavePreferences() == false)
            {
                return;
            }

            SetApplyButtonIsEnabled(false);
        }
        /// <summary>
        /// Closes without calling SavePreferences, so ReflectorSettings and
        /// ReflectorRegistrySettings keep the values they had before the dialog opened.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [PREFS] User clicked Cancel button");
            Close();
        }

        /// <summary>
        /// Delegates to ClearDeviceCache, which asks for confirmation before anything is cleared.
        /// </summary>
        private void ClearDeviceCacheButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [PREFS] User clicked Clear Device Cache button");
            ClearDeviceCache();
        }

        /// <summary>
        /// Only logs the click. It changes no setting and does not touch the Apply button.
        /// </summary>
        private void DebugButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [PREFS] User clicked Debug button");
        }

        /// <summary>
        /// The button is disabled only while Process.Start hands the page to the system's default
        /// handler, then enabled again within the same call.
        /// </summary>
        private void DiscoverClassHubButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [PREFS] User clicked Discover ClassHub button");

            DiscoverClassHubButton.IsEnabled = false;
            var url = "http://vendor.example/classhub/source/rft-prefs/";
            Process.Start(url);
            DiscoverClassHubButton.IsEnabled = true;
        }

        /// <summary>
        /// Moves DefaultResolutionComboBox forward until its selection agrees with the recording
        /// resolution, using the same prefix-stripping comparison as SetRecordingResolutionOption.
        /// Each pass re-reads the current selection, and while the pair disagrees, that pass's item
        /// becomes selected and is tested on the next pass. Example: recording iPad with 1080p
        /// selected moves the selection through 720p, 4K and 4:3 to iPad, after which every pass
        /// agrees and the selection stays. A pair that already agrees is never changed.
        /// </summary>
        private void FixResolutionIssue_Click(object sender, RoutedEventArgs e)
        {
            foreach (ComboBoxItem dropdownitem in DefaultResolutionComboBox.Items)
            {
                var resolution = (RFServerWrapper.RFServerWrapperOptimizeMode) ((ComboBoxItem) DefaultResolutionComboBox.SelectedItem).Tag;
                var recordingresolution = (ReflectorSettings.RFRecordingResolution) ((ComboBoxItem) ResolutionComboBox.SelectedItem).Tag;
                // Stripping the enum prefixes leaves comparable names; for example,
                // RFServerWrapperOptimizeiPad and RFRecordingiPad both become iPad, and the
                // lower-cased default name must contain the lower-cased recording name.
                string resolutionstr = resolution.ToString().Replace("RFServerWrapperOptimize", "");
                string recordingresolutionstr = recordingresolution.ToString().Replace("RFRecording", "");
                // The 6 and 6 Plus pairs are tested explicitly because the substring test alone
                // would accept iphone6 inside iphone6plus; with these clauses, a default of
                // iPhone6Plus and a recording of iPhone6 count as a mismatch.
                if (resolution == RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone6Plus && recordingresolution == ReflectorSettings.RFRecordingResolution.RFRecordingiPhone6 ||
                    resolution == RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone6 && recordingresolution == ReflectorSettings.RFRecordingResolution.RFRecordingiPhone6Plus ||
                    !(resolutionstr.ToLower().Contains(recordingresolutionstr.ToLower())))
                {
                    DefaultResolutionComboBox.SelectedItem = dropdownitem;
                    ResolutionWarning.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Learn more about Reflector Director
        /// </summary>
        private void LearnMoreButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [PREFS] User clicked Reflector Director Learn More button");
            Process.Start("http://www.vendor.example/reflector/director/source/rft-prefs");
        }

        /// <summary>
        /// Copies a row checkbox into IsEnabled of the RFNetworkInterface bound to that row. Events
        /// raised before the grid has loaded, or while values are set in code, are ignored. So is
        /// any sender that is not exactly a CheckBox whose DataContext is exactly an
        /// RFNetworkInterface; the exact GetType comparisons also reject subclasses.
        /// </summary>
        private void NetworkInterfaceEnabledCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (NetworkInterfacesDataGrid.IsLoaded == false || InProcessOfManuallySettingValue == true)
            {
                return;
            }

            if (sender == null)
            {
                return;
            }

            if (sender.GetType() != typeof(CheckBox))
            {
                return;
            }

            var senderCheckBox = (CheckBox)sender;

            if (senderCheckBox.DataContext == null)
            {
                return;
            }

            if (senderCheckBox.DataContext.GetType() != typeof(RFNetworkInterface))
            {
                return;
            }

            var networkInterface = (RFNetworkInterface)senderCheckBox.DataContext;

            // IsChecked is a nullable bool, so comparing with true maps both unchecked and
            // indeterminate to false.
            networkInterface.IsEnabled = senderCheckBox.IsChecked == true;

            SetApplyButtonIsEnabled(true);
        }

        /// <summary>
        /// Uses the same guards as the enabled-column handler, then keeps at most one preferred
        /// interface: checking a row clears IsPreferred on every row with a different Id.
        /// Unchecking clears only that row, so having no preferred interface is allowed.
        /// </summary>
        private void NetworkInterfacePreferredCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (NetworkInterfacesDataGrid.IsLoaded == false || InProcessOfManuallySettingValue == true)
            {
                return;
            }

            if (sender == null)
            {
                return;
            }

            if (sender.GetType() != typeof(CheckBox))
            {
                return;
            }

            var senderCheckBox = (CheckBox)sender;
            if (senderCheckBox.DataContext == null)
            {
                return;
            }

            if (senderCheckBox.DataContext.GetType() != typeof(RFNetworkInterface))
            {
                return;
            }

            var networkInterface = (RFNetworkInterface)senderCheckBox.DataContext;
            networkInterface.IsPreferred = senderCheckBox.IsChecked == true;

            if (networkInterface.IsPreferred)
            {
                // ItemsSource is cast back to a List because RefreshNetworkInterfaces binds the
                // grid to a list built with ToList.
                foreach (var item in (List<RFNetworkInterface>)NetworkInterfacesDataGrid.ItemsSource)
                {
                    if (item.Id != networkInterface.Id)
                    {
                        item.IsPreferred = false;
                    }
                }
            }

            SetApplyButtonIsEnabled(true);
        }

        /// <summary>
        /// The option's Tag is true for specific interfaces and false for all interfaces, and the
        /// interface grid is editable only when it is true. Apply is enabled even if the selected
        /// item or its Tag fails the type checks.
        /// </summary>
        private void NetworkOptionsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (InProcessOfManuallySettingValue == true)
            {
                return;
            }

            if (NetworkOptionsComboBox.SelectedItem != null && NetworkOptionsComboBox.SelectedItem.GetType() == typeof(ComboBoxItem))
            {
                if (((ComboBoxItem)NetworkOptionsComboBox.SelectedItem).Tag != null && ((ComboBoxItem)NetworkOptionsComboBox.SelectedItem).Tag.GetType() == typeof(bool))
                {
                    bool useSpecific = (bool)((ComboBoxItem)NetworkOptionsComboBox.SelectedItem).Tag;
                    NetworkInterfacesDataGrid.IsEnabled = useSpecific;
                }
            }

            SetApplyButtonIsEnabled(true);

        }

        /// <summary>
        /// Attempts to save the preferences and
        /// if successful, closes the Preferences window
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // With no pending save, OK just closes. With a pending save that fails validation, the
            // window stays open behind the error message so the value can be corrected.
            Logger.P("[UX] [PREFS] User clicked OK button");
            if (SettingsNeedSaved)
            {
                if (SavePreferences() == false)
                {
                    return;
                }
            }

            Close();
        }

        /// <summary>
        /// The watermark is toggled before the guard check, so it also follows passwords assigned
        /// in code by LoadPreferences; only the Apply update is skipped then.
        /// </summary>
        private void PasswordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (((PasswordBox)sender).Password.Length > 0)
            {
                PasswordWatermark.Visibility = Visibility.Hidden;
            }
            else
            {
                PasswordWatermark.Visibility = Visibility.Visible;
            }

            if (InProcessOfManuallySettingValue == true)
            {
                return;
            }

            SetApplyButtonIsEnabled(true);

        }

        private void PreferencesTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void PreferencesWindow_Closed(object sender, EventArgs e)
        {
            Logger.P("[UX] [PREFS] Preferences window closed");
        }

        /// <summary>
        /// Order matters: LoadPreferences selects items by Tag, so InitializeComboBoxOptions must
        /// fill the combo boxes first. Both run on Loaded, after the constructor's overrides, so
        /// IsLoaded is already true when PreferencesLoaded is set.
        /// </summary>
        private void PreferencesWindow_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeComboBoxOptions();
            LoadPreferences();
        }


        /// <summary>
        /// Re-enable Apply button and make changes active
        /// </summary>
        private void Settings_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (InProcessOfManuallySettingValue == true)
            {
                return;
            }

            SetApplyButtonIsEnabled(true);
        }

        /// <summary>
        /// Radio button click (fullscreen background options)
        /// </summary>
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            if (InProcessOfManuallySettingValue == true)
            {
                return;
            }

            SetApplyButtonIsEnabled(true);
        }

        /// <summary>
        /// Re-enable Apply button and make changes active
        /// </summary>
        private void Settings_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (InProcessOfManuallySettingValue == true)
            {
                return;
            }

            SetApplyButtonIsEnabled(true);
        }

        private void RecordingModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SetRecordingModeOption runs before the guard check, so the resolution list and the
            // fps and color controls follow the mode even when the mode is set in code. The cast
            // requires the selected item to be a ComboBoxItem tagged with an RFRecordingMode.
            SetRecordingModeOption((ReflectorSettings.RFRecordingMode)((ComboBoxItem)RecordingModeComboBox.SelectedItem).Tag);

            if (InProcessOfManuallySettingValue == true)
            {
                return;
            }

            SetApplyButtonIsEnabled(true);
        }

        /// <summary>
        /// Re-enable Apply button and make changes active
        /// </summary>
        private void Settings_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (InProcessOfManuallySettingValue == true)
            {
                return;
            }

            SetApplyButtonIsEnabled(true);
        }

        private void SolidColorColorPicker_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (InProcessOfManuallySettingValue == true)
            {
                return;
            }

            SetApplyButtonIsEnabled(true);
        }

        private void ResolutionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // There is no guard here: SetRecordingResolutionOption checks the flag itself before
            // touching SettingsNeedSaved, and SetApplyButtonIsEnabled ignores the call while
            // values are set in code or before loading finishes.
            SetRecordingResolutionOption();

            SetApplyButtonIsEnabled(true);
        }

        private void SecurityComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (InProcessOfManuallySettingValue == true)
            {
                return;
            }

            // Only a selected ComboBoxItem tagged with an RFServerWrapperPasswordMode changes the
            // password controls. The Password mode enables the box and shows its grid, and every
            // other mode disables and hides them. Hiding keeps whatever was typed, but
            // SavePreferences stores a password only in Password mode.
            if (SecurityComboBox.SelectedItem != null && SecurityComboBox.SelectedItem.GetType() == typeof(ComboBoxItem))
            {
                if (((ComboBoxItem)SecurityComboBox.SelectedItem).Tag != null && ((ComboBoxItem)SecurityComboBox.SelectedItem).Tag.GetType() == typeof(RFServerWrapper.RFServerWrapperPasswordMode))
                {
                    RFServerWrapper.RFServerWrapperPasswordMode securityOption = (RFServerWrapper.RFServerWrapperPasswordMode)((ComboBoxItem)SecurityComboBox.SelectedItem).Tag;
                    SetSecurityOption(securityOption);
                    if (securityOption == RFServerWrapper.RFServerWrapperPasswordMode.RFServerWrapperPasswordModePassword)
                    {
                        PasswordGrid.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        PasswordGrid.Visibility = Visibility.Hidden;
                    }
                }
            }

            SetApplyButtonIsEnabled(true);

        }

        private void StudentButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("http://www.vendor.example/reflector/student/source/rft-prefs");
        }

        private void UseClassicRendererCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // Compares the checkbox with App.UseClassicRenderer rather than with the registry
            // value. A differing choice sets RestartRequired and shows a modal restart notice,
            // with each %@ in the resource texts replaced by the application name; switching back
            // to match it raises no notice.
            if (IsLoaded == false || PreferencesLoaded == false || InProcessOfManuallySettingValue == true)
            {
                return;
            }

            if (App.UseClassicRenderer != UseClassicRendererCheckBox.IsChecked.Value)
            {
                RestartRequired = true;
                var mw = new MessageWindow(Properties.Resources.RestartReflectorMessage.Replace("%@", SquirrelsWPFSettings.ApplicationName), Properties.Resources.RestartReflectorTitle.Replace("%@", SquirrelsWPFSettings.ApplicationName), Properties.Resources.Ok.ToUpper());
                // The notice is owned by this window only while the window is visible.
                if (IsVisible)
                {
                    mw.Owner = this;
                }
                // ShowDialog blocks until the notice is dismissed; Apply is enabled only after
                // that.
                mw.ShowDialog();

                SetApplyButtonIsEnabled(true);
            }
        }

        private void UseLocalizationCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // Follows the same guard rules as the renderer handler, but compares against the
            // registry value ReflectorRegistrySettings.UseLocalization and leaves RestartRequired
            // untouched; the restart notice and enabling Apply are its only effects.
            if (IsLoaded == false || PreferencesLoaded == false || InProcessOfManuallySettingValue == true)
            {
                return;
            }

            if (ReflectorRegistrySettings.UseLocalization != UseLocalizationCheckBox.IsChecked.Value)
            {
                var mw = new MessageWindow(Properties.Resources.RestartReflectorMessage.Replace("%@", SquirrelsWPFSettings.ApplicationName), Properties.Resources.RestartReflectorTitle.Replace("%@", SquirrelsWPFSettings.ApplicationName), Properties.Resources.Ok.ToUpper());
                if (IsVisible)
                {
                    mw.Owner = this;
                }
                mw.ShowDialog();

                SetApplyButtonIsEnabled(true);
            }
        }

        private void UseSystemNameCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (InProcessOfManuallySettingValue == true)
            {
                return;
            }

            // Checking the box copies the machine name into BroadcastNameTextBox; unchecking
            // leaves the current text as it is.
            if (UseSystemNameCheckBox.IsChecked == true)
            {
                SetComputerName();
            }

            SetApplyButtonIsEnabled(true);

        }
        private void YouTubeSignOutButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [PREFS] User clicked Sign Out of YouTube button");
            // Clears the linked account through MainWindow when either the API file or the
            // user-authorization file exists; when neither is present, it only tells the user that
            // no account is linked.
            if (File.Exists(YouTubeLiveStreamPage.GetAPIFilePath()) || File.Exists(YouTubeLiveStreamPage.GetUserAuthFilePath()))
            {
                MainWindow.ClearYouTubeAuth(this);
            }
            else
            {
                MessageWindow.ShowDialog("A YouTube account is not currently linked to " + SquirrelsWPFSettings.ApplicationName + ".", this);
            }
        }
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Applies machine-wide registry overrides and disables the matching checkboxes so they
        /// cannot be changed here. The renderer box is forced to the registry value either way,
        /// while the quick-connect and launch-at-login boxes are only ever forced on.
        /// LoadPreferences later writes values derived from the same registry settings into these
        /// boxes, so the locked state survives loading. It does not raise the guard itself; the
        /// constructor wraps the call.
        /// </summary>
        internal void CheckPreferenceOverrides()
        {
            if (ReflectorRegistrySettings.UseClassicRendererSetInLocalMachine == true)
            {
                UseClassicRendererCheckBox.IsChecked = ReflectorRegistrySettings.UseClassicRenderer;
                UseClassicRendererCheckBox.IsEnabled = false;
            }

            if (ReflectorRegistrySettings.ShowQuickConnectAtStartup == true)
            {
                ShowQuickConnectWindowCheckBox.IsChecked = true;
                ShowQuickConnectWindowCheckBox.IsEnabled = false;
            }

            if (ReflectorRegistrySettings.LaunchAtLoginSetInLocalMachine && ReflectorRegistrySettings.LaunchAtLogin)
            {
                LaunchAtLoginCheckBox.IsChecked = true;
                LaunchAtLoginCheckBox.IsEnabled = false;
            }
        }

        private void ClearDeviceCache()
        {
            // Asks for confirmation with a two-button dialog and clears only when DialogResult is
            // true, delegating to MainWindow.ClearDeviceCache. When the owner is missing or is not
            // exactly a MainWindow, a confirmed request does nothing.
            var mw = new MessageWindow(Properties.Resources.ClearDeviceCachePrompt, "", Properties.Resources.ClearDeviceCache, Properties.Resources.Cancel);
            if(IsVisible)
            {
                mw.Owner = this;
            }
            mw.ShowDialog();

            if (mw.DialogResult == true)
            {
                if (Owner != null && Owner.GetType() == typeof(MainWindow))
                {
                    var mainWindow = (MainWindow)Owner;
                    mainWindow.ClearDeviceCache();
                }
            }

        }
        /// <summary>
        /// Sets combobox options based on values defined in MainWindow and ReflectorSettings
        /// </summary>
        private void InitializeComboBoxOptions()
        {
            // Each CreateComboBoxItem call adds an option whose Tag carries the value that
            // LoadPreferences matches and SavePreferences reads. Assigning a returned item to
            // SelectedItem makes it the default, which stays selected when no stored value
            // matches. Items are only added here and never cleared, so this must run once, before
            // LoadPreferences.
            InProcessOfManuallySettingValue = true;

            // Trim('"') strips leading and trailing double-quote characters from the resource
            // text, so a resource of "Always" in quotes shows as Always.
            ShowClientNameComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Always.Trim('"'), DeviceWindow.ShowClientNameOptions.Always, ShowClientNameComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Off, DeviceWindow.ShowClientNameOptions.Off, ShowClientNameComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.OnHover, DeviceWindow.ShowClientNameOptions.OnHover, ShowClientNameComboBox);

            // Default-resolution options are tagged with RFServerWrapperOptimizeMode. These tags
            // form the left side of the resolution comparison in SetRecordingResolutionOption and
            // FixResolutionIssue_Click, whose string matching depends on the enum names.
            DefaultResolutionComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("1080p - 1920x1080 (Recommended)", RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeTenEightyP, DefaultResolutionComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("720p - 1280x720", RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeSevenTwentyP, DefaultResolutionComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("4k - 3840x2160", RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeFourKP, DefaultResolutionComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("4:3 - 1024x768", RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeFourThree, DefaultResolutionComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("iPad - 1200x900", RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPad, DefaultResolutionComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("iPhone 4s - 640x960", RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone4cs, DefaultResolutionComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("iPhone 5/5s - 640x1136", RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone5cs, DefaultResolutionComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("iPhone 6-8 - 750x1334", RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone6, DefaultResolutionComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("iPhone 6-8 Plus - 1080x1920", RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone6Plus, DefaultResolutionComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("iPhone X - 1125x2436", RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhoneX, DefaultResolutionComboBox);
            
            // Scale options carry DeviceScaling.Scalings tags, while ReflectorSettings stores the
            // scale as RFServerWrapper.RFWinLayoutScaleMode; loading and saving cast between the
            // two enums by underlying value.
            DefaultScaleComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.FillScreen.Trim('"'), DeviceScaling.Scalings.StretchToFit, DefaultScaleComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.DefaultSize, DeviceScaling.Scalings.ActualSize, DefaultScaleComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.BestForRetina, DeviceScaling.Scalings.HalfSize, DefaultScaleComboBox);

            // Only the Password tag makes the password box usable, through
            // SecurityComboBox_SelectionChanged and SetSecurityOption.
            SecurityComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.None, RFServerWrapper.RFServerWrapperPasswordMode.RFServerWrapperPasswordModeNone, SecurityComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Password, RFServerWrapper.RFServerWrapperPasswordMode.RFServerWrapperPasswordModePassword, SecurityComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.OnscreenCode, RFServerWrapper.RFServerWrapperPasswordMode.RFServerWrapperPasswordModeOnscreenCode, SecurityComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("One-Time Onscreen Code", RFServerWrapper.RFServerWrapperPasswordMode.RFServerWrapperPasswordModeOneTimeOnscreenCode, SecurityComboBox);

            OnConnectionComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.ConnectAndShowDevice.Trim('"'), RFServerWrapper.RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceVisible, OnConnectionComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.ConnectAndHideDevice, RFServerWrapper.RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceHidden, OnConnectionComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.PromptToApprove, RFServerWrapper.RFServerWrapperDeviceStartupVisibility.RFServerWrapperDevicePrompt, OnConnectionComboBox);

            // The Tag is the ShowFrame value itself: Automatically maps to true and None to false.
            ShowFrameComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Automatically, true, ShowFrameComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.None, false, ShowFrameComboBox);

            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Verbose, Squirrels.LogLevel.Verbose, LoggingLevelComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Debug, Squirrels.LogLevel.Debug, LoggingLevelComboBox);
            // The default here is the third item added, so which item is preselected does not have
            // to follow insertion order.
            LoggingLevelComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Normal, Squirrels.LogLevel.Normal, LoggingLevelComboBox);

            // These Tags hold the disable flag, not an enabled flag: the Enabled option is tagged
            // false and Disabled is tagged true, so each Tag compares directly with
            // DisableAirPlay, DisableChromecast or DisableMiracast.
            AirPlayEnabledComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Enabled, false, AirPlayEnabledComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Disabled, true, AirPlayEnabledComboBox);

            CastEnabledComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Enabled, false, CastEnabledComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Disabled, true, CastEnabledComboBox);

            MiracastEnabledComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Enabled, false, MiracastEnabledComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Disabled, true, MiracastEnabledComboBox);

            // The selected recording mode decides which resolution list SetRecordingModeOption
            // builds, and whether frame rate and background color stay editable.
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.BestForAppStore, ReflectorSettings.RFRecordingMode.RFRecordingModeBestForAppStore, RecordingModeComboBox);
            RecordingModeComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.BestForSingleDevice, ReflectorSettings.RFRecordingMode.RFRecordingModeBestForSingleDevice, RecordingModeComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.AllConnectedDevices, ReflectorSettings.RFRecordingMode.RFRecordingModeAllConnectedDevices, RecordingModeComboBox);

            // Frame-rate labels are literal text; the 29.97 entry is the rate that BestForAppStore
            // later forces.
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("15", ReflectorSettings.RFRecordingFrameRate.RFRecordingFifteenFramesPerSecond, RecordingFpsComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("24", ReflectorSettings.RFRecordingFrameRate.RFRecordingTwentyFourFramesPerSecond, RecordingFpsComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("29.97", ReflectorSettings.RFRecordingFrameRate.RFRecordingTwentyNinePointNineSevenFramesPerSecond, RecordingFpsComboBox);
            RecordingFpsComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("30", ReflectorSettings.RFRecordingFrameRate.RFRecordingThirtyFramesPerSecond, RecordingFpsComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("60", ReflectorSettings.RFRecordingFrameRate.RFRecordingSixtyFramesPerSecond, RecordingFpsComboBox);

            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.VeryHigh, ReflectorSettings.RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityVeryHigh, RecordingQualityComboBox);
            RecordingQualityComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.High, ReflectorSettings.RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityHigh, RecordingQualityComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Medium, ReflectorSettings.RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityMedium, RecordingQualityComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.Low, ReflectorSettings.RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityLow, RecordingQualityComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem(Properties.Resources.VeryLow, ReflectorSettings.RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityVeryLow, RecordingQualityComboBox);

            // The Tag is the UseSpecificNetworkInterfaces value: false for all interfaces and true
            // for specific ones.
            NetworkOptionsComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("Use All Available Interfaces", false, NetworkOptionsComboBox);
            SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("Use Specific Interfaces", true, NetworkOptionsComboBox);

            InProcessOfManuallySettingValue = false;
        }

        /// <summary>
        /// Loads the settings from ReflectorSettings and ReflectorRegistrySettings
        /// into the various controls/comboboxes/etc.
        /// </summary>
        private void LoadPreferences()
        {
            // Selections below are made with the guard raised, so any handlers that fire do not
            // mark the form dirty. Each loop selects the first item whose Tag equals the stored
            // value; when none matches, the default chosen by InitializeComboBoxOptions stays
            // selected.
            InProcessOfManuallySettingValue = true;

            foreach (ComboBoxItem item in AirPlayEnabledComboBox.Items)
            {
                if (item.Tag != null && item.Tag.GetType() == typeof(bool))
                {
                    if ((bool)item.Tag == ReflectorSettings.DisableAirPlay)
                    {
                        AirPlayEnabledComboBox.SelectedItem = item;
                        break;
                    }
                }
            }

            AllowReflectorRemoteDiscoveryCheckBox.IsChecked = ReflectorSettings.AllowReflectorRemoteDiscovery;
            AllowReflectorStudentDiscoveryCheckBox.IsChecked = ReflectorSettings.AllowReflectorStudentDiscovery;
            AlwaysOnTopCheckBox.IsChecked = ReflectorSettings.AlwaysOnTop;
            BroadcastNameTextBox.Text = ReflectorSettings.BroadcastName;

            foreach (ComboBoxItem item in CastEnabledComboBox.Items)
            {
                if (item.Tag != null && item.Tag.GetType() == typeof(bool))
                {
                    if ((bool)item.Tag == ReflectorSettings.DisableChromecast)
                    {
                        CastEnabledComboBox.SelectedItem = item;
                        break;
                    }
                }
            }

            foreach (ComboBoxItem item in MiracastEnabledComboBox.Items)
            {
                if (item.Tag != null && item.Tag.GetType() == typeof(bool))
                {
                    if ((bool)item.Tag == ReflectorSettings.DisableMiracast)
                    {
                        MiracastEnabledComboBox.SelectedItem = item;
                        break;
                    }
                }
            }

            // Only values within the two bounds are shown. A stored 0, meaning no custom
            // port, leaves the box empty, and an empty box saves back as 0.
            if (ReflectorSettings.CustomBaseAudioPort <= MAXBASEPORT && ReflectorSettings.CustomBaseAudioPort >= MINBASEPORT)
            {
                CustomBaseAudioPortTextBox.Text = ReflectorSettings.CustomBaseAudioPort.ToString();
            }

            foreach (ComboBoxItem item in DefaultResolutionComboBox.Items)
            {
                if (item.Tag != null && item.Tag.GetType() == typeof(RFServerWrapper.RFServerWrapperOptimizeMode))
                {
                    if ((RFServerWrapper.RFServerWrapperOptimizeMode)item.Tag == ReflectorSettings.DefaultResolution)
                    {
                        DefaultResolutionComboBox.SelectedItem = item;
                        break;
                    }
                }
            }

            foreach (ComboBoxItem item in DefaultScaleComboBox.Items)
            {
                if (item.Tag != null && item.Tag.GetType() == typeof(DeviceScaling.Scalings))
                {
                    // The stored scale is an RFWinLayoutScaleMode and is cast to
                    // DeviceScaling.Scalings for the comparison, so the two enums must keep
                    // matching underlying values.
                    if ((DeviceScaling.Scalings)item.Tag == (DeviceScaling.Scalings)ReflectorSettings.DefaultScale)
                    {
                        DefaultScaleComboBox.SelectedItem = item;
                        break;
                    }
                }
            }

            DisplayFullscreenCheckBox.IsChecked = ReflectorSettings.DisplayFullscreen;

            // An empty stored background leaves the picker at its XAML color. A string that
            // ColorConverter cannot parse is logged and skipped instead of aborting the load.
            // Values written by SavePreferences are Color.ToString output, such as #FFFF0000 for
            // opaque red, which parses back to the same color.
            if (!string.IsNullOrEmpty(ReflectorSettings.FullscreenBackground))
            {
                try
                {
                    SolidColorColorPicker.SelectedColor = (Color)ColorConverter.ConvertFromString(ReflectorSettings.FullscreenBackground);
                }
                catch (Exception x)
                {
                    Logger.P("Unable to set saved color " + ReflectorSettings.FullscreenBackground + ". Exception: " + x.Message);
                }
            }

            IncludeControlWindowInAutoLayoutCheckBox.IsChecked = ReflectorSettings.IncludeControlWindowInAutoLayout;

            foreach (ComboBoxItem item in LoggingLevelComboBox.Items)
            {
                if (item.Tag != null && item.Tag.GetType() == typeof(Squirrels.LogLevel))
                {
                    if ((Squirrels.LogLevel)item.Tag == ReflectorSettings.LoggingLevel)
                    {
                        LoggingLevelComboBox.SelectedItem = item;
                        break;
                    }
                }
            }

            foreach (ComboBoxItem item in OnConnectionComboBox.Items)
            {
                if (item.Tag != null && item.Tag.GetType() == typeof(RFServerWrapper.RFServerWrapperDeviceStartupVisibility))
                {
                    if ((RFServerWrapper.RFServerWrapperDeviceStartupVisibility)item.Tag == ReflectorSettings.OnConnection)
                    {
                        OnConnectionComboBox.SelectedItem = item;
                        break;
                    }
                }
            }

            foreach (ComboBoxItem item in ShowFrameComboBox.Items)
            {
                if (item.Tag != null && item.Tag.GetType() == typeof(bool))
                {
                    if ((bool)item.Tag == ReflectorSettings.ShowFrame)
                    {
                        ShowFrameComboBox.SelectedItem = item;
                        break;
                    }
                }
            }

            foreach (ComboBoxItem item in SecurityComboBox.Items)
            {
                if (item.Tag != null && item.Tag.GetType() == typeof(RFServerWrapper.RFServerWrapperPasswordMode))
                {
                    if ((RFServerWrapper.RFServerWrapperPasswordMode)item.Tag == ReflectorSettings.Security)
                    {
                        SecurityComboBox.SelectedItem = item;
                        break;
                    }
                }
            }

            // The password box is filled only for Password mode; in other modes it keeps its XAML
            // state. The watermark follows the stored password: hidden when it is non-empty, shown
            // when it is empty or null.
            if (ReflectorSettings.Security == RFServerWrapper.RFServerWrapperPasswordMode.RFServerWrapperPasswordModePassword)
            {
                PasswordTextBox.Password = ReflectorSettings.Password;
                PasswordTextBox.IsEnabled = true;
                PasswordGrid.Visibility = Visibility.Visible;
                if (!string.IsNullOrEmpty(ReflectorSettings.Password))
                {
                    PasswordWatermark.Visibility = Visibility.Hidden;
                }
                else
                {
                    PasswordWatermark.Visibility = Visibility.Visible;
                }

            }

            foreach (ComboBoxItem item in ShowClientNameComboBox.Items)
            {
                if (item.Tag != null && item.Tag.GetType() == typeof(DeviceWindow.ShowClientNameOptions))
                {
                    if ((DeviceWindow.ShowClientNameOptions)item.Tag == ReflectorSettings.ShowClientName)
                    {
                        ShowClientNameComboBox.SelectedItem = item;
                        break;
                    }
                }
            }

            // Rebuilds the paired-remotes panel from the server wrapper each time preferences are
            // loaded.
            RefreshPairedRemotes();

            LaunchAtLoginCheckBox.IsChecked = ReflectorRegistrySettings.LaunchAtLogin;

            // The recording mode is selected and applied before the resolution, because
            // SetRecordingModeOption clears and rebuilds ResolutionComboBox and would discard an
            // earlier selection. The loop skips null items and null Tags but otherwise requires
            // RFRecordingMode tags.
            foreach (ComboBoxItem item in RecordingModeComboBox.Items)
            {
                if (item != null && item.Tag != null)
                {
                    ReflectorSettings.RFRecordingMode recordingMode = (ReflectorSettings.RFRecordingMode)item.Tag;
                    if (recordingMode == ReflectorSettings.RecordingMode)
                    {
                        RecordingModeComboBox.SelectedItem = item;
                        SetRecordingModeOption(recordingMode);
                        break;
                    }
                }
            }
            
            // RecordingBackground holds the string that SavePreferences stores from
            // Color.ToString, which ColorConverter reads back.
            RecordingColorPicker.SelectedColor = (Color)ColorConverter.ConvertFromString(ReflectorSettings.RecordingBackground);

            // Matches against the list that SetRecordingModeOption just built. A stored resolution
            // from the other mode's list is not found, so that list's default, Automatic or 1080p,
            // stays selected.
            foreach (ComboBoxItem item in ResolutionComboBox.Items)
            {
                if ((ReflectorSettings.RFRecordingResolution)item.Tag == ReflectorSettings.RecordingResolution)
                {
                    ResolutionComboBox.SelectedItem = item;
                    break;
                }
            }

            foreach (ComboBoxItem item in RecordingFpsComboBox.Items)
            {
                if ((ReflectorSettings.RFRecordingFrameRate)item.Tag == ReflectorSettings.RecordingFrameRate)
                {
                    RecordingFpsComboBox.SelectedItem = item;
                    break;
                }
            }

            foreach (ComboBoxItem item in RecordingQualityComboBox.Items)
            {
                if ((ReflectorSettings.RFRecorderOutputVideoQuality)item.Tag == ReflectorSettings.RecordingQuality)
                {
                    RecordingQualityComboBox.SelectedItem = item;
                    break;
                }
            }

            // OR-ing in the registry flag keeps the box checked when CheckPreferenceOverrides has
            // locked it on.
            ShowQuickConnectWindowCheckBox.IsChecked = ReflectorSettings.ShowQuickConnectWindowOnStartup || ReflectorRegistrySettings.ShowQuickConnectAtStartup;
            DesktopBackgroundRadioButton.IsChecked = ReflectorSettings.UseDesktopBackground;
            UseClassicRendererCheckBox.IsChecked = ReflectorRegistrySettings.UseClassicRenderer;
            UseLocalizationCheckBox.IsChecked = ReflectorRegistrySettings.UseLocalization;

            // Localization is locked only when its registry value is set machine-wide; unlike the
            // other locks, this one is applied here rather than in CheckPreferenceOverrides.
            if(ReflectorRegistrySettings.UseLocalizationSetInLocalMachine == true) {
                UseLocalizationCheckBox.IsEnabled = false;
            }

            UseSystemNameCheckBox.IsChecked = ReflectorSettings.UseSystemName;

            // The cast requires every network option to have a bool Tag. The grid's enabled state
            // is set directly below because the guard makes
            // NetworkOptionsComboBox_SelectionChanged return before it would do so.
            foreach (ComboBoxItem item in NetworkOptionsComboBox.Items)
            {
                if ((bool)item.Tag == ReflectorSettings.UseSpecificNetworkInterfaces)
                {
                    NetworkOptionsComboBox.SelectedItem = item;
                    break;
                }
            }

            if (ReflectorSettings.UseSpecificNetworkInterfaces == false)
            {
                NetworkInterfacesDataGrid.IsEnabled = false;
            }

            // Both refreshes run after the stored values are applied; RefreshNetworkInterfaces
            // raises the guard itself.
            RefreshMiracastSupport();
            RefreshNetworkInterfaces();

            InProcessOfManuallySettingValue = false;

            // Set last, once every control holds its stored value, so user changes from now on can
            // enable Apply.
            PreferencesLoaded = true;
        }

        /// <summary>
        /// Enables the Miracast combo box only when the server wrapper reports support; the stored
        /// choice stays selected in either case.
        /// </summary>
        private void RefreshMiracastSupport()
        {
            var isMiracastSupported = MainWindow.ServerWrapper.GetIsMiracastSupported();    
            if(isMiracastSupported == false)
            {
                MiracastEnabledComboBox.IsEnabled = false;
            }
            else
            {
                MiracastEnabledComboBox.IsEnabled = true;
            }
        }

        /// <summary>
        /// Detaches the grid, asks MainWindow to rebuild its interface dictionary, then binds a
        /// List made from the dictionary values. The checkbox handlers and SaveNetworkInterfaces
        /// cast ItemsSource back to List&lt;RFNetworkInterface&gt;. With a null or empty
        /// dictionary, the grid is left without an ItemsSource.
        /// </summary>
        private void RefreshNetworkInterfaces()
        {
            InProcessOfManuallySettingValue = true;

            NetworkInterfacesDataGrid.ItemsSource = null;

            MainWindow.RefreshNetworkInterfaces();

            if (MainWindow.NetworkInterfaces == null || MainWindow.NetworkInterfaces.Count < 1)
            {
                return;
            }

            NetworkInterfacesDataGrid.ItemsSource = MainWindow.NetworkInterfaces.Values.ToList();

            InProcessOfManuallySettingValue = false;
        }

        /// <summary>
        /// Internal so other code in the assembly can refresh the panel. The panel is cleared
        /// first, so a null list from the server wrapper leaves it empty rather than showing old
        /// entries; each paired remote gets its own RemoteViewUserControl.
        /// </summary>
        internal void RefreshPairedRemotes()
        {
            ReflectorRemoteWrapPanel.Children.Clear();

            var pairedRemotes = MainWindow.ServerWrapper.GetPairedRemotesList();
            if (pairedRemotes == null)
            {
                return;
            }

            foreach (var pairedRemote in pairedRemotes)
            {
                var remoteViewUserControl = new RemoteViewUserControl(pairedRemote);
                ReflectorRemoteWrapPanel.Children.Add(remoteViewUserControl);
            }

        }

        /// <summary>
        /// Builds lists of enabled and preferred Ids from the grid rows and hands both to
        /// MainWindow. It reads ReflectorSettings.UseSpecificNetworkInterfaces, so SavePreferences
        /// must assign that setting before calling it. A list stays null when no row qualifies, and
        /// both stay null when all interfaces are in use. Example: row A enabled and preferred plus
        /// row B enabled gives enabled [A, B] and preferred [A].
        /// </summary>
        private void SaveNetworkInterfaces()
        {
            List<string> enabledNetworkInterfaces = null;
            List<string> preferredNetworkInterfaces = null;

            if (ReflectorSettings.UseSpecificNetworkInterfaces == true)
            {
                if (NetworkInterfacesDataGrid.Items != null && NetworkInterfacesDataGrid.Items.Count > 0)
                {
                    foreach (var item in (List<RFNetworkInterface>)NetworkInterfacesDataGrid.ItemsSource)
                    {
                        if (item.IsEnabled)
                        {
                            if (enabledNetworkInterfaces == null)
                            {
                                enabledNetworkInterfaces = new List<string>();
                            }
                            enabledNetworkInterfaces.Add(item.Id);
                        }

                        if (item.IsPreferred)
                        {
                            if (preferredNetworkInterfaces == null)
                            {
                                preferredNetworkInterfaces = new List<string>();
                            }
                            preferredNetworkInterfaces.Add(item.Id);
                        }
                    }
                }
            }

            MainWindow.SaveNetworkInterfaces(enabledNetworkInterfaces, preferredNetworkInterfaces);
        }

        /// <summary>
        /// Saves the settings to ReflectorSettings and ReflectorRegistrySettings.
        /// Returns false if validation fails.
        /// </summary>
        private bool SavePreferences()
        {
            // Validation comes first and returns false before anything is written, so a failed
            // save leaves every setting unchanged. A blank broadcast name is rejected with a modal
            // message that is owned by this window while it is visible.
            if (string.IsNullOrEmpty(BroadcastNameTextBox.Text))
            {
                MessageWindow mw = new MessageWindow("Please enter a value for Broadcast Name.");
                if (IsVisible)
                {
                    mw.Owner = this;
                }
                mw.ShowDialog();
                return false;
            }

            // With specific interfaces chosen, at least one grid row must be enabled. When the
            // grid has no rows at all, the option is switched back to all interfaces under the
            // guard instead of failing, and the later read of NetworkOptionsComboBox then saves
            // UseSpecificNetworkInterfaces as false.
            if (NetworkOptionsComboBox.SelectedItem != null && NetworkOptionsComboBox.SelectedItem.GetType() == typeof(ComboBoxItem))
            {
                if (((ComboBoxItem)NetworkOptionsComboBox.SelectedItem).Tag != null && ((ComboBoxItem)NetworkOptionsComboBox.SelectedItem).Tag.GetType() == typeof(bool))
                {
                    if ((bool)((ComboBoxItem)NetworkOptionsComboBox.SelectedItem).Tag)
                    {
                        List<RFNetworkInterface> networkInterfaces = null;

                        if (NetworkInterfacesDataGrid.ItemsSource != null)
                        {
                            networkInterfaces = (List<RFNetworkInterface>)NetworkInterfacesDataGrid.ItemsSource;
                        }

                        if (networkInterfaces != null && networkInterfaces.Count > 0)
                        {
                            bool oneEnabled = false;

                            foreach (var networkInterface in networkInterfaces)
                            {
                                if (networkInterface.IsEnabled)
                                {
                                    oneEnabled = true;
                                    break;
                                }
                            }

                            if (oneEnabled == false)
                            {
                                MessageWindow mw = new MessageWindow("Please enable a network interface.");
                                if (IsVisible)
                                {
                                    mw.Owner = this;
                                }
                                mw.ShowDialog();
                                return false;
                            }
                        }
                        else
                        {
                            foreach (ComboBoxItem item in NetworkOptionsComboBox.Items)
                            {
                                if (item.Tag != null && item.Tag.GetType() == typeof(bool))
                                {
                                    if ((bool)item.Tag == false)
                                    {
                                        InProcessOfManuallySettingValue = true;
                                        NetworkOptionsComboBox.SelectedItem = item;
                                        InProcessOfManuallySettingValue = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            Logger.P("[UX] [PREFS] Saving preferences");

            bool allowReflectorRemoteDiscovery = AllowReflectorRemoteDiscoveryCheckBox.IsChecked == true;
            bool allowReflectorStudentDiscovery = AllowReflectorStudentDiscoveryCheckBox.IsChecked == true;
            bool alwaysOnTop = AlwaysOnTopCheckBox.IsChecked == true;
            string broadcastName = BroadcastNameTextBox.Text;
            // Empty text leaves 0, and text that TryParseInt rejects is also forced to 0; for
            // example, abc saves as 0 while 5000 saves as 5000.
            int customBaseAudioPort = 0;

            if (!string.IsNullOrEmpty(CustomBaseAudioPortTextBox.Text))
            {
                if (SquirrelsWPFExtendedFunctionality.TryParseInt(CustomBaseAudioPortTextBox.Text, 0, out customBaseAudioPort) == false)
                {
                    customBaseAudioPort = 0;
                }
            }

            // Each combo-box value starts from the stored setting and is replaced only when a
            // ComboBoxItem with the expected Tag type is selected, so an unexpected selection
            // keeps the old value instead of throwing.
            RFServerWrapper.RFServerWrapperOptimizeMode defaultResolution = ReflectorSettings.DefaultResolution;
            if (DefaultResolutionComboBox.SelectedItem != null && DefaultResolutionComboBox.SelectedItem.GetType() == typeof(ComboBoxItem))
            {
                if (((ComboBoxItem)DefaultResolutionComboBox.SelectedItem).Tag != null && ((ComboBoxItem)DefaultResolutionComboBox.SelectedItem).Tag.GetType() == typeof(RFServerWrapper.RFServerWrapperOptimizeMode))
                {
                    defaultResolution = (RFServerWrapper.RFServerWrapperOptimizeMode)((ComboBoxItem)DefaultResolutionComboBox.SelectedItem).Tag;
                }
            }

            DeviceScaling.Scalings defaultScale = (DeviceScaling.Scalings)ReflectorSettings.DefaultScale;
            if (DefaultScaleComboBox.SelectedItem != null && DefaultScaleComboBox.SelectedItem.GetType() == typeof(ComboBoxItem))
            {
                if (((ComboBoxItem)DefaultScaleComboBox.SelectedItem).Tag != null && ((ComboBoxItem)DefaultScaleComboBox.SelectedItem).Tag.GetType() == typeof(DeviceScaling.Scalings))
                {
                    defaultScale = (DeviceScaling.Scalings)((ComboBoxItem)DefaultScaleComboBox.SelectedItem).Tag;
                }
            }

            // These three casts have no fallback; they require each box to have a selected
            // ComboBoxItem with a bool Tag, as InitializeComboBoxOptions and LoadPreferences
            // provide.
            bool disableAirPlay = (bool)((ComboBoxItem)AirPlayEnabledComboBox.SelectedItem).Tag;
            bool disableChromecast = (bool)((ComboBoxItem)CastEnabledComboBox.SelectedItem).Tag;
            bool disableMiracast = (bool)((ComboBoxItem)MiracastEnabledComboBox.SelectedItem).Tag;
            bool displayFullscreen = DisplayFullscreenCheckBox.IsChecked == true;
            string fullscreenBackground = SolidColorColorPicker.SelectedColor.ToString();
            bool includeControlWindowInAutoLayout = IncludeControlWindowInAutoLayoutCheckBox.IsChecked == true;

            Squirrels.LogLevel loggingLevel = ReflectorSettings.LoggingLevel;
            if (LoggingLevelComboBox.SelectedItem != null && LoggingLevelComboBox.SelectedItem.GetType() == typeof(ComboBoxItem))
            {
                if (((ComboBoxItem)LoggingLevelComboBox.SelectedItem).Tag != null && ((ComboBoxItem)LoggingLevelComboBox.SelectedItem).Tag.GetType() == typeof(Squirrels.LogLevel))
                {
                    loggingLevel = (Squirrels.LogLevel)((ComboBoxItem)LoggingLevelComboBox.SelectedItem).Tag;
                }
            }

            RFServerWrapper.RFServerWrapperDeviceStartupVisibility onConnection = ReflectorSettings.OnConnection;
            if (OnConnectionComboBox.SelectedItem != null && OnConnectionComboBox.SelectedItem.GetType() == typeof(ComboBoxItem))
            {
                if (((ComboBoxItem)OnConnectionComboBox.SelectedItem).Tag != null && ((ComboBoxItem)OnConnectionComboBox.SelectedItem).Tag.GetType() == typeof(RFServerWrapper.RFServerWrapperDeviceStartupVisibility))
                {
                    onConnection = (RFServerWrapper.RFServerWrapperDeviceStartupVisibility)((ComboBoxItem)OnConnectionComboBox.SelectedItem).Tag;
                }
            }

            bool showFrame = ReflectorSettings.ShowFrame;
            if (ShowFrameComboBox.SelectedItem != null && ShowFrameComboBox.SelectedItem.GetType() == typeof(ComboBoxItem))
            {
                if (((ComboBoxItem)ShowFrameComboBox.SelectedItem).Tag != null && ((ComboBoxItem)ShowFrameComboBox.SelectedItem).Tag.GetType() == typeof(bool))
                {
                    showFrame = (bool)((ComboBoxItem)ShowFrameComboBox.SelectedItem).Tag;
                }
            }

            RFServerWrapper.RFServerWrapperPasswordMode security = ReflectorSettings.Security;
            if (SecurityComboBox.SelectedItem != null && SecurityComboBox.SelectedItem.GetType() == typeof(ComboBoxItem))
            {
                if (((ComboBoxItem)SecurityComboBox.SelectedItem).Tag != null && ((ComboBoxItem)SecurityComboBox.SelectedItem).Tag.GetType() == typeof(RFServerWrapper.RFServerWrapperPasswordMode))
                {
                    security = (RFServerWrapper.RFServerWrapperPasswordMode)((ComboBoxItem)SecurityComboBox.SelectedItem).Tag;
                }
            }

            // A password is kept only in Password mode, and whitespace-only input becomes null, so
            // three spaces are stored the same as no password; every other mode stores null.
            string password = null;
            if (security == RFServerWrapper.RFServerWrapperPasswordMode.RFServerWrapperPasswordModePassword)
            {
                password = PasswordTextBox.Password;
                if (String.IsNullOrWhiteSpace(password))
                {
                    password = null;
                }
            }

            DeviceWindow.ShowClientNameOptions showClientNameOption = ReflectorSettings.ShowClientName;
            if (ShowClientNameComboBox.SelectedItem != null && ShowClientNameComboBox.SelectedItem.GetType() == typeof(ComboBoxItem))
            {
                if (((ComboBoxItem)ShowClientNameComboBox.SelectedItem).Tag != null && ((ComboBoxItem)ShowClientNameComboBox.SelectedItem).Tag.GetType() == typeof(DeviceWindow.ShowClientNameOptions))
                {
                    showClientNameOption = (DeviceWindow.ShowClientNameOptions)((ComboBoxItem)ShowClientNameComboBox.SelectedItem).Tag;
                }
            }

            // Nullable IsChecked values are compared with true, so an indeterminate checkbox saves
            // as false.
            bool showQuickConnect = ShowQuickConnectWindowCheckBox.IsChecked == true;
            bool useDesktop = DesktopBackgroundRadioButton.IsChecked == true;

            bool useSpecificNetworkInterfaces = ReflectorSettings.UseSpecificNetworkInterfaces;
            if (NetworkOptionsComboBox.SelectedItem != null && NetworkOptionsComboBox.SelectedItem.GetType() == typeof(ComboBoxItem))
            {
                if (((ComboBoxItem)NetworkOptionsComboBox.SelectedItem).Tag != null && ((ComboBoxItem)NetworkOptionsComboBox.SelectedItem).Tag.GetType() == typeof(bool))
                {
                    useSpecificNetworkInterfaces = (bool)((ComboBoxItem)NetworkOptionsComboBox.SelectedItem).Tag;
                }
            }

            bool useSystemName = UseSystemNameCheckBox.IsChecked == true;

            // Change flags are computed before the new values are assigned, because each one
            // compares the old stored value with the form value; after assignment, every
            // comparison would be equal. Flags are only ever set to true here, never cleared.
            // IncludeControlWindowInAutoLayout and the recording settings are written without any
            // flag.
            if (ReflectorSettings.AllowReflectorRemoteDiscovery != allowReflectorRemoteDiscovery)
            {
                ReflectorSettings.AllowReflectorRemoteDiscoveryValueChanged = true;
            }

            if (ReflectorSettings.AllowReflectorStudentDiscovery != allowReflectorStudentDiscovery)
            {
                ReflectorSettings.AllowReflectorStudentDiscoveryValueChanged = true;
            }

            if (ReflectorSettings.AlwaysOnTop != alwaysOnTop)
            {
                ReflectorSettings.AlwaysOnTopValueChanged = true;
            }

            if (ReflectorSettings.BroadcastName != broadcastName)
            {
                ReflectorSettings.BroadcastNameValueChanged = true;
            }

            if (ReflectorSettings.CustomBaseAudioPort != customBaseAudioPort)
            {
                ReflectorSettings.CustomBaseAudioPortValueChanged = true;
            }

            if (ReflectorSettings.DefaultResolution != defaultResolution)
            {
                ReflectorSettings.DefaultResolutionValueChanged = true;
            }

            if ((DeviceScaling.Scalings)ReflectorSettings.DefaultScale != defaultScale)
            {
                ReflectorSettings.DefaultScaleValueChanged = true;
            }

            if (ReflectorSettings.DisableAirPlay != disableAirPlay)
            {
                ReflectorSettings.DisableAirPlayValueChanged = true;
            }

            if (ReflectorSettings.DisableChromecast != disableChromecast)
            {
                ReflectorSettings.DisableChromecastValueChanged = true;
            }

            if (ReflectorSettings.DisableMiracast != disableMiracast)
            {
                ReflectorSettings.DisableMiracastValueChanged = true;
            }

            if (ReflectorSettings.DisplayFullscreen != displayFullscreen)
            {
                ReflectorSettings.DisplayFullscreenValueChanged = true;
            }

            if (ReflectorSettings.FullscreenBackground != fullscreenBackground)
            {
                ReflectorSettings.FullscreenBackgroundValueChanged = true;
            }

            if (ReflectorSettings.LoggingLevel != loggingLevel)
            {
                ReflectorSettings.LoggingLevelValueChanged = true;
            }

            if (ReflectorSettings.OnConnection != onConnection)
            {
                ReflectorSettings.OnConnectionValueChanged = true;
            }

            if (ReflectorSettings.ShowFrame != showFrame)
            {
                ReflectorSettings.ShowFrameValueChanged = true;
            }

            if (ReflectorSettings.Password != password)
            {
                ReflectorSettings.PasswordValueChanged = true;
            }

            if (ReflectorSettings.Security != security)
            {
                ReflectorSettings.SecurityValueChanged = true;
            }

            if (ReflectorSettings.ShowClientName != showClientNameOption)
            {
                ReflectorSettings.ShowClientNameValueChanged = true;
            }

            if (ReflectorSettings.ShowQuickConnectWindowOnStartup != showQuickConnect)
            {
                ReflectorSettings.ShowQuickConnectWindowOnStartupValueChanged = true;
            }

            if (ReflectorSettings.UseDesktopBackground != useDesktop)
            {
                ReflectorSettings.UseDesktopBackgroundValueChanged = true;
            }

            if (ReflectorSettings.UseSpecificNetworkInterfaces != useSpecificNetworkInterfaces)
            {
                ReflectorSettings.UseSpecificNetworkInterfacesValueChanged = true;
            }

            if (ReflectorSettings.UseSystemName != useSystemName)
            {
                ReflectorSettings.UseSystemNameValueChanged = true;
            }

            // The form values are assigned to ReflectorSettings here, and SaveSettings below
            // persists them, so these assignments must come first.
            ReflectorSettings.AllowReflectorRemoteDiscovery = allowReflectorRemoteDiscovery;
            ReflectorSettings.AllowReflectorStudentDiscovery = allowReflectorStudentDiscovery;
            ReflectorSettings.AlwaysOnTop = alwaysOnTop;
            ReflectorSettings.CustomBaseAudioPort = customBaseAudioPort;
            ReflectorSettings.DefaultResolution = defaultResolution;
            // Converts from DeviceScaling.Scalings back to the stored RFWinLayoutScaleMode by
            // underlying value.
            ReflectorSettings.DefaultScale = (RFServerWrapper.RFWinLayoutScaleMode)defaultScale;
            ReflectorSettings.DisableAirPlay = disableAirPlay;
            ReflectorSettings.DisableChromecast = disableChromecast;
            ReflectorSettings.DisableMiracast = disableMiracast;
            ReflectorSettings.DisplayFullscreen = displayFullscreen;
            ReflectorSettings.FullscreenBackground = fullscreenBackground;
            ReflectorSettings.IncludeControlWindowInAutoLayout = includeControlWindowInAutoLayout;
            ReflectorSettings.LoggingLevel = loggingLevel;
            ReflectorSettings.OnConnection = onConnection;
            ReflectorSettings.ShowFrame = showFrame;
            ReflectorSettings.Password = password;
            ReflectorSettings.Security = security;
            ReflectorSettings.ShowClientName = showClientNameOption;
            ReflectorSettings.ShowQuickConnectWindowOnStartup = showQuickConnect;
            ReflectorSettings.UseDesktopBackground = useDesktop;
            ReflectorSettings.UseSpecificNetworkInterfaces = useSpecificNetworkInterfaces;
            ReflectorSettings.BroadcastName = broadcastName;
            ReflectorSettings.UseSystemName = useSystemName;

            // The recording values are read straight from the selected items without type checks,
            // relying on the lists built by InitializeComboBoxOptions and SetRecordingModeOption.
            ReflectorSettings.RecordingMode = (ReflectorSettings.RFRecordingMode)((ComboBoxItem)RecordingModeComboBox.SelectedItem).Tag;
            ReflectorSettings.RecordingBackground = RecordingColorPicker.SelectedColor.ToString();
            ReflectorSettings.RecordingResolution = (ReflectorSettings.RFRecordingResolution)((ComboBoxItem)ResolutionComboBox.SelectedItem).Tag;
            ReflectorSettings.RecordingFrameRate = (ReflectorSettings.RFRecordingFrameRate)((ComboBoxItem)RecordingFpsComboBox.SelectedItem).Tag;
            ReflectorSettings.RecordingQuality = (ReflectorSettings.RFRecorderOutputVideoQuality)((ComboBoxItem)RecordingQualityComboBox.SelectedItem).Tag;

            ReflectorSettings.SaveSettings();
            // Launch-at-login and localization are written to ReflectorRegistrySettings,
            // separately from the ReflectorSettings persisted just above.
            bool launchAtLogin = LaunchAtLoginCheckBox.IsChecked == true;
            ReflectorRegistrySettings.LaunchAtLogin = launchAtLogin;

            bool useLocalization = UseLocalizationCheckBox.IsChecked == true;
            ReflectorRegistrySettings.UseLocalization = useLocalization;

            // The renderer preference is written only when no machine-wide value locks it.
            if (ReflectorRegistrySettings.UseClassicRendererSetInLocalMachine == false)
            {
                ReflectorRegistrySettings.UseClassicRenderer = UseClassicRendererCheckBox.IsChecked.Value;
                RestartRequired = true;
            }

            // Cleared before the follow-up updates, so a later OK closes without saving again
            // unless new edits set the flag.
            SettingsNeedSaved = false;

            // Runs after UseSpecificNetworkInterfaces has been assigned above, because
            // SaveNetworkInterfaces reads the stored setting, not the combo box.
            SaveNetworkInterfaces();

            UpdateRecordingPreferences();

            // Only an owner that is exactly a MainWindow is told about the change; without one,
            // the settings are still saved but no window is notified here.
            if (Owner != null && Owner.GetType() == typeof(MainWindow))
            {
                var mainWindow = (MainWindow)Owner;
                mainWindow.SettingsDidChange();
            }

            ReflectorSettings.LogSettings();

            return true;
        }

        /// <summary>
        /// This is the only method that changes the Apply button. It does nothing before the window
        /// is loaded, before LoadPreferences finishes, or while values are set in code. Passing
        /// true also marks a save as pending; passing false only disables the button and leaves
        /// SettingsNeedSaved alone, since only SavePreferences clears it.
        /// </summary>
        private void SetApplyButtonIsEnabled(bool isEnabled)
        {
            if (IsLoaded == false || PreferencesLoaded == false || InProcessOfManuallySettingValue == true)
            {
                return;
            }

            if (ApplyButton != null)
            {
                ApplyButton.IsEnabled = isEnabled;
            }

            if (isEnabled)
            {
                SettingsNeedSaved = true;
            }
        }

        private void SetComputerName()
        {
            // Environment.MachineName is the NetBIOS name of the local computer.
            BroadcastNameTextBox.Text = System.Environment.MachineName;
        }

        /// <summary>
        /// Enables the password box only for Password mode; showing or hiding the password grid is
        /// left to the caller.
        /// </summary>
        private void SetSecurityOption(RFServerWrapper.RFServerWrapperPasswordMode securityOption)
        {
            if (securityOption == RFServerWrapper.RFServerWrapperPasswordMode.RFServerWrapperPasswordModePassword)
            {
                PasswordTextBox.IsEnabled = true;
            }
            else
            {
                PasswordTextBox.IsEnabled = false;
            }
        }

        /// <summary>
        /// Rebuilds ResolutionComboBox for the given mode and adjusts the dependent controls.
        /// BestForAppStore and BestForSingleDevice get device resolutions with Automatic
        /// preselected, while AllConnectedDevices gets 4K, 1080p, 720p and 480p with 1080p
        /// preselected. Clearing first drops any earlier selection, so a caller that wants a stored
        /// resolution must select it after this runs, as LoadPreferences does.
        /// </summary>
        private void SetRecordingModeOption(ReflectorSettings.RFRecordingMode recordingMode)
        {
            ResolutionComboBox.Items.Clear();
            if (recordingMode == ReflectorSettings.RFRecordingMode.RFRecordingModeBestForAppStore || recordingMode == ReflectorSettings.RFRecordingMode.RFRecordingModeBestForSingleDevice)
            {
                ResolutionComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("Automatic", ReflectorSettings.RFRecordingResolution.RFRecordingAutomatic, ResolutionComboBox);
                SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("iPad", ReflectorSettings.RFRecordingResolution.RFRecordingiPad, ResolutionComboBox);
                SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("iPhone 4s", ReflectorSettings.RFRecordingResolution.RFRecordingiPhone4s, ResolutionComboBox);
                SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("iPhone 5/5s", ReflectorSettings.RFRecordingResolution.RFRecordingiPhone5s, ResolutionComboBox);
                SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("iPhone 6/6s", ReflectorSettings.RFRecordingResolution.RFRecordingiPhone6, ResolutionComboBox);
                SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("iPhone 6/6s Plus", ReflectorSettings.RFRecordingResolution.RFRecordingiPhone6Plus, ResolutionComboBox);
            }
            else
            {
                SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("4K", ReflectorSettings.RFRecordingResolution.RFRecordingFourK, ResolutionComboBox);
                ResolutionComboBox.SelectedItem = SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("1080p", ReflectorSettings.RFRecordingResolution.RFRecordingTenEightyP, ResolutionComboBox);
                SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("720p", ReflectorSettings.RFRecordingResolution.RFRecordingSevenTwentyP, ResolutionComboBox);
                SquirrelsWPFExtendedFunctionality.CreateComboBoxItem("480p", ReflectorSettings.RFRecordingResolution.RFRecordingFourEightyP, ResolutionComboBox);
            }


            // BestForSingleDevice hides the resolution box even though its list is built,
            // BestForAppStore locks frame rate and color, and AllConnectedDevices leaves all three
            // controls usable. Any other mode value changes none of them.
            switch (recordingMode)
            {
                case ReflectorSettings.RFRecordingMode.RFRecordingModeBestForSingleDevice:
                    RecordingFpsComboBox.IsEnabled = true;
                    RecordingColorPicker.IsEnabled = true;
                    ResolutionComboBox.Visibility = Visibility.Hidden;
                    break;
                case ReflectorSettings.RFRecordingMode.RFRecordingModeAllConnectedDevices:
                    RecordingFpsComboBox.IsEnabled = true;
                    RecordingColorPicker.IsEnabled = true;
                    ResolutionComboBox.Visibility = Visibility.Visible;
                    break;
                case ReflectorSettings.RFRecordingMode.RFRecordingModeBestForAppStore:
                    RecordingFpsComboBox.IsEnabled = false;
                    RecordingColorPicker.IsEnabled = false;
                    ResolutionComboBox.Visibility = Visibility.Visible;
                    break;
            }

            // BestForAppStore pins the frame rate to 29.97 fps, and because the fps box is
            // disabled above, the user cannot change it while this mode is selected. The cast
            // requires every fps item to carry an RFRecordingFrameRate Tag.
            if (recordingMode == ReflectorSettings.RFRecordingMode.RFRecordingModeBestForAppStore)
            {
                foreach (ComboBoxItem item in RecordingFpsComboBox.Items)
                {
                    if ((ReflectorSettings.RFRecordingFrameRate) item.Tag ==
                        ReflectorSettings.RFRecordingFrameRate.RFRecordingTwentyNinePointNineSevenFramesPerSecond)
                    {
                        RecordingFpsComboBox.SelectedItem = item;
                        break;
                    }
                }
            }

            // The resolution warning applies only to the device-style modes, so it is hidden for
            // AllConnectedDevices.
            if (recordingMode == ReflectorSettings.RFRecordingMode.RFRecordingModeAllConnectedDevices)
            {
                ResolutionWarning.Visibility = Visibility.Hidden;
            }

            // Marks a save as pending directly without touching the Apply button; for user
            // changes, RecordingModeComboBox_SelectionChanged enables the button afterwards.
            if (InProcessOfManuallySettingValue == false)
            {
                SettingsNeedSaved = true;
            }
        }

        /// <summary>
        /// Shows ResolutionWarning when, in a device-style mode, the recording resolution does not
        /// fit the default resolution chosen for devices. Names are compared after stripping their
        /// enum prefixes and lower-casing, and &amp;&amp; binds tighter than ||, so the Automatic
        /// exemption applies only to the substring test. Example: default 1080p with recording iPad
        /// gives teneightyp, which does not contain ipad, so the warning shows; with recording
        /// Automatic it stays hidden.
        /// </summary>
        private void SetRecordingResolutionOption()
        {
            // A null selection skips the check, and the warning then keeps its current visibility.
            if (ResolutionComboBox.SelectedItem != null)
            {
                ReflectorSettings.RFRecordingMode mode =
                    (ReflectorSettings.RFRecordingMode) ((ComboBoxItem) RecordingModeComboBox.SelectedItem).Tag;
                if (mode == ReflectorSettings.RFRecordingMode.RFRecordingModeBestForAppStore ||
                    mode == ReflectorSettings.RFRecordingMode.RFRecordingModeBestForSingleDevice)
                {
                    var resolution = (RFServerWrapper.RFServerWrapperOptimizeMode) ((ComboBoxItem) DefaultResolutionComboBox.SelectedItem).Tag;
                    var recordingresolution = (ReflectorSettings.RFRecordingResolution) ((ComboBoxItem) ResolutionComboBox.SelectedItem).Tag;
                    string resolutionstr = resolution.ToString().Replace("RFServerWrapperOptimize", "");
                    string recordingresolutionstr = recordingresolution.ToString().Replace("RFRecording", "");
                    if (
                        resolution == RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone6Plus &&
                        recordingresolution == ReflectorSettings.RFRecordingResolution.RFRecordingiPhone6 ||
                        resolution == RFServerWrapper.RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone6 &&
                        recordingresolution == ReflectorSettings.RFRecordingResolution.RFRecordingiPhone6Plus ||
                        !(resolutionstr.ToLower().Contains(recordingresolutionstr.ToLower())) &&
                        recordingresolution != ReflectorSettings.RFRecordingResolution.RFRecordingAutomatic)
                    {
                        ResolutionWarning.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ResolutionWarning.Visibility = Visibility.Hidden;
                    }
                }
            }

            // As in SetRecordingModeOption, a pending save is marked only outside programmatic
            // updates.
            if (InProcessOfManuallySettingValue == false)
            {
                SettingsNeedSaved = true;
            }
        }

        /// <summary>
        /// SavePreferences calls this only after ReflectorSettings holds the new recording values,
        /// so MainWindow updates the server after the values are stored; both arguments are passed
        /// as null.
        /// </summary>
        private void UpdateRecordingPreferences()
        {
            MainWindow.UpdateServerWithRecordingSettings(null, null);
        }
        #endregion

    }
}
