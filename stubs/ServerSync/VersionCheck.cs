// Stand-in for ServerSync's VersionCheck: compares this mod's version with the one the other
// side sent. A side that sent nothing (the other side lacks the mod) is refused when ModRequired.
using System;
using System.Runtime.CompilerServices;

namespace ServerSync
{
    public partial class VersionCheck
    {
        public string Name;
        public string DisplayName;
        public string CurrentVersion;
        public string MinimumRequiredVersion;
        public bool ModRequired = true;

        /// <summary>What the other side sent; null until it sent anything.</summary>
        public string ReceivedCurrentVersion;
        public string ReceivedMinimumRequiredVersion;

        public VersionCheck(string name)
        {
            Name = name;
            DisplayName = name;
        }

        /// <summary>
        /// True when both sides meet each other's minimum. With nothing received, true only when
        /// the mod is not required.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsVersionOk()
        {
            if (ReceivedMinimumRequiredVersion == null || ReceivedCurrentVersion == null)
            {
                return !ModRequired;
            }
            bool mineIsEnough = Parse(CurrentVersion) >= Parse(ReceivedMinimumRequiredVersion);
            bool theirsIsEnough = Parse(ReceivedCurrentVersion) >= Parse(MinimumRequiredVersion);
            return mineIsEnough && theirsIsEnough;
        }

        /// <summary>A readable reason for a failed check.</summary>
        public string Error()
        {
            if (ReceivedCurrentVersion == null)
            {
                return (DisplayName ?? Name) + " is not installed on the other side.";
            }
            if (Parse(CurrentVersion) < Parse(ReceivedMinimumRequiredVersion))
            {
                return (DisplayName ?? Name) + " " + CurrentVersion + " is older than the required " + ReceivedMinimumRequiredVersion + ".";
            }
            return (DisplayName ?? Name) + " " + ReceivedCurrentVersion + " on the other side is older than the required " + MinimumRequiredVersion + ".";
        }

        /// <summary>Clears what the other side sent (a new connection starts unknown).</summary>
        public void Reset()
        {
            ReceivedCurrentVersion = null;
            ReceivedMinimumRequiredVersion = null;
        }

        private static Version Parse(string version)
        {
            return Version.TryParse(version ?? "", out Version parsed) ? parsed : new Version(0, 0);
        }
    }
}
