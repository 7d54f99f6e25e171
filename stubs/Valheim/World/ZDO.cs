// Stand-in for Valheim's ZDO (game assembly): one networked object's data - id, prefab hash,
// position/rotation (and so its 64 m sector), owner session, persistent flag, data revision, and
// typed values by key hash (a string key is hashed with GetStableHashCode). Bools are stored as
// ints. DataRevision counts value changes.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ZDO
{
    public ZDOID m_uid = ZDOID.None;
    public int m_prefab;
    public Vector3 m_position;
    public Quaternion m_rotation = Quaternion.identity;
    public Vector2i m_sector;
    public long m_owner;
    public bool m_persistent = true;
    public bool m_valid = true;
    public uint m_dataRevision;
    public ZDOMan m_zdoMan;

    public readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    public readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    public readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    public readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    public readonly Dictionary<int, byte[]> m_byteArrays = new Dictionary<int, byte[]>();

    public ZDO(ZDOID id, Vector3 position)
    {
        m_uid = id;
        m_position = position;
        m_sector = ZoneSystem.GetZone(position);
    }

    public uint DataRevision => m_dataRevision;

    public bool Persistent
    {
        get => m_persistent;
        set => m_persistent = value;
    }


    public bool IsValid() => m_valid;

    // ---- prefab, transform, sector ----
    public int GetPrefab() => m_prefab;

    public Vector3 GetPosition() => m_position;

    public void SetPosition(Vector3 pos)
    {
        if (m_position == pos) return;
        m_position = pos;
        Vector2i sector = ZoneSystem.GetZone(pos);
        if (sector != m_sector)
        {
            Vector2i old = m_sector;
            m_sector = sector;
            m_zdoMan?.ZDOSectorInvalidated(this, old);
        }
    }

    public Vector2i GetSector() => m_sector;

    public Quaternion GetRotation() => m_rotation;
    public void SetRotation(Quaternion rot) => m_rotation = rot;

    // ---- ownership ----
    public long GetOwner() => m_owner;
    public bool HasOwner() => m_owner != 0L;
    public bool IsOwner() => m_owner != 0L && m_owner == ZDOMan.GetSessionID();

    /// <summary>
    /// In this stub a change of owner only rewrites the owner field, while the game's ZDO also
    /// increases its owner revision when ownership changes, so nothing here counts ownership
    /// changes.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetOwner(long uid)
    {
        if (m_owner == uid) return;
        SetOwnerInternal(uid);
    }

    public void SetOwnerInternal(long uid)
    {
        m_owner = uid;
    }

    public void IncreaseDataRevision() => m_dataRevision++;

    // ---- typed values ----
    private void Put<T>(Dictionary<int, T> table, int hash, T value)
    {
        if (table.TryGetValue(hash, out T old) && EqualityComparer<T>.Default.Equals(old, value)) return;
        table[hash] = value;
        IncreaseDataRevision();
    }

    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, int value) => Put(m_ints, hash, value);
    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, float value) => Put(m_floats, hash, value);
    public void Set(int hash, long value) => Put(m_longs, hash, value);
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, string value) => Put(m_strings, hash, value ?? "");
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, bool value) => Put(m_ints, hash, value ? 1 : 0);

    public void Set(int hash, byte[] value)
    {
        if (value == null)
        {
            if (m_byteArrays.Remove(hash)) IncreaseDataRevision();
            return;
        }
        m_byteArrays[hash] = value;
        IncreaseDataRevision();
    }

    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out int v) ? v : defaultValue;
    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(name.GetStableHashCode(), defaultValue);
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out float v) ? v : defaultValue;
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out long v) ? v : defaultValue;
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
    public string GetString(int hash, string defaultValue = "") => m_strings.TryGetValue(hash, out string v) ? v : defaultValue;
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out int v) ? v != 0 : defaultValue;
    public byte[] GetByteArray(int hash, byte[] defaultValue = null) => m_byteArrays.TryGetValue(hash, out byte[] v) ? v : defaultValue;
}
