/*
 * Registers a white item that strikes every visible non-player body with a stunning beam when its
 * holder uses a real interactable, and pays the holder for each body struck. An inventory-change
 * handler attaches a BoxOfLightController to any body holding the item. That controller keeps a
 * line-of-sight tracker centred on the body and steps it every physics tick. The interaction
 * handler filters out pickups, seats and prompt panels through Utils, then calls the controller's
 * Proc with the holder's stack after a 0.2 s delay.
 */
using System.Collections;
using BepInEx.Configuration;
using QualaRen.VFX;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace QualaRen.Items.White
{
    public class BoxOfLight : ItemBase<BoxOfLight>
    {
        public override string ItemName => "Box of Light";

        public override string ConfigName => "Box of Light";

        public override string ItemLangTokenName => "BOX_OF_LIGHT";

        public override string ItemPickupDesc => "Activating an interactable flashes light at exposed enemies.";

        public override string ItemFullDescription =>
            "Activating an interactable <style=cIsDamage>flashes light</style> at every exposed enemy for <style=cIsDamage>300%</style> base damage, <style=cIsUtility>stuns</style> them for <style=cIsUtility>1s</style> and gives <style=cIsUtility>$1</style> <style=cStack>(+$1 per stack)</style>. <style=cIsUtility>Scales over time</style>.";

        public override string ItemLore => "";
        public override ItemTier Tier => ItemTier.Tier1;
        public override GameObject ItemModel => null;
        public override Sprite ItemIcon => null;

        public override bool AIBlacklisted => true;


        public override void Init(ConfigFile config)
        {
            CreateConfig(config);
            CreateLang();
            CreateItem();
            Hooks();
        }

        public override void CreateConfig(ConfigFile config)
        {
        }

        public override ItemDisplayRuleDict CreateItemDisplayRules()
        {
            return new ItemDisplayRuleDict();
        }

        public override void Hooks()
        {
            GlobalEventManager.OnInteractionsGlobal += GlobalEventManager_OnInteractionsGlobal;
            CharacterBody.onBodyInventoryChangedGlobal += CharacterBody_onBodyInventoryChangedGlobal;
        }

        /// <summary>
        /// The controller is added once, the first time the body is seen with at least one copy.
        /// Nothing in this handler removes it when the count falls back to zero.
        /// </summary>
        private void CharacterBody_onBodyInventoryChangedGlobal(CharacterBody body)
        {
            var inventory = body.inventory;
            if (!inventory)
            {
                return;
            }

            var stack = inventory.GetItemCount(instance.ItemDef);

            if (stack <= 0)
            {
                return;
            }
            
            if (body.GetComponent<BoxOfLightController>() == null)
            {
                body.gameObject.AddComponent<BoxOfLightController>();
            }
        }

        private void GlobalEventManager_OnInteractionsGlobal(Interactor interactor, IInteractable interactable, GameObject interactableObject) 
        {
            if (!interactableObject)
            {
                return;
            }

            if (!Utils.IsActualInteractable(interactableObject))
            {
                return;
            }

            if (!interactor)
            {
                return;
            }

            var body = interactor.GetComponent<CharacterBody>();
            if (!body)
            {
                return;
            }

            var inventory = body.inventory;
            if (!inventory)
            {
                return;
            }

            var stack = inventory.GetItemCount(instance.ItemDef);

            if (stack <= 0)
            {
                return;
            }

            // The coroutine runs on the interactor's object, so it stops if that object is
            // destroyed before the delay ends.
            interactor.StartCoroutine(FlashLight(body, stack));
        }

        private IEnumerator FlashLight(CharacterBody body, int stack)
        {
            // The stack was read at interaction time, so copies gained during this wait are not
            // counted.
            yield return new WaitForSeconds(0.2f);

            var boxOfLightController = body.GetComponent<BoxOfLightController>();

            boxOfLightController.Proc(stack);

            yield return null;
        }
    }

    public class BoxOfLightController : MonoBehaviour
    {
        public CharacterBody body;
        public CharacterMaster master;
        public CharacterLosTracker losTracker; 
        public void Start()
        {
            body = GetComponent<CharacterBody>();
            master = body.master;
            // The tracker belongs to this component and is released in OnDestroy.
            losTracker = new CharacterLosTracker
            {
                enabled = true,
            };
        }

        /// <summary>
        /// Moves the tracker's origin to the body on every tick, so Proc's line-of-sight checks use
        /// the latest position.
        /// </summary>
        public void FixedUpdate()
        {
            losTracker.origin = transform.position;
            losTracker.Step();
        }

        /// <summary>
        /// Goes through every live body and skips those with no team component, those on the player
        /// team and those the tracker cannot see. Each remaining body gets a tracer effect, damage
        /// on the server and a payment to the holder's master.
        /// </summary>
        public void Proc(int stack)
        {
            var bodies = CharacterBody.readOnlyInstancesList;
            var flashed = false;
            // Computed once per Proc and scaled by the run's difficulty, so the payout grows as
            // the run goes on. With stack 2, the base before scaling is 2.
            var moneyGain = (uint) Run.instance.GetDifficultyScaledCost(stack);

            for (int i = 0; i < bodies.Count; i++)
            {
                var victimBody = bodies[i];

                if (!victimBody.teamComponent)
                {
                    continue;
                }

                if (victimBody.teamComponent.teamIndex == TeamIndex.Player)
                {
                    continue;
                }

                if (!losTracker.CheckBodyHasLos(victimBody))
                {
                    continue;
                }
                
                // Records that at least one body was struck, so the sound below plays once per
                // Proc rather than once per target.
                flashed = true;
                
                EffectManager.SpawnEffect(QualaRen.VFX.BoxOfLight.laserTracer, new EffectData
                {
                    start = body.corePosition,
                    origin = victimBody.corePosition,
                }, true);
                
                if (NetworkServer.active)
                {
                    // Deals three times the holder's current damage stat, with a one-second stun
                    // and a low 0.2 proc coefficient. A holder with 12 damage deals 36 before
                    // crit.
                    var damageInfo = new DamageInfo
                    {
                        attacker = body.gameObject,
                        inflictor = body.gameObject,
                        crit = body.RollCrit(),
                        damage = body.damage * 3f,
                        damageColorIndex = DamageColorIndex.Item,
                        damageType = DamageType.Stun1s,
                        force = Vector3.zero,
                        position = victimBody.corePosition,
                        procCoefficient = 0.2f,
                    };
                    
                    victimBody.healthComponent?.TakeDamage(damageInfo);
                }

                // Paid once for each body struck, so flashing three enemies pays three times the
                // scaled amount.
                master.GiveMoney(moneyGain);
            }

            if (flashed)
            {
                Util.PlaySound("Play_commando_M2_grenade_explo", body.gameObject);
            }
        }

        /// <summary>
        /// Disabling the tracker before Dispose and then clearing the field ends its work together
        /// with this component.
        /// </summary>
        public void OnDestroy()
        {
            losTracker.enabled = false;
            losTracker.Dispose();
            losTracker = null;
        }
    }
}
