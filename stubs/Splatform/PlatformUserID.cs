// Stand-in for Splatform's PlatformUserID (the game's platform library): a player's id on a
// platform. None is the empty id.
namespace Splatform
{
    public readonly partial struct PlatformUserID
    {
        public static readonly PlatformUserID None = new PlatformUserID("", "");

        public readonly string m_platform;
        public readonly string m_userID;

        public PlatformUserID(string platform, string userID)
        {
            m_platform = platform ?? "";
            m_userID = userID ?? "";
        }

        public override bool Equals(object obj) =>
            obj is PlatformUserID other
            && (m_platform ?? "") == (other.m_platform ?? "") && (m_userID ?? "") == (other.m_userID ?? "");

        public override int GetHashCode() => ((m_platform ?? "") + "_" + (m_userID ?? "")).GetHashCode();

        public static bool operator ==(PlatformUserID left, PlatformUserID right) => left.Equals(right);
        public static bool operator !=(PlatformUserID left, PlatformUserID right) => !left.Equals(right);
    }
}
