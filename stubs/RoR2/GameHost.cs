// Stand-in for the game (plain stand-in, not the game's code): the calls the game makes by itself
// (finishing the content load, starting a run, spawning bodies, interactions, skills, equipment,
// healing and damage), used only by the example and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2.Orbs;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    public static class GameHost
    {
        public static readonly List<string> Sounds = new List<string>();
        public static readonly List<Orb> Orbs = new List<Orb>();
        static GameObject bodyPrefab, masterPrefab;

        /// <summary>
        /// Gives every added def its index, builds the body catalog and runs every
        /// [SystemInitializer] method of the loaded assemblies.
        /// </summary>
        public static void FinishContentLoad()
        {
            ItemCatalog.allItemDefs = GameContent.items.ToArray();
            for (int i = 0; i < GameContent.items.Count; i++)
            {
                GameContent.items[i].itemIndex = (ItemIndex)i;
            }
            BuffCatalog.buffDefs = GameContent.buffs.ToArray();
            for (int i = 0; i < GameContent.buffs.Count; i++)
            {
                GameContent.buffs[i].buffIndex = (BuffIndex)i;
            }
            BodyCatalog.bodyPrefabs = AssetCatalog.Prefabs().Where(prefab => prefab.GetComponent<CharacterBody>()).Concat(GameContent.bodies).ToArray();
            for (int i = 0; i < BodyCatalog.bodyPrefabs.Length; i++)
            {
                BodyCatalog.bodyPrefabs[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
            }
            var manager = new GameObject("GameManager");
            Object.DontDestroyOnLoad(manager);
            manager.AddComponent<GlobalEventManager>();
            // Only an assembly that references the game can hold a [SystemInitializer].
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(assembly => assembly.GetReferencedAssemblies().Any(name => name.Name == "RoR2")))
            {
                foreach (var method in assembly.GetTypes().SelectMany(type => type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
                {
                    if (method.IsDefined(typeof(SystemInitializerAttribute)))
                    {
                        method.Invoke(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// A new run on a new stage: the objects of the last one are gone.
        /// </summary>
        public static void StartRun(ulong seed)
        {
            EngineHost.LoadScene();
            Sounds.Clear();
            Orbs.Clear();
            var stage = new GameObject("Run");
            stage.AddComponent<Run>().treasureRng = new Xoroshiro128Plus(seed);
            stage.AddComponent<DirectorCore>();
            stage.AddComponent<OrbManager>();
        }

        /// <summary>
        /// Spawns a master on the team and its body (the host's own plain body unless another body
        /// prefab is given), and lets the body start.
        /// </summary>
        public static CharacterBody SpawnBody(TeamIndex team, Vector3 position, bool boss = false, GameObject body = null)
        {
            if (!bodyPrefab)
            {
                bodyPrefab = AssetCatalog.BuildPrefab("HostBody", new[] {
                    "|CharacterBody|baseCrit=0", "|HealthComponent", "|TeamComponent", "|ModelLocator|_modelTransform=@Model", "|InputBankTest", "|CharacterMotor",
                    "|Interactor", "|EquipmentSlot", "|GenericSkill", "Model|CharacterModel", "Model|HurtBoxGroup|hurtBoxes=@Model/Hurtbox|mainHurtBox=@Model/Hurtbox",
                    "Model/Hurtbox|layer=10|HurtBox|healthComponent=@" });
                masterPrefab = AssetCatalog.BuildPrefab("HostMaster", new[] { "|CharacterMaster", "|Inventory" });
            }
            var master = Object.Instantiate(masterPrefab, position, Quaternion.identity).GetComponent<CharacterMaster>();
            master.bodyPrefab = body ?? bodyPrefab;
            master.teamIndex = team;
            var spawned = master.SpawnBody(position, Quaternion.identity);
            spawned.isBoss = boss;
            EngineHost.RunPendingStarts();
            return spawned;
        }

        public static void GiveItem(CharacterBody body, ItemDef itemDef, int count) => body.inventory.GiveItem(itemDef, count);

        /// <summary>
        /// The body uses the object: its interactable is used, then the global event fires.
        /// </summary>
        public static void Interact(CharacterBody body, GameObject target)
        {
            var interactor = body.GetComponent<Interactor>();
            var interactable = target.GetComponent<IInteractable>();
            interactable.OnInteractionBegin(interactor);
            GlobalEventManager.Interaction(interactor, interactable, target);
        }

        public static void UseSkill(CharacterBody body) => body.OnSkillActivated(body.GetComponent<GenericSkill>());

        public static void UseEquipment(CharacterBody body, EquipmentDef equipmentDef)
        {
            if (equipmentDef.equipmentIndex == EquipmentIndex.None)
            {
                equipmentDef.equipmentIndex = (EquipmentIndex)EquipmentCatalog.equipmentDefs.Count;
                EquipmentCatalog.equipmentDefs.Add(equipmentDef);
            }
            body.GetComponent<EquipmentSlot>().Execute(equipmentDef.equipmentIndex);
        }

        public static float Heal(CharacterBody body, float amount) => body.healthComponent.Heal(amount, default);

        public static void Damage(CharacterBody victim, CharacterBody attacker, float damage) =>
            victim.healthComponent.TakeDamage(new DamageInfo { attacker = attacker ? attacker.gameObject : null, damage = damage, position = victim.corePosition });
    }
}
