using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace LetItGrow.Farming
{
    /// <summary>
    /// Takes ownership of persistent objects around a held Scarecrow site whose owner
    /// is missing or no longer connected, leaving creatures and terrain alone.
    /// </summary>
    public static class OwnershipClaim
    {
        /// <summary>
        /// A shared buffer reused by every pass and cleared at the start of each one, so results
        /// from different passes never mix.
        /// </summary>
        private static readonly List<ZDO> Scratch = new List<ZDO>();
        /// <summary>
        /// Hash of the terrain compiler prefab name, compared with each ZDO's prefab so that object
        /// is never claimed.
        /// </summary>
        private static readonly int TerrainCompilerPrefab = "_TerrainCompiler".GetStableHashCode();
        /// <summary>
        /// Holds the IsCreature answer for each prefab hash for the life of the process, negative
        /// answers included.
        /// </summary>
        private static readonly Dictionary<int, bool> CreatureByPrefab = new Dictionary<int, bool>();

        /// <summary>
        /// An owner of 0 or our own id counts as abandoned. Without ZNet or a peer list, no other
        /// owner does. Otherwise an owner is abandoned when no connected peer has that uid.
        /// </summary>
        private static bool IsAbandoned(long owner, long myId)
        {
            if (owner == 0L || owner == myId)
            {
                return true;
            }

            if (ZNet.instance == null)
            {
                return false;
            }

            List<ZNetPeer> peers = ZNet.instance.GetPeers();
            if (peers == null)
            {
                return false;
            }

            for (int i = 0; i < peers.Count; i++)
            {
                if (peers[i] != null && peers[i].m_uid == owner)
                {
                    return false;
                }
            }

            return true;
        }

        private static bool IsCreature(int prefabHash)
        {
            bool creature;
            if (CreatureByPrefab.TryGetValue(prefabHash, out creature))
            {
                return creature;
            }

            creature = false;
            if (ZNetScene.instance != null)
            {
                GameObject prefab = ZNetScene.instance.GetPrefab(prefabHash);
                creature = prefab != null && prefab.GetComponent<Character>() != null;
            }

            CreatureByPrefab[prefabHash] = creature;
            return creature;
        }

        /// <summary>
        /// Claims the qualifying persistent ZDOs that FindSector returns for ring around pos's
        /// zone, and returns how many it took. Returns 0 when the zone or ZDO system is missing, or
        /// when the pass throws.
        /// </summary>
        public static int ClaimPass(Vector3 pos, int ring)
        {
            if (ZDOMan.instance == null || ZoneSystem.instance == null)
            {
                return 0;
            }

            try
            {
                Scratch.Clear();
                ZoneCompat.FindSector(ZoneSystem.GetZone(pos), ring, 0, Scratch);
                long myId = ZDOMan.GetSessionID();
                int claimed = 0;
                foreach (ZDO zdo in Scratch)
                {
                    if (zdo == null || !zdo.Persistent)
                    {
                        continue;
                    }

                    // Ownerless objects fall through, and owned ones only do so when their owner
                    // is gone.
                    if (zdo.HasOwner() && !IsAbandoned(zdo.GetOwner(), myId))
                    {
                        continue;
                    }

                    // Creatures and the terrain compiler are never claimed, whoever owns them.
                    if (IsCreature(zdo.GetPrefab()) || zdo.GetPrefab() == TerrainCompilerPrefab)
                    {
                        continue;
                    }

                    zdo.SetOwner(myId);
                    claimed++;
                }

                return claimed;
            }
            catch (System.Exception ex)
            {
                // Failures are logged and count as nothing claimed, so the exception never reaches
                // the caller.
                Plugin.Log.LogError(string.Format("LetItGrow: claiming ownership at a held Scarecrow site failed (non-fatal). {0}", ex));
                return 0;
            }
        }
    }

    public static class PieceIcons
    {
        /// <summary>
        /// Resolved once by reflection to bind to whichever LoadImage overload the running Unity
        /// has, with the three-argument one preferred.
        /// </summary>
        private static readonly MethodInfo LoadImageMethod =
            typeof(ImageConversion).GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]), typeof(bool) })
            ?? typeof(ImageConversion).GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });

        private static bool LoadImage(Texture2D tex, byte[] bytes)
        {
            if (LoadImageMethod == null)
            {
                return false;
            }

            // Passing false for markNonReadable keeps the pixel data readable on the CPU after
            // upload.
            object[] args = LoadImageMethod.GetParameters().Length == 3
                ? new object[] { tex, bytes, false }
                : new object[] { tex, bytes };
            return (bool)LoadImageMethod.Invoke(null, args);
        }

        /// <summary>
        /// Reads the embedded file ending in logicalName and decodes it, or returns
        /// null. Never throws.
        /// </summary>
        public static Sprite Load(string logicalName)
        {
            try
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                // Manifest names carry a namespace prefix, so the match is by suffix, and the
                // first match wins when several names share it.
                string fullName = System.Linq.Enumerable.FirstOrDefault(assembly.GetManifestResourceNames(),
                    n => n.EndsWith(logicalName));
                if (fullName == null)
                {
                    return null;
                }

                byte[] bytes;
                using (Stream stream = assembly.GetManifestResourceStream(fullName))
                using (MemoryStream mem = new MemoryStream())
                {
                    stream.CopyTo(mem);
                    bytes = mem.ToArray();
                }

                // A placeholder size that LoadImage replaces with the image's own dimensions.
                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!LoadImage(tex, bytes))
                {
                    return null;
                }

                return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            }
            catch
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The outline drawn around a Scarecrow's area: one closed loop through
    /// FarmArea.Outline, lifted slightly above the ground.
    /// </summary>
    public class RadiusRing : MonoBehaviour
    {
        private const int Segments = 96;
        private const float Lift = 0.25f;
        private const float LineWidth = 0.15f;

        private readonly List<Vector3> _points = new List<Vector3>();
        /// <summary>
        /// At most one ring exists at a time; Show reuses it and Hide destroys it.
        /// </summary>
        private static RadiusRing _active;
        private ScarecrowController _target;
        private LineRenderer _line;
        private FarmArea _shown;
        private bool _hasShown;

        public static void Show(ScarecrowController target)
        {
            if (target == null || !ConfigManager.ShowRadiusRing.Value)
            {
                return;
            }

            if (_active == null)
            {
                _active = new GameObject("LetItGrow_RadiusRing").AddComponent<RadiusRing>();
                _active.Build();
            }

            _active._target = target;
            // Show always redraws, without comparing against the last drawn area.
            _active.Refresh(force: true);
        }

        public static void Hide()
        {
            if (_active != null)
            {
                UnityEngine.Object.Destroy(_active.gameObject);
                _active = null;
            }
        }

        private void Build()
        {
            _line = gameObject.AddComponent<LineRenderer>();
            _line.useWorldSpace = true;
            // loop joins the last point back to the first, so the outline does not need to repeat
            // its start.
            _line.loop = true;
            _line.widthMultiplier = LineWidth;
            _line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _line.receiveShadows = false;
            _line.material = MakeMaterial();
        }

        private static Material MakeMaterial()
        {
            // The first shader that exists is used, with Sprites/Default tried last.
            Material mat = new Material(
                Shader.Find("Particles/Standard Unlit")
                ?? Shader.Find("Legacy Shaders/Particles/Alpha Blended")
                ?? Shader.Find("Particles/Alpha Blended")
                ?? Shader.Find("Sprites/Default"));
            Color c = new Color(0.45f, 1f, 0.55f, 0.7f);
            mat.color = c;
            // Some particle shaders take their tint from _TintColor instead of the main colour, so
            // both are set.
            if (mat.HasProperty("_TintColor"))
            {
                mat.SetColor("_TintColor", c);
            }
            return mat;
        }

        private void Update()
        {
            // Unity's null check also catches a destroyed target, and the ring is removed along
            // with it.
            if (_target == null)
            {
                Hide();
                return;
            }

            Refresh(force: false);
        }

        private void Refresh(bool force)
        {
            FarmArea area = _target.GetArea();
            // _hasShown covers the first call, before _shown holds a drawn area. After that,
            // changes within Same's tolerance skip the rebuild.
            if (!force && _hasShown && Same(area, _shown))
            {
                return;
            }

            _shown = area;
            _hasShown = true;
            area.Outline(_points, Segments);
            _line.positionCount = _points.Count;
            for (int i = 0; i < _points.Count; i++)
            {
                Vector3 p = _points[i];
                // Each point is placed on the ground and raised by Lift so the ring follows the
                // terrain; without ZoneSystem the outline's own height is kept.
                p.y = GroundY(p) + Lift;
                _line.SetPosition(i, p);
            }
        }

        private static bool Same(FarmArea a, FarmArea b)
        {
            // Half sizes and yaw have a tolerance of 0.01. The centre compares squared distance,
            // so it must stay within 0.1 units.
            return a.Shape == b.Shape
                && Mathf.Abs(a.HalfX - b.HalfX) < 0.01f
                && Mathf.Abs(a.HalfZ - b.HalfZ) < 0.01f
                && Mathf.Abs(a.Yaw - b.Yaw) < 0.01f
                && (a.Centre - b.Centre).sqrMagnitude < 0.01f;
        }

        private static float GroundY(Vector3 point)
        {
            return ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(point) : point.y;
        }
    }
}
