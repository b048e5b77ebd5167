/*
 * One test checks that every registry-backed setting reads as null, false or zero. It relies on
 * the test machine having none of these values stored.
 */
using Reflector;
using Xunit;

public class RegistrySettingsTests
{
    [Fact]
    public void NothingStoredGivesDefaults()
    {
        Assert.Null(ReflectorRegistrySettings.GetMassDeploymentLicenseKey());
        Assert.False(ReflectorRegistrySettings.DisableAutoUpdates);
        Assert.False(ReflectorRegistrySettings.UseClassicRenderer);
        Assert.False(ReflectorRegistrySettings.UseClassicRendererSetInLocalMachine);
        Assert.False(ReflectorRegistrySettings.LaunchAtLogin);
        Assert.Null(ReflectorRegistrySettings.DittoPairingCode);
        Assert.Equal(0, (int)ReflectorRegistrySettings.WebViewBrowserVersion);
    }
}
