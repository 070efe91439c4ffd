/*
 * Builds a networked range indicator by cloning an existing one, setting its sphere to 26 units on
 * each axis and giving it an orange rippling material copy. The prefab is registered so it can be
 * spawned across the network.
 */
using R2API;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace QualaRen.VFX
{
    public static class PartyInvitation
    {
        public static GameObject prefab;

        public static void Init()
        {
            // The final true asks PrefabAPI to set the clone up for network use.
            prefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/NearbyDamageBonus/NearbyDamageBonusIndicator.prefab").WaitForCompletion(), "Party Invitation Visual", true);
            Transform ps = prefab.transform.Find("Radius, Spherical");
            ps.localScale = new Vector3(26, 26, 26);

            Material mat = UnityEngine.Object.Instantiate(Addressables.LoadAssetAsync<Material>("RoR2/Base/NearbyDamageBonus/matNearbyDamageBonusRangeIndicator.mat").WaitForCompletion());
            Texture2D tex = Addressables.LoadAssetAsync<Texture2D>("RoR2/Base/Common/texCloudWaterRipples.png").WaitForCompletion();
            mat.SetTexture("_MainTex", tex);
            // The same ripple texture fills both the main and cloud slots.
            mat.SetTexture("_Cloud1Tex", tex);

            mat.SetColor("_TintColor", new Color32(216, 95, 38, 200));

            // Applies the material to the sphere child only, not to the whole prefab.
            ps.GetComponent<MeshRenderer>().material = mat;

            PrefabAPI.RegisterNetworkPrefab(prefab);
        }
    }
}
