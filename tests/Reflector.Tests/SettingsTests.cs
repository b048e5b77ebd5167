/*
 * Tests that settings fall back to defaults when the settings file is missing, and that values
 * survive a save followed by a load. Both tests use the single file at
 * SquirrelsSettings.SettingsFilePath, named from the app name set in the constructor. Each test
 * deletes that file, one at the start and one at the end, so no saved state leaks into the other.
 * ReflectorSettings is static, so values set in one test stay visible until the next LoadSettings.
 */
using System;
using System.IO;
using Reflector;
using RFServerWrapper;
using SquirrelsWPFObjects;
using Xunit;

public class SettingsTests
{
    public SettingsTests()
    {
        SquirrelsSettings.AppName = "Reflector Tests";
    }

    [Fact]
    public void MissingFileGivesDefaults()
    {
        // Removing the file first forces LoadSettings down its defaults path.
        File.Delete(SquirrelsSettings.SettingsFilePath);
        ReflectorSettings.LoadSettings();
        // With no file, the broadcast name defaults to the machine name and UseSystemName is true.
        Assert.Equal(Environment.MachineName, ReflectorSettings.BroadcastName);
        Assert.True(ReflectorSettings.UseSystemName);
        Assert.True(ReflectorSettings.ShowFrame);
        Assert.Equal(Squirrels.LogLevel.Normal, ReflectorSettings.LoggingLevel);
        Assert.Equal(RFServerWrapperOptimizeMode.RFServerWrapperOptimizeTenEightyP, ReflectorSettings.DefaultResolution);
        Assert.Equal(RFWinLayoutScaleMode.eFillScreen, ReflectorSettings.DefaultScale);
        Assert.Equal(ReflectorSettings.RFRecordingMode.RFRecordingModeBestForSingleDevice, ReflectorSettings.RecordingMode);
        Assert.Equal(1.0, ReflectorSettings.VoiceOverVolume);
        Assert.Null(ReflectorSettings.Password);
    }

    [Fact]
    public void SavedSettingsAreReadBack()
    {
        // Loading first means fields not set below keep their loaded values when the settings are
        // saved.
        ReflectorSettings.LoadSettings();
        ReflectorSettings.BroadcastName = "Room 12";
        ReflectorSettings.DisableAirPlay = true;
        ReflectorSettings.OnConnection = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDevicePrompt;
        ReflectorSettings.RecordingQuality = ReflectorSettings.RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityLow;
        ReflectorSettings.VoiceOverVolume = 0.25;
        ReflectorSettings.SaveSettings();
        // These values are cleared in memory after saving, so the asserts below prove the values
        // come back from the file and not from leftover static state.
        ReflectorSettings.BroadcastName = null;
        ReflectorSettings.DisableAirPlay = false;
        ReflectorSettings.LoadSettings();
        Assert.Equal("Room 12", ReflectorSettings.BroadcastName);
        Assert.True(ReflectorSettings.DisableAirPlay);
        Assert.Equal(RFServerWrapperDeviceStartupVisibility.RFServerWrapperDevicePrompt, ReflectorSettings.OnConnection);
        Assert.Equal(ReflectorSettings.RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityLow, ReflectorSettings.RecordingQuality);
        Assert.Equal(0.25, ReflectorSettings.VoiceOverVolume);
        // Deleting the file here keeps the saved values from reaching the defaults test.
        File.Delete(SquirrelsSettings.SettingsFilePath);
    }
}
