// Stand-in for BepInEx's ConfigDefinition and ConfigDescription: a setting's section and key, and
// its description text with an optional acceptable-value range.
namespace BepInEx.Configuration
{
    /// <summary>The section and key that name one setting in the file.</summary>
    public partial class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            Section = section.Trim();
            Key = key.Trim();
        }

        public override bool Equals(object obj) => obj is ConfigDefinition other && Section == other.Section && Key == other.Key;

        public override int GetHashCode() => (Section + "\n" + Key).GetHashCode();

        public override string ToString() => Section + "." + Key;
    }

    /// <summary>The text written above a setting, plus an optional range that clamps its value.</summary>
    public partial class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }
    }
}
