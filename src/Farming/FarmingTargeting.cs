/*
 * Finds the pickable or crop piece the player is aiming at, for removal. FindRemovalTarget gathers
 * candidates from a sphere cast along the camera's view line. When that line meets terrain within
 * reach, it also gathers colliders around the hit point. It keeps the candidate nearest the view
 * line, with eye distance as a small tie-breaker. Pickables count in either mode, but crop pieces
 * count only in cultivator mode.
 */
using UnityEngine;

namespace LetItGrow.Farming
{
    public static class FarmingTargeting
    {
        /// <summary>
        /// A value of 0 means the mask is not yet computed; it is built from the listed layer names
        /// on first use.
        /// </summary>
        private static int _targetingMask;

        public static int TargetingMask
        {
            get
            {
                if (_targetingMask == 0)
                {
                    _targetingMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "item", "terrain");
                }
                return _targetingMask;
            }
        }

        /// <summary>
        /// A piece counts as a removable crop if it has a Plant, is one of the nature pieces, or
        /// its name matches a registered crop piece.
        /// </summary>
        public static bool IsRemovableCrop(Piece piece)
        {
            if (piece == null) return false;
            if (piece.GetComponent<Plant>() != null) return true;
            if (NaturePickables.IsNaturePiece(piece.gameObject)) return true;
            if (CropRegistry.FindByPiecePrefabName(piece.name) != null) return true;
            return false;
        }

        /// <summary>
        /// Returns true with exactly one of the two out values set. Returns false with both null
        /// when the player, camera or eye is missing, or when no candidate passed the filters.
        /// </summary>
        public static bool FindRemovalTarget(Player player, bool cultivatorMode, out Pickable targetPickable, out Piece targetPiece)
        {
            targetPickable = null;
            targetPiece = null;
            if (player == null || GameCamera.instance == null || player.m_eye == null) return false;

            var camPos = GameCamera.instance.transform.position;
            var camDir = GameCamera.instance.transform.forward;
            var eyePos = player.m_eye.position;
            float maxPlaceDist = player.m_maxPlaceDistance;

            GameObject bestGo = null;
            Pickable bestPickable = null;
            Piece bestPiece = null;
            float bestScore = float.MaxValue;

            // Rejects targets that are out of reach, behind the camera or too far off the view
            // line. Example: with a reach of 5 m, a target 5.5 m from the eye passes and one at
            // 5.7 m does not. A target 4 m down the line but 0.9 m to its side is off the line and
            // rejected.
            void ConsiderCandidate(GameObject go, Pickable pickable, Piece piece, Vector3 targetPos)
            {
                if (go == null) return;
                float distToEye = Vector3.Distance(targetPos, eyePos);
                if (distToEye > maxPlaceDist + 0.6f) return;

                float forwardDistance = Vector3.Dot(targetPos - camPos, camDir);
                if (forwardDistance <= 0f) return;

                Vector3 closestRayPoint = camPos + camDir * forwardDistance;
                float offLine = Vector3.Distance(targetPos, closestRayPoint);
                if (offLine > 0.85f) return;

                // Distance from the view line dominates and eye distance only breaks near-ties.
                // Example: offLine 0.2 at 3 m scores 0.2 + 0.15 = 0.35, the same as offLine 0.3 at
                // 1 m (0.3 + 0.05), so the two tie and the first one considered is kept.
                float score = offLine + distToEye * 0.05f;
                if (score < bestScore)
                {
                    bestScore = score;
                    bestGo = go;
                    bestPickable = pickable;
                    bestPiece = piece;
                }
            }

            // The 0.35 m sphere catches small objects that a thin ray would miss. The player's own
            // colliders are skipped.
            var sphereHits = Physics.SphereCastAll(camPos, 0.35f, camDir, 50f, TargetingMask);
            foreach (var hit in sphereHits)
            {
                var col = hit.collider;
                if (col == null) continue;
                if (col.attachedRigidbody != null && col.attachedRigidbody.gameObject == player.gameObject) continue;
                if (col.transform.root == player.transform.root) continue;

                var pickable = col.GetComponentInParent<Pickable>();
                // Scoring uses the object's transform position, not the hit point, so one object
                // reached through several colliders scores the same each time.
                if (pickable != null && NaturePickables.IsRemovableByUs(pickable))
                {
                    ConsiderCandidate(pickable.gameObject, pickable, null, pickable.transform.position);
                    continue;
                }

                if (!cultivatorMode) continue;

                var piece = col.GetComponentInParent<Piece>();
                if (piece != null && IsRemovableCrop(piece))
                {
                    ConsiderCandidate(piece.gameObject, null, piece, piece.transform.position);
                }
            }

            // Second pass for objects near the ground being aimed at. The ray must hit terrain
            // within reach, and a 0.75 m sphere there picks up nearby candidates, which go through
            // the same filters and scoring.
            bool gotHit = Physics.Raycast(camPos, camDir, out var rayHit, 50f, TargetingMask);
            if (gotHit && rayHit.collider != null && rayHit.collider.GetComponentInParent<Heightmap>() != null && Vector3.Distance(rayHit.point, eyePos) <= maxPlaceDist + 0.6f)
            {
                var hits = Physics.OverlapSphere(rayHit.point, 0.75f, TargetingMask);
                foreach (var col in hits)
                {
                    if (col == null) continue;
                    if (col.attachedRigidbody != null && col.attachedRigidbody.gameObject == player.gameObject) continue;
                    if (col.transform.root == player.transform.root) continue;

                    var pickable = col.GetComponentInParent<Pickable>();
                    if (pickable != null && NaturePickables.IsRemovableByUs(pickable))
                    {
                        ConsiderCandidate(pickable.gameObject, pickable, null, pickable.transform.position);
                        continue;
                    }

                    if (!cultivatorMode) continue;

                    var piece = col.GetComponentInParent<Piece>();
                    if (piece != null && IsRemovableCrop(piece))
                    {
                        ConsiderCandidate(piece.gameObject, null, piece, piece.transform.position);
                    }
                }
            }

            if (bestGo != null)
            {
                targetPickable = bestPickable;
                targetPiece = bestPiece;
                return true;
            }

            return false;
        }
    }
}
