/*
 * Draws the outline of one Scarecrow's field as a single looping LineRenderer that follows the
 * ground. Show creates the one shared ring on first use and retargets it, Hide destroys it, and
 * each frame Update redraws only when the target's FarmArea has changed beyond a small tolerance.
 * Points come from FarmArea.Outline, and each is set to the ground height under it plus a lift.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LetItGrow.Farming
{
    /// <summary>
    /// The outline drawn around a Scarecrow's area: one closed loop through
    /// FarmArea.Outline, lifted slightly above the ground.
    /// </summary>
    public class RadiusRing : MonoBehaviour
    {
        /// <summary>
        /// Segment count passed to Outline; the number of points drawn is whatever Outline leaves
        /// in _points.
        /// </summary>
        private const int Segments = 96;
        private const float Lift = 0.25f;
        private const float LineWidth = 0.15f;

        private readonly List<Vector3> _points = new List<Vector3>();
        /// <summary>
        /// The single ring in the scene; Show reuses it for a new target instead of making a second
        /// one.
        /// </summary>
        private static RadiusRing _active;
        private ScarecrowController _target;
        private LineRenderer _line;
        /// <summary>
        /// The area last drawn, with _hasShown marking whether anything has been drawn yet.
        /// </summary>
        private FarmArea _shown;
        private bool _hasShown;

        public static void Show(ScarecrowController target)
        {
            // Nothing is drawn when the setting is off; an existing ring is left as it is.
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
            // Forced so a new target is drawn even when its area equals the previous one's.
            _active.Refresh(force: true);
        }

        public static void Hide()
        {
            if (_active != null)
            {
                UnityEngine.Object.Destroy(_active.gameObject);
                // Cleared at once so a later Show builds a fresh ring, since Destroy only takes
                // effect at the end of the frame.
                _active = null;
            }
        }

        private void Build()
        {
            _line = gameObject.AddComponent<LineRenderer>();
            _line.useWorldSpace = true;
            _line.loop = true;
            _line.widthMultiplier = LineWidth;
            _line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _line.receiveShadows = false;
            _line.material = MakeMaterial();
        }

        private static Material MakeMaterial()
        {
            // Tries the shaders in order and uses the first one found.
            Material mat = new Material(
                Shader.Find("Particles/Standard Unlit")
                ?? Shader.Find("Legacy Shaders/Particles/Alpha Blended")
                ?? Shader.Find("Particles/Alpha Blended")
                ?? Shader.Find("Sprites/Default"));
            Color c = new Color(0.45f, 1f, 0.55f, 0.7f);
            mat.color = c;
            // Particle shaders take their colour from _TintColor rather than the main colour, so
            // both are set.
            if (mat.HasProperty("_TintColor"))
            {
                mat.SetColor("_TintColor", c);
            }
            return mat;
        }

        private void Update()
        {
            // A null target makes the ring remove itself.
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
                p.y = GroundY(p) + Lift;
                _line.SetPosition(i, p);
            }
        }

        /// <summary>
        /// Shape must match exactly, half sizes and yaw within 0.01, and centres within 0.1 m
        /// because 0.01 is a squared distance; a centre moved 0.05 m counts as the same.
        /// </summary>
        private static bool Same(FarmArea a, FarmArea b)
        {
            return a.Shape == b.Shape
                && Mathf.Abs(a.HalfX - b.HalfX) < 0.01f
                && Mathf.Abs(a.HalfZ - b.HalfZ) < 0.01f
                && Mathf.Abs(a.Yaw - b.Yaw) < 0.01f
                && (a.Centre - b.Centre).sqrMagnitude < 0.01f;
        }

        private static float GroundY(Vector3 point)
        {
            // Without a zone system the point keeps the height Outline gave it.
            return ZoneSystem.instance != null ? ZoneSystem.instance.GetGroundHeight(point) : point.y;
        }
    }
}
