/*
 * Loads an optional asset bundle embedded in the mod's assembly and uses it to replace the look of
 * cloned piece prefabs with a custom mesh and textures. Load tries only once and must run before
 * TryDressMesh, which leaves a prefab unchanged while no bundle is loaded. TryDressMesh hides the
 * prefab's own renderers and picks one of their materials as a donor. It copies that material with
 * the module's albedo and normal textures and a flattened surface, then adds a child object
 * carrying the new mesh, raised so the mesh's lowest point sits at the pivot. Meshes are cached
 * per module name, which lets ReapplyOffset move the same child again when a Y nudge setting
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace LetItGrow.Farming
{
    public static class FarmAssetBundle
    {
        /// <summary>
        /// Matched against the end of each embedded resource name, so any namespace prefix the
        /// build puts in front of it is accepted.
        /// </summary>
        private const string BundleName = "letitgrow_kit";
        /// <summary>
        /// Set on the first Load call whether or not loading succeeds, so a missing or broken
        /// bundle is looked up only once per session.
        /// </summary>
        private static bool _tried;
        private static AssetBundle _bundle;

        /// <summary>
        /// Shader names are compared exactly: a donor material on the piece shader is preferred,
        /// and one on the snow shader is avoided when picking a material.
        /// </summary>
        private const string PieceShaderName = "Custom/Piece";
        private const string SnowShaderName = "Valheim/Snow Mesh";

        /// <summary>
        /// Keyed by module name. It also holds null for a module whose mesh could not be loaded, so
        /// that lookup is not retried and ReapplyOffset then does nothing for that module.
        /// </summary>
        private static readonly Dictionary<string, Mesh> MeshCache = new Dictionary<string, Mesh>();

        public static bool Available => _bundle != null;

        /// <summary>
        /// Returns whether a bundle is loaded. The first call takes the first manifest resource
        /// whose name ends in the bundle name, and later calls just report that outcome. A missing
        /// resource, a null load result or an exception all leave _bundle null and are only logged,
        /// so pieces keep their donor meshes.
        /// </summary>
        public static bool Load()
        {
            if (_tried) return _bundle != null;
            _tried = true;

            try
            {
                var asm = Assembly.GetExecutingAssembly();
                var resourceName = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(BundleName));

                if (resourceName != null)
                {
                    using var stream = asm.GetManifestResourceStream(resourceName);
                    _bundle = AssetBundle.LoadFromStream(stream);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"LetItGrow: failed to load '{BundleName}', using donor meshes. {ex}");
                _bundle = null;
            }

            if (_bundle == null)
            {
                Plugin.Log.LogInfo($"LetItGrow: no '{BundleName}' embedded resource yet - pieces will use donor meshes.");
            }

            return _bundle != null;
        }

        /// <summary>
        /// Does nothing unless a bundle is loaded, the module has a mesh in it, the prefab has at
        /// least one MeshRenderer and a material can be built. The original renderers are only
        /// disabled, not removed. The new child must keep the name LetItGrow_Visual, because
        /// ReapplyOffset finds it by that name.
        /// </summary>
        public static void TryDressMesh(GameObject prefab, string moduleName)
        {
            if (prefab == null || _bundle == null) return;

            var mesh = GetMesh(moduleName);
            if (mesh == null) return;

            var existingRenderers = prefab.GetComponentsInChildren<MeshRenderer>(true);
            if (existingRenderers.Length == 0) return;

            var donorMaterial = PickDonorMaterial(prefab, existingRenderers);
            // BuildMaterial returns null only when no donor material was found, which ends
            // dressing with the prefab untouched.
            var material = BuildMaterial(moduleName, donorMaterial);
            if (material == null) return;

            Plugin.Log.LogInfo($"LetItGrow: {moduleName} wears a clone of donor material '{donorMaterial.name}' (shader '{donorMaterial.shader?.name}').");

            // Renderers are disabled only after every check has passed, so an early return never
            // leaves the prefab without a visible mesh.
            foreach (var r in existingRenderers) r.enabled = false;

            var visualGo = new GameObject("LetItGrow_Visual");
            // Passing false keeps the child's local transform as created, so it starts at the
            // prefab's origin before ApplyOffset lifts it.
            visualGo.transform.SetParent(prefab.transform, false);
            visualGo.AddComponent<MeshFilter>().sharedMesh = mesh;
            visualGo.AddComponent<MeshRenderer>().sharedMaterial = material;

            ApplyOffset(visualGo.transform, mesh, moduleName);
        }

        /// <summary>
        /// Tries each option in turn. First is the renderer under WearNTear's m_new object, if it
        /// wears the piece shader. Next is the first listed renderer on that shader, then the first
        /// non-null material not on the snow shader. Last is the first renderer's material, which
        /// may still be null or the snow one. The caller guarantees renderers is not empty.
        /// </summary>
        private static Material PickDonorMaterial(GameObject prefab, MeshRenderer[] renderers)
        {
            var wearNTear = prefab.GetComponent<WearNTear>();
            if (wearNTear != null && wearNTear.m_new != null)
            {
                var newMaterialRenderer = wearNTear.m_new.GetComponentInChildren<MeshRenderer>(true);
                if (newMaterialRenderer != null && WearsShader(newMaterialRenderer.sharedMaterial, PieceShaderName))
                {
                    return newMaterialRenderer.sharedMaterial;
                }
            }

            foreach (var r in renderers)
            {
                if (WearsShader(r.sharedMaterial, PieceShaderName)) return r.sharedMaterial;
            }

            foreach (var r in renderers)
            {
                var m = r.sharedMaterial;
                if (m != null && !WearsShader(m, SnowShaderName)) return m;
            }

            return renderers[0].sharedMaterial;
        }

        private static bool WearsShader(Material material, string shaderName)
        {
            return material != null && material.shader != null && material.shader.name == shaderName;
        }

        /// <summary>
        /// Re-lifts an already dressed prefab using the current config nudge. It returns quietly
        /// when the prefab was never dressed or its mesh is not cached, so it is harmless to call
        /// for a clone that kept its donor mesh.
        /// </summary>
        public static void ReapplyOffset(GameObject prefab, string moduleName)
        {
            if (prefab == null) return;

            var visual = prefab.transform.Find("LetItGrow_Visual");
            var mesh = MeshCache.TryGetValue(moduleName, out var m) ? m : null;
            if (visual == null || mesh == null) return;

            ApplyOffset(visual, mesh, moduleName);
        }

        /// <summary>
        /// Only the scarecrow and farm_silo modules have a config nudge; any other module name gets
        /// 0.
        /// </summary>
        private static float GetManualOffset(string moduleName)
        {
            switch (moduleName)
            {
                case "scarecrow": return ConfigManager.ScarecrowVisualYOffset.Value;
                case "farm_silo": return ConfigManager.FarmSiloVisualYOffset.Value;
                default: return 0f;
            }
        }

        /// <summary>
        /// Places the visual so the mesh's lowest point lands at the prefab origin, then adds the
        /// manual nudge. Example: a bounds.min.y of -0.4 gives a lift of 0.4, and a nudge of 0.1
        /// makes the final local Y 0.5. X and Z are reset to 0 and Y is recomputed each time, so
        /// repeated calls do not accumulate.
        /// </summary>
        private static void ApplyOffset(Transform visual, Mesh mesh, string moduleName)
        {
            float meshCorrection = -mesh.bounds.min.y;
            float perModuleOffset = GetManualOffset(moduleName);
            float yOffset = meshCorrection + perModuleOffset;

            visual.localPosition = new Vector3(0f, yOffset, 0f);

            if (ConfigManager.DebugLogging.Value)
            {
                Plugin.Log.LogInfo(
                    $"LetItGrow: {moduleName} visual Y - mesh.bounds.min.y={mesh.bounds.min.y:F4}, auto lift={meshCorrection:F4}, " +
                    $"manual nudge={perModuleOffset:F4}, final={yOffset:F4}. Tune via the '{moduleName}' entry in config " +
                    "section '11 - Visual Tuning (Local)' and re-place a test piece to see it move.");
            }
        }

        /// <summary>
        /// Returns null only for a null donor. If the bundle has neither texture, the donor itself
        /// is returned, not a copy, and it is left unchanged. Otherwise a copy named moduleName_mat
        /// is edited, so the donor shared by other pieces stays untouched. Any exception falls back
        /// to the donor as-is.
        /// </summary>
        private static Material BuildMaterial(string moduleName, Material donorMaterial)
        {
            if (donorMaterial == null) return null;

            try
            {
                var albedo = _bundle.LoadAsset<Texture2D>(moduleName + "_albedo");
                var normal = _bundle.LoadAsset<Texture2D>(moduleName + "_normal");

                if (albedo == null && normal == null) return donorMaterial;

                var material = new Material(donorMaterial) { name = moduleName + "_mat" };

                if (albedo != null) material.mainTexture = albedo;

                if (normal != null)
                {
                    // Shaders name their normal slot differently. Only the first of these names
                    // the shader has gets the texture, and then the loop stops.
                    string[] candidates = { "_BumpMap", "_NormalMap", "_NormalTex" };
                    foreach (var property in candidates)
                    {
                        if (material.HasProperty(property))
                        {
                            material.SetTexture(property, normal);
                            material.EnableKeyword("_NORMALMAP");
                            if (material.HasProperty("_BumpScale")) material.SetFloat("_BumpScale", 1f);
                            break;
                        }
                    }
                }

                // Runs after the textures are set, so its tiling reset also covers the new albedo
                // and normal slots.
                NeutraliseDonorSurface(material, moduleName);
                DumpMaterial(material, moduleName);
                return material;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"LetItGrow: could not dress {moduleName}'s material, it will wear the donor's as-is. {ex}");
                return donorMaterial;
            }
        }

        /// <summary>
        /// Strips the donor's surface detail so the module's own textures show plainly. The listed
        /// secondary texture maps are cleared, metallic and noise values go to 0 and glossiness to
        /// 0.15, and tint colours become white. Tiling of the main texture slots is set to scale 1
        /// and offset 0. Only properties the shader has are touched, and each change is collected
        /// for one log line. A failure is logged and swallowed, which can leave the material only
        /// partly neutralised.
        /// </summary>
        private static void NeutraliseDonorSurface(Material m, string moduleName)
        {
            try
            {
                var cleared = new List<string>();
                string[] textureMaps =
                {
                    "_MetallicGlossMap", "_MetalGlossMap", "_SpecGlossMap", "_GlossMap", "_OcclusionMap",
                    "_ParallaxMap", "_DetailAlbedoMap", "_DetailNormalMap", "_DetailMask",
                    "_StyleTex", "_PaintMask", "_MossTex"
                };
                foreach (var prop in textureMaps)
                {
                    if (m.HasProperty(prop) && m.GetTexture(prop) != null)
                    {
                        m.SetTexture(prop, null);
                        cleared.Add(prop);
                    }
                }

                var setValues = new List<string>();
                foreach (var prop in new[] { "_Metallic", "_MetalGloss", "_Metallicness" })
                    if (m.HasProperty(prop)) { m.SetFloat(prop, 0f); setValues.Add(prop + "=0"); }
                foreach (var prop in new[] { "_Glossiness", "_Smoothness", "_Gloss" })
                    if (m.HasProperty(prop)) { m.SetFloat(prop, 0.15f); setValues.Add(prop + "=0.15"); }

                foreach (var prop in new[] { "_Color", "_BaseColor", "_TintColor" })
                    if (m.HasProperty(prop)) { m.SetColor(prop, Color.white); setValues.Add(prop + "=white"); }

                foreach (var prop in new[] { "_ValueNoise", "_ValueNoiseVertex" })
                    if (m.HasProperty(prop)) { m.SetFloat(prop, 0f); setValues.Add(prop + "=0"); }

                // Tiling is reset on every slot the shader has, but only slots that differed from
                // identity are named in the log.
                var tilingWasNonIdentity = new List<string>();
                foreach (var prop in new[] { "_MainTex", "_BumpMap", "_NormalMap", "_EmissionMap", "_MetallicTex", "_MetallicGlossMap" })
                {
                    if (!m.HasProperty(prop)) continue;
                    var scale = m.GetTextureScale(prop);
                    var offset = m.GetTextureOffset(prop);
                    if (scale != Vector2.one || offset != Vector2.zero)
                        tilingWasNonIdentity.Add($"{prop} was scale={scale} offset={offset}");
                    m.SetTextureScale(prop, Vector2.one);
                    m.SetTextureOffset(prop, Vector2.zero);
                }
                setValues.Add(tilingWasNonIdentity.Count == 0 ? "texture tiling already identity" : $"texture tiling reset to identity ({string.Join("; ", tilingWasNonIdentity.ToArray())})");

                Plugin.Log.LogInfo(
                    $"LetItGrow: {moduleName} - neutralised the donor's surface: cleared [{(cleared.Count == 0 ? "nothing" : string.Join(", ", cleared.ToArray()))}], set [{(setValues.Count == 0 ? "nothing" : string.Join(", ", setValues.ToArray()))}].{HeadlessNote}");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"LetItGrow: could not neutralise {moduleName}'s donor surface (non-fatal, it may look tiled or glossy). {ex}");
            }
        }

        /// <summary>
        /// Logs every property of the material's shader, grouped as textures with their tiling,
        /// floats and ranges, and colours and vectors. It changes nothing and swallows its own
        /// errors. Vector properties are read through GetColor, so they print in colour form.
        /// </summary>
        private static void DumpMaterial(Material m, string moduleName)
        {
            try
            {
                var shader = m.shader;
                if (shader == null) return;

                var texturesOnShader = new List<string>();
                var scalarsOnShader = new List<string>();
                var vectorsOnShader = new List<string>();

                var count = shader.GetPropertyCount();
                for (var i = 0; i < count; i++)
                {
                    var name = shader.GetPropertyName(i);
                    switch (shader.GetPropertyType(i))
                    {
                        case UnityEngine.Rendering.ShaderPropertyType.Texture:
                            var tex = m.GetTexture(name);
                            texturesOnShader.Add($"{name}={(tex != null ? tex.name : "-")}[st {m.GetTextureScale(name)}/{m.GetTextureOffset(name)}]");
                            break;
                        case UnityEngine.Rendering.ShaderPropertyType.Float:
                        case UnityEngine.Rendering.ShaderPropertyType.Range:
                            scalarsOnShader.Add($"{name}={m.GetFloat(name):0.##}");
                            break;
                        case UnityEngine.Rendering.ShaderPropertyType.Color:
                        case UnityEngine.Rendering.ShaderPropertyType.Vector:
                            vectorsOnShader.Add($"{name}={m.GetColor(name)}");
                            break;
                    }
                }


                Plugin.Log.LogInfo($"LetItGrow: {moduleName} shader '{shader.name}' textures: {string.Join(", ", texturesOnShader.ToArray())}{HeadlessNote}");
                Plugin.Log.LogInfo($"LetItGrow: {moduleName} shader '{shader.name}' scalars: {string.Join(", ", scalarsOnShader.ToArray())}");
                Plugin.Log.LogInfo($"LetItGrow: {moduleName} shader '{shader.name}' colours: {string.Join(", ", vectorsOnShader.ToArray())}");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"LetItGrow: could not dump {moduleName}'s material (non-fatal, diagnostics only). {ex}");
            }
        }

        /// <summary>
        /// Empty unless the graphics device is Null, as on a headless server, where the logged
        /// shader data does not reflect how a client renders.
        /// </summary>
        private static string HeadlessNote => SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null
            ? " (no graphics device - shaders do not load headlessly, so this says nothing about how a client renders it)"
            : string.Empty;

        /// <summary>
        /// Loads the mesh named exactly as the module from the bundle on first request. A load
        /// exception is swallowed and stored as null, so a bad or missing mesh costs only one
        /// attempt per session.
        /// </summary>
        private static Mesh GetMesh(string moduleName)
        {
            if (MeshCache.TryGetValue(moduleName, out var cached)) return cached;

            Mesh mesh = null;
            try { mesh = _bundle.LoadAsset<Mesh>(moduleName); } catch { }
            MeshCache[moduleName] = mesh;
            return mesh;
        }
    }
}
