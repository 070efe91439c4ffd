/*
 * Makes an impact effect by cloning a quick explosion, letting it follow the scale passed at spawn
 * and giving it a menu sound, then registers it.
 */
using R2API;
using UnityEngine;
using UnityEngine.AddressableAssets;
using RoR2;

namespace QualaRen.VFX
{
    public static class BottleOpener
    {
        public static GameObject prefab;

        public static void Init()
        {
            prefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Common/VFX/OmniExplosionVFXQuick.prefab").WaitForCompletion(), "Bottle Opener Impact", false);
            EffectComponent ec = prefab.GetComponent<EffectComponent>();
            ec.applyScale = true;
            ec.soundName = "Play_UI_menuHover";
            ContentAddition.AddEffect(prefab);
        }
    }
}
