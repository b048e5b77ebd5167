/*
 * Checks that DeviceScaling.AllDeviceScalings holds exactly three entries in this order: Alt+1
 * "Fill Screen" -1, Alt+2 "Default Size" 1, Alt+3 "Best for Retina" 0.5.
 */
using System.Linq;
using Reflector;
using Xunit;

public class DeviceScalingTests
{
    [Fact]
    public void ShortcutsNamesAndModifiers()
    {
        Assert.Equal(new[] { "Alt+1", "Alt+2", "Alt+3" }, DeviceScaling.AllDeviceScalings.Select(s => s.KeyboardShortcut));
        Assert.Equal(new[] { "Fill Screen", "Default Size", "Best for Retina" }, DeviceScaling.AllDeviceScalings.Select(s => s.Name));
        Assert.Equal(new[] { -1, 1, 0.5 }, DeviceScaling.AllDeviceScalings.Select(s => s.ScalingModifier));
    }

    [Fact]
    public void ScalingsMatchTheWrapperModes()
    {
        // The two enums are different types, so they are compared as ints; this holds
        // Scalings.HalfSize to the same number as the wrapper's eBestForRetina mode.
        Assert.Equal((int)RFServerWrapper.RFWinLayoutScaleMode.eBestForRetina, (int)DeviceScaling.Scalings.HalfSize);
    }
}
