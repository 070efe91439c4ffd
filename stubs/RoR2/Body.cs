// Stand-in for the game (plain stand-in, not the game's code): characters, their masters,
// inventories, health, teams, buffs and models.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RoR2
{
    public enum TeamIndex
    {
        None = -1,
        Neutral,
        Player,
        Monster,
        Count
    }

    public class CharacterMaster : MonoBehaviour
    {
        internal static readonly List<CharacterMaster> instances = new List<CharacterMaster>();
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public uint money;
        internal CharacterBody body;

        public Inventory inventory { get; private set; }

        void Awake()
        {
            inventory = GetComponent<Inventory>() ?? gameObject.AddComponent<Inventory>();
            instances.Add(this);
        }

        void OnDestroy() => instances.Remove(this);

        public void GiveMoney(uint amount) => money += amount;

        /// <summary>
        /// Spawns the body, which takes this master's team and inventory; it starts on the next
        /// step.
        /// </summary>
        internal CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            body = Object.Instantiate(bodyPrefab, position, rotation).GetComponent<CharacterBody>();
            body.master = this;
            body.inventory = inventory;
            body.teamComponent.teamIndex = teamIndex;
            return body;
        }
    }

    public class Inventory : MonoBehaviour
    {
        int[] stacks = new int[0];
        internal event Action onInventoryChanged;

        public int GetItemCount(ItemDef itemDef) => itemDef ? GetItemCount(itemDef.itemIndex) : 0;

        internal int GetItemCount(ItemIndex itemIndex) => itemIndex >= 0 && (int)itemIndex < stacks.Length ? stacks[(int)itemIndex] : 0;

        internal void GiveItem(ItemDef itemDef, int count)
        {
            if (stacks.Length <= (int)itemDef.itemIndex)
            {
                Array.Resize(ref stacks, ItemCatalog.allItemDefs.Length);
            }
            stacks[(int)itemDef.itemIndex] += count;
            onInventoryChanged?.Invoke();
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        public static event Action<CharacterBody> onBodyStartGlobal;
        public static event Action<CharacterBody> onBodyInventoryChangedGlobal;
        static readonly List<CharacterBody> instances = new List<CharacterBody>();
        public static ReadOnlyCollection<CharacterBody> readOnlyInstancesList => instances.AsReadOnly();

        public CharacterMaster master;
        public Inventory inventory;
        public TeamComponent teamComponent;
        public HealthComponent healthComponent;
        public ModelLocator modelLocator;
        public CharacterMotor characterMotor;
        public InputBankTest inputBank;
        public HurtBox mainHurtBox;
        public BodyIndex bodyIndex = BodyIndex.None;
        public float baseMaxHealth = 100, baseDamage = 12, baseMoveSpeed = 7, baseCrit = 1, radius = 1;
        public float maxHealth, damage, moveSpeed, crit;
        public float executeEliteHealthFraction;
        public bool isBoss, isChampion, isElite;
        int[] buffs = new int[0];
        readonly List<(BuffIndex index, float end)> timedBuffs = new List<(BuffIndex, float)>();

        /// <summary>
        /// Both positions are the transform's position in this stub, whereas in the game
        /// footPosition lies below corePosition, at the bottom of the body.
        /// </summary>
        public Vector3 corePosition => transform.position;
        public Vector3 footPosition => transform.position;

        void Awake()
        {
            teamComponent = GetComponent<TeamComponent>();
            healthComponent = GetComponent<HealthComponent>();
            modelLocator = GetComponent<ModelLocator>();
            characterMotor = GetComponent<CharacterMotor>();
            inputBank = GetComponent<InputBankTest>();
            var model = modelLocator ? modelLocator.modelTransform : null;
            mainHurtBox = model ? model.GetComponent<HurtBoxGroup>()?.mainHurtBox : null;
            instances.Add(this);
            RecalculateStats();
            healthComponent.health = maxHealth;
        }

        /// <summary>
        /// A body that starts with a master's inventory reports it, so item behaviours reach
        /// bodies spawned with items.
        /// </summary>
        void Start()
        {
            onBodyStartGlobal?.Invoke(this);
            if (inventory)
            {
                inventory.onInventoryChanged += OnInventoryChanged;
                OnInventoryChanged();
            }
        }

        void FixedUpdate()
        {
            foreach (var timed in timedBuffs.ToArray())
            {
                if (timed.end <= Time.time + 0.0001f)
                {
                    timedBuffs.Remove(timed);
                    RemoveBuff(BuffCatalog.GetBuffDef(timed.index));
                }
            }
        }

        void OnDestroy()
        {
            instances.Remove(this);
            if (inventory)
            {
                inventory.onInventoryChanged -= OnInventoryChanged;
            }
        }

        void OnInventoryChanged()
        {
            onBodyInventoryChangedGlobal?.Invoke(this);
            RecalculateStats();
        }

        /// <summary>
        /// In this stub the stats are only reset to their base values, so level, items and buffs
        /// change nothing unless a hook adds it; the game computes the stats from all of them.
        /// </summary>
        public void RecalculateStats() => On.RoR2.CharacterBody.Invoke(this, self =>
        {
            self.maxHealth = self.baseMaxHealth;
            self.damage = self.baseDamage;
            self.moveSpeed = self.baseMoveSpeed;
            self.crit = self.baseCrit;
        });

        /// <summary>
        /// A skill was used; the original spends one stock of it.
        /// </summary>
        public void OnSkillActivated(GenericSkill skill) => On.RoR2.CharacterBody.Invoke(this, skill, (self, usedSkill) => usedSkill.stock--);

        public bool RollCrit() => Util.CheckRoll(crit, master);

        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;

        int GetBuffCount(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < buffs.Length ? buffs[(int)buffIndex] : 0;

        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public void AddBuff(BuffDef buffDef) => SetBuffCount(buffDef.buffIndex, buffDef.canStack ? GetBuffCount(buffDef) + 1 : 1);

        public void RemoveBuff(BuffDef buffDef) => SetBuffCount(buffDef.buffIndex, Math.Max(0, GetBuffCount(buffDef) - 1));

        /// <summary>
        /// Any change of a buff recalculates the stats.
        /// </summary>
        public void SetBuffCount(BuffIndex buffType, int newCount)
        {
            if (buffs.Length <= (int)buffType)
            {
                Array.Resize(ref buffs, BuffCatalog.buffDefs.Length);
            }
            buffs[(int)buffType] = newCount;
            RecalculateStats();
        }

        /// <summary>
        /// Each timed stack of a stacking buff ends on its own; a non-stacking buff's timer is
        /// refreshed instead.
        /// </summary>
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            int refreshed = timedBuffs.FindIndex(timed => timed.index == buffDef.buffIndex);
            if (!buffDef.canStack && refreshed >= 0)
            {
                timedBuffs[refreshed] = (buffDef.buffIndex, Math.Max(timedBuffs[refreshed].end, Time.time + duration));
                return;
            }
            AddBuff(buffDef);
            timedBuffs.Add((buffDef.buffIndex, Time.time + duration));
        }

        public void AddTimedBuffAuthority(BuffIndex buffType, float duration) => AddTimedBuff(BuffCatalog.GetBuffDef(buffType), duration);

        public void ClearTimedBuffs(BuffDef buffDef)
        {
            foreach (var timed in timedBuffs.Where(timed => timed.index == buffDef.buffIndex).ToArray())
            {
                timedBuffs.Remove(timed);
                RemoveBuff(buffDef);
            }
        }

        /// <summary>
        /// Adds, updates or, for a count of 0, removes the item's behaviour.
        /// </summary>
        public T AddItemBehavior<T>(int count) where T : ItemBehavior
        {
            var behavior = GetComponent<T>();
            if (count <= 0)
            {
                if (behavior)
                {
                    Destroy(behavior);
                }
                return null;
            }
            if (!behavior)
            {
                behavior = gameObject.AddComponent<T>();
                behavior.body = this;
            }
            behavior.stack = count;
            return behavior;
        }

        public class ItemBehavior : MonoBehaviour
        {
            public CharacterBody body;
            public int stack;
        }
    }

    public class HealthComponent : MonoBehaviour
    {
        public static event Action<HealthComponent, float, ProcChainMask> onCharacterHealServer;
        public CharacterBody body;
        public float health, shield, fullShield;

        public float fullHealth => body ? body.maxHealth : 0;
        public float fullCombinedHealth => fullHealth + fullShield;
        /// <summary>
        /// Combined health here is health plus shield only; the game also counts barrier.
        /// </summary>
        public float combinedHealth => health + shield;
        public float combinedHealthFraction => combinedHealth / fullCombinedHealth;
        public bool alive => health > 0;

        void Awake() => body = GetComponent<CharacterBody>();

        /// <summary>
        /// Damage takes the shield first, then health; reaching 0 kills the body.
        /// </summary>
        public void TakeDamage(DamageInfo damageInfo)
        {
            if (!alive)
            {
                return;
            }
            float before = combinedHealth;
            // No armor or other damage reduction applies in this stub, unlike the game's
            // TakeDamage.
            float damage = damageInfo.damage * (damageInfo.crit ? 2 : 1);
            float shieldDamage = Math.Min(shield, damage);
            shield -= shieldDamage;
            health -= damage - shieldDamage;
            var report = new DamageReport(damageInfo, this, damage, before);
            GlobalEventManager.ServerDamageDealt(report);
            if (!alive)
            {
                Die(report);
            }
        }

        public float Heal(float amount, ProcChainMask procChainMask)
        {
            if (!alive || amount <= 0)
            {
                return 0;
            }
            // No healing multiplier from items or buffs applies here, unlike the game's Heal.
            float healed = Math.Min(amount, fullHealth - health);
            health += healed;
            onCharacterHealServer?.Invoke(this, healed, procChainMask);
            return healed;
        }

        public float HealFraction(float fraction, ProcChainMask procChainMask) => Heal(fraction * fullCombinedHealth, procChainMask);

        public void Suicide(GameObject killerOverride, GameObject inflictorOverride, DamageType damageType)
        {
            if (alive)
            {
                var damageInfo = new DamageInfo { attacker = killerOverride, inflictor = inflictorOverride, damage = combinedHealth, damageType = damageType, position = transform.position };
                var report = new DamageReport(damageInfo, this, combinedHealth, combinedHealth);
                health = shield = 0;
                Die(report);
            }
        }

        /// <summary>
        /// The death is reported at once; the body is taken away on the next step.
        /// </summary>
        void Die(DamageReport report)
        {
            health = 0;
            GlobalEventManager.instance.OnCharacterDeath(report);
            StartCoroutine(RemoveBody());
        }

        IEnumerator RemoveBody()
        {
            yield return null;
            Destroy(gameObject);
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        static readonly List<TeamComponent> instances = new List<TeamComponent>();
        public TeamIndex teamIndex = TeamIndex.Neutral;

        public CharacterBody body => GetComponent<CharacterBody>();

        void Awake() => instances.Add(this);

        void OnDestroy() => instances.Remove(this);

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex) => instances.Where(member => member.teamIndex == teamIndex).ToList().AsReadOnly();

        public static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            var teamComponent = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return teamComponent ? teamComponent.teamIndex : TeamIndex.None;
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform _modelTransform;

        public Transform modelTransform => _modelTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        internal readonly List<TemporaryOverlay> temporaryOverlays = new List<TemporaryOverlay>();
    }

    public class TemporaryOverlay : MonoBehaviour
    {
        public float duration;
        public bool animateShaderAlpha;
        public AnimationCurve alphaCurve;
        public bool destroyComponentOnEnd;
        public Material originalMaterial;
        float stopwatch;
        CharacterModel model;

        /// <summary>
        /// In this stub the overlay only counts time toward its end; its material is never drawn on
        /// the model and no alpha curve is applied, unlike the game.
        /// </summary>
        public void AddToCharacerModel(CharacterModel characterModel)
        {
            model = characterModel;
            characterModel.temporaryOverlays.Add(this);
        }

        void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= duration && destroyComponentOnEnd)
            {
                Destroy(this);
            }
        }

        void OnDestroy()
        {
            if (model)
            {
                model.temporaryOverlays.Remove(this);
            }
        }
    }

    public class HurtBox : MonoBehaviour
    {
        internal static readonly List<HurtBox> instances = new List<HurtBox>();
        public HealthComponent healthComponent;
        public bool isBullseye, isSniperTarget;
        public DamageModifier damageModifier;

        public enum DamageModifier
        {
            Normal
        }

        void Awake() => instances.Add(this);

        void OnDestroy() => instances.Remove(this);

        /// <summary>
        /// The live hurt boxes that are switched on, one per health component.
        /// </summary>
        internal static IEnumerable<HurtBox> Targets() => instances.Where(hurtBox => hurtBox.enabled && hurtBox.healthComponent).GroupBy(hurtBox => hurtBox.healthComponent).Select(group => group.First()).ToArray();
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes;
        public HurtBox mainHurtBox;
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimDirection = Vector3.forward;
    }

    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 moveDirection;
        public float capsuleHeight = 2;
    }

    public class ChildLocator : MonoBehaviour
    {
        public NameTransformPair[] transformPairs;

        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }
    }

    public class GenericSkill : MonoBehaviour
    {
        /// <summary>
        /// Each skill here starts with 100 stocks, and no skill definition sets its stock or
        /// maximum as in the game.
        /// </summary>
        public int stock = 100;
    }

    public class EquipmentSlot : MonoBehaviour
    {
        public static event Action<EquipmentSlot, EquipmentIndex> onServerEquipmentActivated;

        public CharacterBody characterBody => GetComponent<CharacterBody>();

        /// <summary>
        /// In this stub activation only raises the event and no equipment action runs; the game
        /// raises it after the equipment's action succeeds.
        /// </summary>
        internal void Execute(EquipmentIndex equipmentIndex) => onServerEquipmentActivated?.Invoke(this, equipmentIndex);
    }
}
