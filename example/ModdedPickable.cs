// The part of another mod that adds a regrowing plant pickable: like such a mod, it adds its
// prefab to ZNetScene once the scene has woken (a Harmony postfix on ZNetScene.Awake).
using HarmonyLib;
using UnityEngine;

namespace Example
{
    public static class ModdedPickable
    {
        private static string _name;

        public static void Register(string name)
        {
            _name = name;
            new Harmony("example.moddedpickable").Patch(AccessTools.Method(typeof(ZNetScene), "Awake"),
                postfix: new HarmonyMethod(typeof(ModdedPickable), nameof(Postfix)));
        }

        private static void Postfix(ZNetScene __instance)
        {
            // A berry bush of its own: a copy of a vanilla one under the mod's name.
            GameObject donor = __instance.GetPrefab("RaspberryBush");
            GameObject prefab = Object.Instantiate(donor, World.s_prefabHolder.transform);
            prefab.name = _name;
            __instance.m_prefabs.Add(prefab);
            __instance.m_namedPrefabs[_name.GetStableHashCode()] = prefab;
        }
    }
}
