/*
 * Clones an explosion effect, shrinks it and registers the result as an effect.
 */
using R2API;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace QualaRen.VFX
{

    public static class Sapling
    {

        public static GameObject impact;

        public static void Init()
        {
            impact = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Scav/ScavSackExplosion.prefab").WaitForCompletion(), "Sapling Thqwib Explosion VFX", false);
            Transform t = impact.transform;
            // Only direct children are scaled to 0.3; the root keeps its scale, and deeper
            // children shrink with their parents.
            for (int i = 0; i < t.childCount; i++)
            {
                Transform daughter = t.GetChild(i);
                daughter.transform.localScale = Vector3.one * 0.3f;
            }

            ContentAddition.AddEffect(impact);
        }
    }
}
