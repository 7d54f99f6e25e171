// Stand-in for Splatform's PlatformUserID (the game's platform library): a player's id on a
// platform, e.g. "Steam_76561190000000000". None is the empty id.
using System;

namespace Splatform
{
    public readonly partial struct PlatformUserID : IEquatable<PlatformUserID>
    {
        public static readonly PlatformUserID None = new PlatformUserID("", "");

        public readonly string m_platform;
        public readonly string m_userID;

        public PlatformUserID(string platform, string userID)
        {
            m_platform = platform ?? "";
            m_userID = userID ?? "";
        }

        /// <summary>Parses "Platform_UserID"; text without an underscore gives None.</summary>
        public PlatformUserID(string platformAndUserID)
        {
            int split = (platformAndUserID ?? "").IndexOf('_');
            m_platform = split > 0 ? platformAndUserID.Substring(0, split) : "";
            m_userID = split > 0 ? platformAndUserID.Substring(split + 1) : "";
        }

        public bool IsValid => !string.IsNullOrEmpty(m_platform) && !string.IsNullOrEmpty(m_userID);

        public bool Equals(PlatformUserID other) =>
            (m_platform ?? "") == (other.m_platform ?? "") && (m_userID ?? "") == (other.m_userID ?? "");

        public override bool Equals(object obj) => obj is PlatformUserID other && Equals(other);

        public override int GetHashCode() => ((m_platform ?? "") + "_" + (m_userID ?? "")).GetHashCode();

        public static bool operator ==(PlatformUserID left, PlatformUserID right) => left.Equals(right);
        public static bool operator !=(PlatformUserID left, PlatformUserID right) => !left.Equals(right);

        public override string ToString() => IsValid ? m_platform + "_" + m_userID : "";
    }
}
