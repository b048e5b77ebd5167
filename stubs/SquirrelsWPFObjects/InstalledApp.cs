// Stand-in for SquirrelsWPFObjects.InstalledApp of the maker's SquirrelsWPFObjects library (not served by any registry).
namespace SquirrelsWPFObjects
{
    /// <summary>An app of the same maker that must not run beside this one.</summary>
    public class InstalledApp
    {
        public InstalledApp(string guid, string name, string shortName)
        {
            Guid = guid;
            Name = name;
            ShortName = shortName;
        }

        public string Guid { get; private set; }

        public string Name { get; private set; }

        /// <summary>Name of its executable (and process).</summary>
        public string ShortName { get; private set; }
    }
}
