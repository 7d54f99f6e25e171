// Stand-in for Valheim's string extension GetStableHashCode (game assembly): a deterministic
// 32-bit hash of a string (FNV-1a over the UTF-16 code units), the same in every process, so
// prefab names and ZDO keys hash identically everywhere.
public static partial class StringExtensionMethods
{
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261u;
            if (str != null)
            {
                for (int i = 0; i < str.Length; i++)
                {
                    hash ^= str[i];
                    hash *= 16777619u;
                }
            }
            return (int)hash;
        }
    }
}
