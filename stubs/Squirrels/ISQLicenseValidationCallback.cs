// Stand-in for Squirrels.ISQLicenseValidationCallback of the maker's Squirrels library (not served by any registry).
namespace Squirrels
{
    /// <summary>Receives the results of licence validation and phone-home checks.</summary>
    public interface ISQLicenseValidationCallback
    {
        void SQLicensePhoneHomeDidSucceedCallback();

        void SQLicensePhoneHomeDidFailCallback();

        void SQLicenseValidateDidSucceedCallback(string key, bool isBlacklisted);

        void SQLicenseValidateDidFailCallback();
    }
}
