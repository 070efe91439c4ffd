/*
 * Drives the holder's fireworks attack. After a 10 s cooldown, it scans every 0.05 s for enemies
 * within 20 units that have not yet been counted. Each new one adds 1, or 10 for a boss, and on
 * the server gets a counted buff while the holder gains a counter buff. When the tally reaches 10,
 * it resets the tally and buffs, restarts the cooldown and fires 10 fireworks per stack from
 * around the holder. A range indicator is shown while the holder is counting.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RoR2;
using R2API;
using static UnityEngine.ParticleSystem;
using System.Runtime.CompilerServices;
using RoR2.Orbs;
using System.Collections;
using static RoR2.CharacterModel;
using UnityEngine.Networking;


namespace QualaRen.Items.White
{
    public class PartyInvitationController : CharacterBody.ItemBehavior
    {
        private void Start()
        {
            // The owner's team is read once, so a later team change on the body is not reflected
            // in the scan.
            ownerIndex = body.teamComponent.teamIndex;
            enableRadiusIndicator = true;
            if (stack>0) { fireworksCount = stack; }
            else fireworksCount = 0;
        }

        public float cooldownCountDown = 10f;
        public float refreshInterval = 0.05f;
        public float refreshTimer;
        public float fireInterval = 0.1f;
        /// <summary>
        /// The square of distance (20 units), so the range check can compare squared magnitudes.
        /// </summary>
        public float radiusSquared = 400;
        public float distance = 20;
        public int count = 0;
        public int fireworksCount;

        public TeamIndex ownerIndex;
        public GameObject radiusIndicator;

        private void FixedUpdate()
        {
            cooldownCountDown -= Time.fixedDeltaTime;
            if (cooldownCountDown <= 0f)
            {
                enableRadiusIndicator = true;
                refreshTimer += Time.fixedDeltaTime;
                if (refreshTimer >= refreshInterval)
                {
                    // Neutral and the owner's own team are skipped, so every other team is treated
                    // as enemies.
                    for (TeamIndex team = TeamIndex.Neutral; team < TeamIndex.Count; team++)
                    {
                        if (team == ownerIndex || team <= TeamIndex.Neutral) continue;
                        for (int i = 0; i < TeamComponent.GetTeamMembers(team).Count; i++)
                        {
                            Vector3 enemyPos = TeamComponent.GetTeamMembers(team)[i].transform.position;
                            Vector3 ownerPos = this.body.corePosition;
                            var currentEnemy = TeamComponent.GetTeamMembers(team)[i].body;
                            var ownerBody = this.body;

                            // The counted buff keeps an enemy from adding to the tally again until
                            // Fire clears it.
                            if ((enemyPos - ownerPos).sqrMagnitude <= radiusSquared && !currentEnemy.HasBuff(PartyInvitation.counted))
                            {
                                // A single boss fills the tally by itself.
                                count += currentEnemy.isBoss ? 10 : 1;
                                Util.PlaySound("Play_engi_M1_chargeStock", this.gameObject);

                                if (NetworkServer.active)
                                { 
                                    currentEnemy.AddBuff(PartyInvitation.counted); 
                                    ownerBody.AddBuff(PartyInvitation.counter);
                                }
                                
                            }
                        }
                    }
                    // The threshold is checked only after the full scan, and the reset discards
                    // any excess. For example, a tally of 9 plus a boss becomes 19, then resets to
                    // 0.
                    if (count>=10)
                    {
                        count = 0;
                        if (NetworkServer.active)
                        {
                            body.SetBuffCount(PartyInvitation.counter.buffIndex, 0);
                        }
                        StartCoroutine(Fire(10));
                    }
                    refreshTimer = 0f;
                }
            }
        }

        /// <summary>
        /// Restarts the cooldown at once, so no counting happens while fireworks are firing. It
        /// clears one counted stack from every body, then fires after a 0.5 s pause.
        /// </summary>
        public IEnumerator Fire(int fireworkCount)
        {
            cooldownCountDown = 10f;
            for (int i = 0; i < CharacterBody.readOnlyInstancesList.Count; i++)
            {
                var reset = CharacterBody.readOnlyInstancesList[i];
                if (reset.HasBuff(PartyInvitation.counted))
                {
                    reset.RemoveBuff(PartyInvitation.counted);
                }
            }
            yield return new WaitForSeconds(0.5f);
            enableRadiusIndicator = false;
            if (body)
            {
                // Fires 10 fireworks per stack, 0.1 s apart. For example, 2 stacks give 20
                // fireworks over about 2 seconds.
                for (int i = 0; i < fireworkCount*stack; i++)
                {
                    yield return new WaitForSeconds(fireInterval);
                    Vector2 randomOffset = UnityEngine.Random.insideUnitCircle;
                    // Each firework starts within one unit of the holder horizontally and deals
                    // 3.5 times the holder's damage.
                    MissileUtils.FireMissile(
                        transform.position + new Vector3(randomOffset.x, 0, randomOffset.y),
                        this.body,
                        default,
                        null,
                        this.body.damage * 3.5f,
                        this.body.RollCrit(),
                        PartyInvitation.fireworksPrefab,
                        DamageColorIndex.Bleed,
                        false
                    );
                }
            }
            yield return null;
        }

        /// <summary>
        /// Whether the indicator is shown is judged by whether the indicator object still exists.
        /// The setter does nothing when the value is unchanged, so FixedUpdate can set it on every
        /// tick without respawning the ring.
        /// </summary>
        private bool enableRadiusIndicator
        {
            get
            {
                return this.radiusIndicator;
            }
            set
            {
                if (enableRadiusIndicator == value)
                {
                    return;
                }
                if (value)
                {
                    this.radiusIndicator = Instantiate<GameObject>(VFX.PartyInvitation.prefab, body.corePosition, Quaternion.identity);
                    // Assumes the indicator prefab has at least two children. The second one is
                    // scaled on every new ring to a diameter of twice distance, e.g. 20 gives 40.
                    var child = radiusIndicator.transform.GetChild(1);
                    child.localScale = Vector3.one * distance * 2;
                    
                    this.radiusIndicator.GetComponent<NetworkedBodyAttachment>().AttachToGameObjectAndSpawn(base.gameObject, null);
                    return;
                }
                Destroy(this.radiusIndicator);
                this.radiusIndicator = null;
            }
        }

        /// <summary>
        /// Disabling the behaviour also destroys the indicator, so it does not linger.
        /// </summary>
        private void OnDisable()
        {
            this.enableRadiusIndicator = false;
        }
    }
}
