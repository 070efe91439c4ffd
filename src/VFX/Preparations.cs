/*
 * Builds a chest impact effect from a quick explosion clone that follows the spawn scale and plays
 * a pod-impact sound, then registers it as an effect.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using R2API;
using RoR2;

namespace QualaRen.VFX
{
    public static class Preparations
    {
        public static GameObject prefab;

        public static void Init()
        {
            prefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab").WaitForCompletion(), "Preparations Chest Impact", false);
            EffectComponent ec = prefab.GetComponent<EffectComponent>();
            ec.applyScale = true;
            ec.soundName = "Play_UI_podImpact";
            ContentAddition.AddEffect(prefab);
        }
    }
}
