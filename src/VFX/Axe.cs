/*
 * Builds a thrown-axe projectile ghost by cloning an existing spinning-saw ghost and swapping its
 * mesh and materials. The clone is kept in ghostPrefab and is not registered as an effect here.
 */
using R2API;
using RoR2;
using UnityEngine.AddressableAssets;
using UnityEngine;

namespace QualaRen.VFX
{
    public static class Axe
    {
        public static GameObject ghostPrefab;

        public static void Init()
        {
            ghostPrefab = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Saw/SawmerangGhost.prefab").WaitForCompletion(), "Axe Ghost", false);
            Transform ghostPrefabTransform = ghostPrefab.transform;

            Transform mesh = ghostPrefabTransform.Find("Mesh");
            // Shrinks the swapped disk mesh to 0.15 of its size on every axis.
            mesh.transform.localScale = Vector3.one * 0.15f;
            MeshFilter meshFilter = mesh.GetComponent<MeshFilter>();
            meshFilter.mesh = Addressables.LoadAssetAsync<Mesh>("RoR2/Base/LaserTurbine/mdlLaserDisk.fbx").WaitForCompletion();
            MeshRenderer meshRenderer = mesh.GetComponent<MeshRenderer>();
            meshRenderer.material = Addressables.LoadAssetAsync<Material>("RoR2/Base/Common/TrimSheets/matTrimSheetMetalGolden.mat").WaitForCompletion();

            Transform trailBaseP = mesh.Find("mdlVFXDonut2");
            MeshRenderer trailBaseR = trailBaseP.GetComponent<MeshRenderer>();
            Material trailMat = Addressables.LoadAssetAsync<Material>("RoR2/DLC1/EliteVoid/matVoidInfestorTrail.mat").WaitForCompletion();
            // Renderer.materials returns a copy, so the edited array must be assigned back for the
            // change to apply.
            Material[] trailBaseMats = trailBaseR.materials;
            trailBaseMats[0] = trailMat;
            trailBaseR.materials = trailBaseMats;

            // Both trail children share the same trail material loaded above.
            Transform trail1P = mesh.Find("Trail");
            TrailRenderer trail1R = trail1P.GetComponent<TrailRenderer>();
            trail1R.material = trailMat;

            Transform trail2P = mesh.Find("Trail (1)");
            TrailRenderer trail2R = trail2P.GetComponent<TrailRenderer>();
            trail2R.material = trailMat;
        }
    }
}
