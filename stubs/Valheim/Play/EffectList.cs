// Stand-in for Valheim's EffectList, TimedDestruction and ZSyncAnimation (game assembly): visual
// and sound effects spawned at a point, an object that removes itself after a timeout, and the
// animator front a character's tools trigger.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial class EffectList
{
    [Serializable]
    public partial class EffectData
    {
        public GameObject m_prefab;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    // Instantiates every effect at the point.
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID source = default(ZDOID))
    {
        List<GameObject> created = new List<GameObject>();
        foreach (EffectData effect in m_effectPrefabs)
        {
            if (effect == null || effect.m_prefab == null)
            {
                continue;
            }
            created.Add(UnityEngine.Object.Instantiate(effect.m_prefab, basePos, baseRot));
        }
        return created.ToArray();
    }
}

public partial class TimedDestruction : MonoBehaviour
{
    public float m_timeout = 1f;

    public void Awake()
    {
        Invoke("DestroyAfterTimeout", m_timeout);
    }

    public void DestroyAfterTimeout()
    {
        ZNetView nview = GetComponent<ZNetView>();
        if (nview != null && nview.IsValid() && ZNetScene.instance != null)
        {
            ZNetScene.instance.Destroy(gameObject);
        }
        else
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}

public partial class ZSyncAnimation : MonoBehaviour
{
    public Dictionary<string, int> m_triggerCounts = new Dictionary<string, int>();
    public Dictionary<string, bool> m_bools = new Dictionary<string, bool>();

    public void Awake()
    {
        // Fresh state per instance; a clone would otherwise share its prefab's tables.
        m_triggerCounts = new Dictionary<string, int>();
        m_bools = new Dictionary<string, bool>();
    }

    public void SetTrigger(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }
        m_triggerCounts.TryGetValue(name, out int count);
        m_triggerCounts[name] = count + 1;
    }

    public void SetBool(string name, bool value)
    {
        m_bools[name] = value;
    }
}
