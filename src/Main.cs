/*
 * Plugin entry point: Awake builds tier-coloured placeholder models, loads the asset bundle and
 * config, runs every VFX setup, hooks interactions, then finds each concrete ItemBase and
 * EquipmentBase subclass by reflection. Each one is enabled or skipped by a config entry and only
 * enabled ones get Init. The order matters: recolors need the static question-mark assets, the VFX
 * and item icons need the bundle, and items need the config. It also removes barrels two seconds
 * after anyone interacts with them.
 */
using BepInEx;
using BepInEx.Configuration;
using QualaRen.Equipment;
using QualaRen.Items;
using QualaRen.VFX;
using R2API;
using R2API.Utils;
using RoR2;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using static R2API.DamageAPI;

namespace QualaRen
{
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.items", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.damagetype", BepInDependency.DependencyFlags.HardDependency)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Main : BaseUnityPlugin
    {
        public const string PluginGUID = "VELREZO.QualaRen";
        public const string PluginAuthor = "VELREZO";
        public const string PluginName = "QualaRen";
        public const string PluginVersion = "1.0.0";

        public static ConfigFile config;
        public static BepInEx.Logging.ManualLogSource ModLogger;

        public Shader hgStandard;
        public static AssetBundle assetBundle;

        /// <summary>
        /// Holds only the items whose config entry enabled them; disabled items are created but
        /// never stored or initialised.
        /// </summary>
        public List<ItemBase> Items = new List<ItemBase>();
        public List<EquipmentBase> Equipments = new List<EquipmentBase>();

        /// <summary>
        /// Both damage types are reserved once, when the class is first initialised.
        /// </summary>
        public static ModdedDamageType soulstealerDamageType = ReserveDamageType();
        public static ModdedDamageType axeDamageType = ReserveDamageType();

        public static GameObject whiteModel;
        public static GameObject greenModel;
        public static GameObject redModel;
        public static GameObject voidModel;
        /// <summary>
        /// These two assets feed CreateRecolor and the fallback models in ItemBase.
        /// </summary>
        public static GameObject questionMarkModel = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Mystery/PickupMystery.prefab").WaitForCompletion();
        public static Material questionMarkMaterial = Addressables.LoadAssetAsync<Material>("RoR2/Base/Mystery/matQuestionMark.mat").WaitForCompletion();

        private void OwO() { }

        private void Awake() 
        {
            ModLogger = Logger;

            whiteModel = CreateRecolor(new Color32(217, 234, 234, 255));
            greenModel = CreateRecolor(new Color32(26, 175, 66, 255));
            redModel = CreateRecolor(new Color32(181, 52, 52, 255));
            voidModel = CreateRecolor(new Color32(209, 73, 255, 255));

            // The bundle file has to sit next to the DLL and be named "qualaren"; if the DLL is
            // renamed, Replace finds nothing and the path points at the DLL itself.
            assetBundle = AssetBundle.LoadFromFile(Assembly.GetExecutingAssembly().Location.Replace("QualaRen.dll", "qualaren"));

            // The second argument saves the file right away, so a fresh config file is written on
            // first run.
            config = new ConfigFile(Paths.ConfigPath + "\\" + PluginGUID + ".cfg", true);

            hgStandard = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGStandard.shader").WaitForCompletion();

            // Runs before any item is created; Soulstealer's setup reads a texture from the bundle
            // loaded above.
            Start.Init();

            GlobalEventManager.OnInteractionsGlobal += GlobalEventManager_OnInteractionsGlobal;

            // Only non-abstract subclasses are picked, so the generic ItemBase<T> and ItemBase
            // itself are skipped.
            var itemTypes = Assembly.GetExecutingAssembly().GetTypes().Where(type => !type.IsAbstract && type.IsSubclassOf(typeof(ItemBase)));
            foreach (var itemType in itemTypes)
            {
                // Needs a public parameterless constructor; ItemBase<T>'s constructor throws if
                // the same type is created twice.
                ItemBase item = (ItemBase)System.Activator.CreateInstance(itemType);
                if (ValidateItem(item, Items))
                {
                    item.Init(config);
                }
            }

            var equipmentTypes = Assembly.GetExecutingAssembly().GetTypes().Where(type => !type.IsAbstract && type.IsSubclassOf(typeof(EquipmentBase)));
            foreach(var equipmentType in equipmentTypes) {
                EquipmentBase equipment = (EquipmentBase)System.Activator.CreateInstance(equipmentType);
                if(ValidateEquipment(equipment, Equipments)) {
                    equipment.Init(config);
                }
            }

        }

        /// <summary>
        /// Clones the mystery pickup and gives its "mdlQuestionMark" child a copied material, so
        /// the shared base material keeps its own colour.
        /// </summary>
        private GameObject CreateRecolor(Color32 color)
        {
            GameObject colored = PrefabAPI.InstantiateClone(questionMarkModel, "Dorlevia Question Mark", false);
            Transform model = colored.transform.Find("mdlQuestionMark");
            MeshRenderer renderer = model.GetComponent<MeshRenderer>();
            Material newMat = Object.Instantiate(questionMarkMaterial);
            newMat.SetColor("_Color", color); 
            renderer.material = newMat;
            return colored;
        }

        /// <summary>
        /// Fires for every interaction in the game; null interactors or objects are ignored before
        /// the barrel check.
        /// </summary>
        private void GlobalEventManager_OnInteractionsGlobal(Interactor interactor, IInteractable interactable, GameObject interactableObject)
        {
            if (!interactor)
            {
                return;
            }
            if (!interactableObject)
            {
                return;
            }

            if (IsBarrel(interactableObject))
            {
                // The coroutine runs on the interactor, so it stops if that object is destroyed
                // within the two seconds.
                interactor.StartCoroutine(Kill(interactableObject));
            }
        }

        private IEnumerator Kill(GameObject gameObject)
        {
            yield return new WaitForSeconds(2f);
            // NetworkServer.Destroy removes the object for every client, so it is meant to run on
            // the server.
            NetworkServer.Destroy(gameObject);
        }

        private bool IsBarrel(GameObject gameObject)
        {
            // Uses Unity's implicit conversion of the component to bool: true only if a
            // BarrelInteraction is present.
            return gameObject.GetComponent<BarrelInteraction>();
        }

        public bool ValidateItem(ItemBase item, List<ItemBase> itemList)
        {
            // Section names come from ConfigName, e.g. "Item: Foo"; both entries are bound even
            // when the item is disabled, so they always appear in the file.
            var enabled = config.Bind<bool>("Item: " + item.ConfigName, "Enable Item?", true, "Should this item appear in runs?").Value;
            var AIBlacklist = config.Bind<bool>("Item: " + item.ConfigName, "Blacklist Item from AI Use?", false, "Should the AI not be able to obtain this item?").Value;
            if (enabled)
            {
                itemList.Add(item);
                if (AIBlacklist)
                {
                    item.AIBlacklisted = true;
                }
            }
            // A blacklist set to true only matters for enabled items, as disabled ones never reach
            // CreateItem.
            return enabled;
        }

        public bool ValidateEquipment(EquipmentBase equipment, List<EquipmentBase> equipmentList) {
            // Equipment uses its display name as the section key, unlike items, which use
            // ConfigName.
            var enabled = config.Bind<bool>("Equipment: " + equipment.EquipmentName, "Enable Equipment?", true, "Should this equipment appear in runs?").Value;
            if(enabled) {
                equipmentList.Add(equipment);
                return true;
            }
            return false;
        }

    }
}
