/*
 * Draws temporary beams between pairs of components, using a connection effect borrowed from a
 * workbench-extension prefab. Pulse creates one persistent LinkBeams host on first use and asks it
 * to show or refresh the beam for an ordered pair of components. Each Update removes beams whose
 * deadline has passed or whose object is gone. A caller therefore keeps a beam visible only by
 * pulsing it again before its timeout runs out.
 */
using System.Collections.Generic;
using UnityEngine;
namespace LetItGrow.Farming
{
    // A short-lived beam pulsed from one piece to another; this component only draws it.
    public class LinkBeams : MonoBehaviour
    {
        // A beam that is not pulsed again is removed once its timeout has passed.
        private const float DefaultTimeout = 0.3f;

        private class Beam
        {
            public GameObject Go;
            public float Until;
        }

        /// <summary>
        /// Keyed by the ordered pair, so a beam from A to B and one from B to A are separate
        /// entries.
        /// </summary>
        private readonly Dictionary<long, Beam> _beams = new Dictionary<long, Beam>();
        private readonly List<long> _expired = new List<long>();
        private static LinkBeams _instance;
        private static GameObject _prefab;
        /// <summary>
        /// Set once a search has run, so a failed search is not repeated.
        /// </summary>
        private static bool _searched;
        public static void Pulse(Component from, Component to, float timeout = DefaultTimeout)
        {
            if (from == null || to == null || !FindPrefab())
            {
                return;
            }
            if (_instance == null)
            {
                GameObject holder = new GameObject("LetItGrow_LinkBeams");
                UnityEngine.Object.DontDestroyOnLoad(holder);
                _instance = holder.AddComponent<LinkBeams>();
            }
            _instance.Show(from, to, timeout);
        }
        private void Show(Component from, Component to, float timeout)
        {
            // The from ID fills the high 32 bits. The to ID is cast to uint so a negative ID does
            // not sign-extend over them: from 5 and to -3 give (5 << 32) ^ 0xFFFFFFFD.
            long key = ((long)from.GetInstanceID() << 32) ^ (uint)to.GetInstanceID();
            Vector3 start = ConnectionPoint(from);
            Vector3 delta = ConnectionPoint(to) - start;
            // Endpoints closer than 0.1 m get no beam, since LookRotation needs a direction. An
            // existing beam for this pair is not refreshed, so it expires.
            if (delta.sqrMagnitude < 0.01f)
            {
                return;
            }
            // Reuses the pair's beam, or makes a new one if it is missing or its object was
            // destroyed.
            if (!_beams.TryGetValue(key, out Beam beam) || beam.Go == null)
            {
                beam = new Beam { Go = UnityEngine.Object.Instantiate(_prefab, start, Quaternion.identity) };
                _beams[key] = beam;
            }
            beam.Go.transform.position = start;
            beam.Go.transform.rotation = Quaternion.LookRotation(delta.normalized);
            // Stretches the effect along its local z axis to span the distance between the two
            // points.
            beam.Go.transform.localScale = new Vector3(1f, 1f, delta.magnitude);
            beam.Until = Time.time + timeout;
        }
        private void Update()
        {
            // Keys are collected first because removing entries from a Dictionary while
            // enumerating it throws.
            _expired.Clear();
            foreach (KeyValuePair<long, Beam> pair in _beams)
            {
                if (pair.Value.Go == null || Time.time > pair.Value.Until)
                {
                    _expired.Add(pair.Key);
                }
            }
            foreach (long key in _expired)
            {
                if (_beams[key].Go != null)
                {
                    UnityEngine.Object.Destroy(_beams[key].Go);
                }
                _beams.Remove(key);
            }
        }
        // A bit above the piece's origin.
        private static Vector3 ConnectionPoint(Component piece)
        {
            return piece.transform.position + (Vector3.up * 1.2f);
        }
        // Borrows the connection effect of the first workbench extension prefab found, once;
        // if absent, links work without the visual.
        private static bool FindPrefab()
        {
            if (_prefab != null)
            {
                return true;
            }
            // While ZNetScene is missing the search is not marked as done, so later pulses try
            // again; once a search has run and failed, it is never repeated.
            if (_searched || ZNetScene.instance == null)
            {
                return false;
            }
            _searched = true;
            foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
            {
                StationExtension extension = prefab != null ? prefab.GetComponent<StationExtension>() : null;
                if (extension != null && extension.m_connectionPrefab != null)
                {
                    _prefab = extension.m_connectionPrefab;
                    Plugin.Log.LogInfo("LetItGrow: Scarecrow/Silo link beams borrow '" + _prefab.name + "' from '" + prefab.name + "'.");
                    return true;
                }
            }
            Plugin.Log.LogWarning("LetItGrow: no workbench-extension connection effect found in this build - Scarecrow/Silo links work, but are not drawn.");
            return false;
        }
    }
}
