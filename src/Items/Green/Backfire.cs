/*
 * Implements a green item that turns enemy attacks against them: while any player holds it, each
 * skill a non-player body activates on the server adds a stack of the Hex debuff to that body.
 * When a hexed body takes damage from an attacker and has at least 3 Hex, a coroutine on that body
 * fires homing micro-missiles at its opposing team, and all its Hex is cleared. The team's item
 * total is kept in a static count, refreshed on player inventory changes and read by both hooks.
 * An IL hook swaps a constant in micro-missile startup, but only for the orbs this item creates,
 * which it recognises by team and scale.
 */
using BepInEx.Configuration;
using QualaRen;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using R2API;
using RoR2;
using RoR2.Orbs;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace QualaRen.Items.Green
{
    public class Backfire : ItemBase<Backfire>
    {
        /// <summary>
        /// Stacking, visible debuff created in Hooks. Both the skill hook and the damage hook pass
        /// this definition to buff calls, so it must exist before they are subscribed.
        /// </summary>
        public static BuffDef hex;
        /// <summary>
        /// Total item count across the player team, shared by all handlers. Zero turns the skill
        /// hook off; otherwise it multiplies the missiles fired for each 3 Hex.
        /// </summary>
        public static int playerItemCount;

        public override string ItemName => "Backfire";
        public override string ConfigName => "Backfire";
        public override string ItemLangTokenName => "BACKFIRE";
        public override string ItemPickupDesc => "Aggressive enemies afflict themselves with Hex, which fires missiles upon taking damage.";
        public override string ItemFullDescription => "Every time an enemy attacks, it afflicts itself with <style=cIsDamage>Hex</style>. Damaging an enemy with <style=cIsDamage>Hex</style> shoots <style=cIsDamage>1</style> <style=cStack>(+1 per stack)</style> <style=cIsDamage>missile</style> for every <style=cIsDamage>3 Hex</style>, dealing <style=cIsDamage>150%</style> of its base damage, and removing <style=cIsDamage>all Hex</style>.";
        public override string ItemLore => "";

        public override ItemTier Tier => ItemTier.Tier2;
        public override GameObject ItemModel => null;
        public override Sprite ItemIcon => null;

        public override bool AIBlacklisted => true; // I just didn't want to have to figure out how to make the AI work properly.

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
            hex = ScriptableObject.CreateInstance<BuffDef>();
            hex.isCooldown = false;
            hex.canStack = true;
            hex.isHidden = false;
            hex.isDebuff = true;
            hex.buffColor = new Color32(150, 67, 188, 255);
            hex.name = "Backfire Hex";
            // Borrows the icon of an existing game buff, loaded synchronously with
            // WaitForCompletion.
            hex.iconSprite = Addressables.LoadAssetAsync<BuffDef>("RoR2/Base/Bandit2/bdBanditSkull.asset").WaitForCompletion().iconSprite;
            ContentAddition.AddBuffDef(hex);

            CharacterBody.onBodyInventoryChangedGlobal += CharacterBody_onBodyInventoryChangedGlobal;
            On.RoR2.CharacterBody.OnSkillActivated += CharacterBody_OnSkillActivated;
            GlobalEventManager.onServerDamageDealt += GlobalEventManager_onServerDamageDealt;
            IL.RoR2.Orbs.MicroMissileOrb.Begin += MicroMissileOrb_Begin;
        }

        private void GlobalEventManager_onServerDamageDealt(DamageReport report)
        {
            CharacterBody attacker = report.attackerBody;
            // Damage with no attacking body stops here. The missiles are launched with a null
            // attacker, so their own hits take this exit and do not chain into more missiles.
            if (!attacker)
            {
                return;
            }
            CharacterBody victim = report.victimBody;
            if (!victim)
            {
                return;
            }

            int buffCount = victim.GetBuffCount(hex);
            // Below 3 stacks the hit does nothing and Hex keeps building.
            if (buffCount >= 3)
            {
                // Integer division drops the remainder, so 7 Hex gives 2 missiles per stack the
                // team holds and the leftover 1 is still cleared below.
                int missilesAmount = buffCount / 3 * playerItemCount;
                Util.PlaySound("Play_deathProjectile_throw", victim.gameObject);

                HurtBox victimHurtBox = victim.mainHurtBox;
                victim.StartCoroutine(FireMissiles(victim, victimHurtBox, missilesAmount));
                // Stacks are cleared at once while the missiles wait in the coroutine, so further
                // hits during the delay see 0 Hex and fire nothing until 3 new stacks build up.
                victim.SetBuffCount(hex.buffIndex, 0);
            }
        }

        /// <summary>
        /// Finds the first 55f float constant in MicroMissileOrb.Begin and steps past it so that
        /// value is on the stack. It then pushes the orb itself and lets the delegate consume both,
        /// leaving a float in place of the constant. If the pattern isn't found, Begin runs
        /// unchanged and an error is logged.
        /// </summary>
        private void MicroMissileOrb_Begin(ILContext il)
        {
            ILCursor c = new ILCursor(il);
            if (c.TryGotoNext(MoveType.Before,
            x => x.MatchLdcR4(55f)))
            {
                c.Index++;
                c.Emit(OpCodes.Ldarg_0);
                c.EmitDelegate<Func<float, MicroMissileOrb, float>>((orig, self) => {
                    // Only player-team orbs whose scale is about 5.5, as this item makes them, get
                    // the value 4; every other orb keeps the original 55.
                    if (self.teamIndex == TeamIndex.Player && AboutEqual(self.scale, 5.5f))
                    {
                        orig = 4;
                    }
                    return orig;
                });
            }
            else
            {
                Main.ModLogger.LogError("Failed to apply Backfire hook");
            }
        }

        /// <summary>
        /// True when the values differ by less than 0.02: 5.5 against 5.51 matches, 5.5 against
        /// 5.53 does not.
        /// </summary>
        public bool AboutEqual(float a, float b)
        {
            if (Mathf.Abs(a - b) < 0.02f) return true;
            return false;
        }

        private void CharacterBody_onBodyInventoryChangedGlobal(CharacterBody body)
        {
            if (!body.teamComponent)
            {
                return;
            }
            if (body.teamComponent.teamIndex != TeamIndex.Player)
            {
                return;
            }

            // Recounted on every player-team inventory change; bodies of other teams return early,
            // so they cannot reset the count. Two players holding 1 and 2 give 3, so 6 Hex fires 6
            // missiles.
            playerItemCount = Util.GetItemCountForTeam(TeamIndex.Player, instance.ItemDef.itemIndex, true, true);
        }

        private void CharacterBody_OnSkillActivated(On.RoR2.CharacterBody.orig_OnSkillActivated orig, CharacterBody self, GenericSkill skill)
        {
            orig(self, skill);

            // Hex is added only on the server and only to bodies not on the player team, one stack
            // per activated skill.
            if (playerItemCount > 0 && self.teamComponent && self.teamComponent.teamIndex != TeamIndex.Player && NetworkServer.active)
            {
                self.AddBuff(hex);
            }
        }

        /// <summary>
        /// Runs on the victim's body, so if that body is destroyed, the remaining missiles are
        /// dropped. Missile damage and crit rolls come from the victim's own stats.
        /// </summary>
        private IEnumerator FireMissiles(CharacterBody self, HurtBox hurtBox, int missileCount)
        {
            yield return new WaitForSeconds(0.2f);
            var enemyTeam = GetEnemyTeam(self);
            float damageCoefficient = 1.5f;
            float procCoefficient = 0.8f;
            // If the hurt box is gone after the delay, no missiles are fired.
            if (hurtBox)
            {
                for (int i = 0; i < missileCount; i++)
                {
                    // The team is the victim's opposing team and the scale is 5.5, which matches
                    // the check in the Begin hook, so these orbs get the swapped value.
                    MicroMissileOrb orb = new MicroMissileOrb
                    {
                        origin = hurtBox.transform.position,
                        damageValue = self.damage * damageCoefficient,
                        isCrit = self.RollCrit(),
                        teamIndex = enemyTeam,
                        attacker = null,
                        procCoefficient = procCoefficient,
                        failChance = 0f,
                        speed = 55f,
                        scale = 5.5f
                    };
                    orb.target = null; // Orb is set to null instead of having a target because we don't want them to ping-pong onto more targets depending on the displayed visual

                    OrbManager.instance.AddOrb(orb);

                    EffectManager.SimpleEffect(RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Missile/MissileTrail"), hurtBox.transform.position, Quaternion.identity, true);
                    EffectManager.SimpleEffect(RoR2.LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/TracerBrothertDeath"), hurtBox.transform.position, Quaternion.identity, true);

                    Util.PlaySound("Play_item_use_missileTower_shot", self.gameObject); // Does not seem to respect the pitch setting
                    // Spaces missiles 0.05 s apart; with 3 missiles, the third leaves 0.3 s after
                    // the hit, counting the first 0.2 s wait.
                    yield return new WaitForSeconds(0.05f);
                }
            }
            yield return null;
        }

        /// <summary>
        /// The team the given body fights: the monsters for a player, the players for anyone else.
        /// </summary>
        private TeamIndex GetEnemyTeam(CharacterBody body)
        {
            return body.teamComponent.teamIndex == TeamIndex.Player ? TeamIndex.Monster : TeamIndex.Player;
        }
    }
}
