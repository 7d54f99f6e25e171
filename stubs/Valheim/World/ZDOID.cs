// Stand-in for Valheim's ZDOID (game assembly): the id of a ZDO, the creating session's id plus
// a per-session counter. None (0:0) means "no object".
using System;

public partial struct ZDOID : IEquatable<ZDOID>, IComparable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);

    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public bool IsNone() => UserID == 0L && ID == 0u;

    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() ^ ((int)ID * 486187739);

    public int CompareTo(ZDOID other)
    {
        int c = UserID.CompareTo(other.UserID);
        return c != 0 ? c : ID.CompareTo(other.ID);
    }

    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);

    public override string ToString() => UserID + ":" + ID;
}
