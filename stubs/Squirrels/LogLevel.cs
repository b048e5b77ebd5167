// Stand-in for Squirrels.LogLevel of the maker's Squirrels library (not served by any registry).
namespace Squirrels
{
    /// <summary>Logging levels, lowest first; the upper-case and other spellings are aliases of the same level.</summary>
    public enum LogLevel
    {
        None = 0,
        Nothing = None,
        ERROR = 1,
        WARNING = 2,
        Normal = 3,
        PRODUCTION = Normal,
        Debug = 4,
        DEBUG = Debug,
        Verbose = 5,
        VERBOSE = Verbose
    }
}
