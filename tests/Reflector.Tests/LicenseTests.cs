/*
 * Checks how license keys are formatted, that a made-up key is refused, and that the trial
 * expires. The class implements the validation callback interface itself. ValidateBL and PhoneHome
 * therefore report back into a shared Reports list, and the refusal test checks that list in
 * order. xUnit builds a new instance for each test, so the constructor sets the app name and
 * native instance before every test.
 */
using System.Collections.Generic;
using Reflector;
using Squirrels;
using SquirrelsWPFObjects;
using Xunit;

public class LicenseTests : ISQLicenseValidationCallback
{
    /// <summary>
    /// Holds callback names in the order they arrive. Each test gets a new instance, so the list
    /// always starts empty.
    /// </summary>
    private readonly List<string> Reports = new List<string>();

    public LicenseTests()
    {
        SquirrelsSettings.AppName = "Reflector Tests";
        ReflectorLicense.ReflectorNativeInstance = new RFServerWrapper.RFServerWrapper();
    }

    [Fact]
    public void KeyIsFormatted()
    {
        // The expected output shows spaces trimmed, letters upper-cased and groups joined by
        // dashes: " abcd efgh-ijkl " becomes "ABCD-EFGH-IJKL".
        Assert.Equal("ABCD-EFGH-IJKL", ReflectorLicense.FormatLicense(" abcd efgh-ijkl "));
        Assert.Null(ReflectorLicense.FormatLicense(null));
    }

    [Fact]
    public void KeyIsRefused()
    {
        string key = ReflectorLicense.FormatLicense("AAAA-BBBB-CCCC");
        Assert.False(ReflectorLicense.CheckLicenseIsValid(key));
        new ReflectorLicense().ValidateBL(key, this);
        new ReflectorLicense().PhoneHome(key, this);
        // This assertion only passes if each call has already reported through its callback when
        // it returns, with validation before phone-home.
        Assert.Equal(new[] { "ValidateDidFail", "PhoneHomeDidFail" }, Reports);
    }

    [Fact]
    public void TrialRunsUntilExpired()
    {
        // The trial start is stored as null both before and after the test, so the expiry forced
        // here does not carry into later runs.
        SquirrelsProgramData.StoreTrialStart(null);
        Assert.False(ReflectorLicense.IsTrialExpired);
        ReflectorLicense.ExpireTrial();
        Assert.True(ReflectorLicense.IsTrialExpired);
        SquirrelsProgramData.StoreTrialStart(null);
    }

    void ISQLicenseValidationCallback.SQLicensePhoneHomeDidSucceedCallback() { Reports.Add("PhoneHomeDidSucceed"); }

    void ISQLicenseValidationCallback.SQLicensePhoneHomeDidFailCallback() { Reports.Add("PhoneHomeDidFail"); }

    void ISQLicenseValidationCallback.SQLicenseValidateDidSucceedCallback(string key, bool isBlacklisted) { Reports.Add("ValidateDidSucceed"); }

    void ISQLicenseValidationCallback.SQLicenseValidateDidFailCallback() { Reports.Add("ValidateDidFail"); }
}
