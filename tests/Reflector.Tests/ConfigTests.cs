/*
 * Checks the values ReflectorConfigSettings gives. Set ones must read true, 2.5 and "fr-FR", and
 * unset ones (DisableAirPlay, DittoScreenDimInterval, DittoAPIServerURL) must fall back to false,
 * NaN and null.
 */
using Reflector;
using Xunit;

public class ConfigTests
{
    [Fact]
    public void ValuesComeFromTheConfigFile()
    {
        Assert.True(ReflectorConfigSettings.ShowDebugButtons);
        Assert.Equal(2.5, ReflectorConfigSettings.DebugTimerInterval);
        Assert.Equal("fr-FR", ReflectorConfigSettings.LocationCode);
    }

    [Fact]
    public void MissingValuesGiveDefaults()
    {
        Assert.False(ReflectorConfigSettings.DisableAirPlay);
        Assert.True(double.IsNaN(ReflectorConfigSettings.DittoScreenDimInterval));
        Assert.Null(ReflectorConfigSettings.DittoAPIServerURL);
    }
}
