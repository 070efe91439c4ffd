/*
 * Checks five body items through the game host: Biotic Adapter, Leaf Blade, Cybernetic Eye,
 * Self-Destruction Device and Party Invitation. Each test starts a run and spawns bodies at x or z
 * offsets that put them inside or outside an item's reach. It then steps engine time and reads the
 * buffs, hit reports, deaths and live effect clones that Play collects. Pairs of step sizes fall
 * on either side of the moment an effect is expected, so a change to an item's timing fails on one
 * side or the other.
 */
using System.Linq;
using QualaRen.Items.Green;
using QualaRen.Items.Red;
using QualaRen.Items.White;
using RoR2;
using UnityEngine;
using Xunit;

namespace QualaRen.Tests
{
    [Collection("Game")]
    public class BodyItemTests
    {
        public BodyItemTests(GameFixture game)
        {
        }

        [Fact]
        public void BioticAdapterTurnsStoredHealingIntoAFadingSpeedBurst()
        {
            Play.NewRun();
            var player = Play.Player(Play.Def<BioticAdapter>());
            // The player is hurt first so that the heals have missing health to fill.
            GameHost.Damage(player, null, 50);
            GameHost.Heal(player, 1);
            // With one stack, a single point of healing leaves nothing stored.
            Assert.Equal(0, player.GetComponent<BioticAdapterController>().healingStored);
            GameHost.Heal(player, 5);
            Assert.Equal(0, player.GetBuffCount(BioticAdapter.speedBuff));
            GameHost.Heal(player, 5);
            // The next ten points fill the burst: five speed stacks, giving 2.5 times the base
            // move speed and one activation effect.
            Assert.Equal(5, player.GetBuffCount(BioticAdapter.speedBuff));
            Assert.Equal(2.5f * player.baseMoveSpeed, player.moveSpeed, 3);
            Assert.Single(Play.Live<EffectComponent>("MoveSpeedOnKillActivate"));
            EngineHost.Step(0.5f);
            // The burst fades: two stacks are gone after 0.5 s, and speed is back to base after 1
            // s.
            Assert.Equal(3, player.GetBuffCount(BioticAdapter.speedBuff));
            EngineHost.Step(0.5f);
            Assert.Equal(player.baseMoveSpeed, player.moveSpeed, 3);

            var three = Play.Player(Play.Def<BioticAdapter>(), 3);
            GameHost.Damage(three, null, 50);
            GameHost.Heal(three, 1);
            // With three stacks, five points already give the full five buff stacks and leave 2
            // stored. The burst also fades more slowly: one stack is left at 1.9 s and none at
            // 2.02 s.
            GameHost.Heal(three, 4);
            Assert.Equal(5, three.GetBuffCount(BioticAdapter.speedBuff));
            Assert.Equal(2, three.GetComponent<BioticAdapterController>().healingStored, 3);
            EngineHost.Step(1.9f);
            Assert.Equal(1, three.GetBuffCount(BioticAdapter.speedBuff));
            EngineHost.Step(0.12f);
            Assert.Equal(0, three.GetBuffCount(BioticAdapter.speedBuff));
        }

        [Fact]
        public void LeafBladeSlashesMonstersInItsBoxAndSparesThemForFiveSeconds()
        {
            Play.NewRun();
            // Two stacks; the player is hurt by 50 so that the health check after the slash has
            // room to move.
            var player = Play.Player(Play.Def<LeafBlade>(), 2);
            GameHost.Damage(player, null, 50);
            var near = Play.Monster(3);
            var far = Play.Monster(10);
            // Four units straight above the player: outside the blade's box while the aim is left
            // as it is, inside once the aim points up.
            var above = GameHost.SpawnBody(TeamIndex.Monster, new Vector3(0, 4, 0));
            EngineHost.Step(0.24f);
            Assert.Empty(Play.HitsOn(above));
            // Only the monster three units ahead is cut, for four times the player's damage; the
            // one ten units away is out of reach.
            Assert.Equal(new[] { 4 * player.damage }, Play.HitsOn(near).Select(hit => hit.damageDealt));
            Assert.Empty(Play.HitsOn(far));
            // The test expects the player's health to be 55 once the slash has landed.
            Assert.Equal(55, player.healthComponent.health, 3);
            Assert.True(near.HasBuff(LeafBlade.cooldownBuff));
            player.inputBank.aimDirection = Vector3.up;
            EngineHost.Step(0.2f);
            Assert.Single(Play.HitsOn(above));
            // The cooldown buff spares the near monster for five seconds: 4.5 more seconds bring
            // no new hit, and 0.5 after that brings the second.
            EngineHost.Step(4.5f);
            Assert.Single(Play.HitsOn(near));
            EngineHost.Step(0.5f);
            Assert.Equal(2, Play.HitsOn(near).Length);
        }

        [Fact]
        public void CyberneticEyeRollsEachMonsterAndLasersTheHits()
        {
            Play.NewRun();
            var player = Play.Player(Play.Def<CyberneticEye>(), 2);
            var missed = Play.Monster(10);
            var hit = Play.Monster(-10);
            // The chances are set by hand so the rolls are fixed: one monster misses and the other
            // is hit.
            missed.GetComponent<CyberneticEyeEnemyController>().chance = 0;
            hit.GetComponent<CyberneticEyeEnemyController>().chance = 100;
            // Nothing changes before about 2.5 s. By 2.54 s the missed monster's chance has gone
            // from 0 to 1, so a miss raises it.
            EngineHost.Step(2.4f);
            Assert.Equal(0, missed.GetComponent<CyberneticEyeEnemyController>().chance);
            EngineHost.Step(0.14f);
            Assert.Equal(1, missed.GetComponent<CyberneticEyeEnemyController>().chance);
            // The tracer runs from the player's core to the hit monster's core. The damage, fifty
            // times the player's, lands 0.2 s later, and the missed monster takes none.
            var tracer = Assert.Single(Play.Live<EffectComponent>("Cybernetic Eye Tracer"));
            Assert.Equal(player.corePosition, tracer.effectData.start);
            Assert.Equal(hit.corePosition, tracer.effectData.origin);
            Assert.Empty(Play.HitsOn(hit));
            EngineHost.Step(0.2f);
            Assert.Equal(new[] { 50 * player.damage }, Play.HitsOn(hit).Select(report => report.damageDealt));
            Assert.Empty(Play.HitsOn(missed));
        }

        [Fact]
        public void SelfDestructionDeviceExplodesMonstersLeftUnderAThird()
        {
            Play.NewRun();
            var player = Play.Player();
            var monster = Play.Monster(10);
            var neighbour = Play.Monster(20);
            var spared = Play.Monster(-40);
            GameHost.GiveItem(player, Play.Def<SelfDestructionDevice>(), 1);
            GameHost.Damage(player, spared, 70);
            // The test expects 70 damage to leave the monster low enough to set off the device,
            // and 60 damage not to.
            GameHost.Damage(monster, player, 70);
            GameHost.Damage(spared, player, 60);
            // The blast comes between 2.9 s and 3.2 s and is credited to the player. It hits the
            // neighbour ten units away for ten times the player's damage. Spared, 50 units away,
            // takes no hit beyond its earlier one, and the player survives.
            EngineHost.Step(2.9f);
            Assert.True(monster.healthComponent.alive);
            EngineHost.Step(0.3f);
            Assert.False(monster.healthComponent.alive);
            Assert.Equal(player, Play.Deaths.Single(death => ReferenceEquals(death.victimBody, monster)).attackerBody);
            Assert.Equal(10 * player.damage, Play.HitsOn(neighbour).Single().damageDealt);
            Assert.True(spared.healthComponent.alive);
            Assert.Single(Play.HitsOn(spared));
            Assert.True(player.healthComponent.alive);
        }

        [Fact]
        public void PartyInvitationFiresFireworksWhenTenGuestsAreCounted()
        {
            Play.NewRun();
            var player = Play.Player(Play.Def<PartyInvitation>(), 2);
            // Nine guests are spawned 5 to 13 units away; the monster at 25 is out of reach and is
            // never counted.
            var guests = Enumerable.Range(0, 9).Select(i => Play.Monster(5 + i)).ToList();
            Play.Monster(25);
            // After 10.1 s the counter shows nine. The tenth guest, at 15, triggers the item
            // within 0.1 s, which clears the counter and every counted mark.
            EngineHost.Step(10.1f);
            Assert.Equal(9, player.GetBuffCount(PartyInvitation.counter));
            guests.Add(Play.Monster(15));
            EngineHost.Step(0.1f);
            Assert.Equal(0, player.GetBuffCount(PartyInvitation.counter));
            Assert.DoesNotContain(guests, guest => guest.HasBuff(PartyInvitation.counted));
            // Fireworks appear within 2.6 s: twenty with two stacks, each dealing 3.5 times the
            // player's damage.
            EngineHost.Step(2.6f);
            var fireworks = Play.Live<RoR2.Projectile.ProjectileDamage>("Party Invitation Firework");
            Assert.Equal(20, fireworks.Length);
            Assert.All(fireworks, firework => Assert.Equal(3.5f * player.damage, firework.damage));

            EngineHost.Step(7.5f);
            // A single boss, ten units along z, is enough on its own to set off another twenty
            // fireworks, for 40 live in all.
            Play.Monster(0, 10, boss: true);
            EngineHost.Step(0.1f);
            Assert.Equal(0, player.GetBuffCount(PartyInvitation.counter));
            EngineHost.Step(2.6f);
            Assert.Equal(40, Play.Live<RoR2.Projectile.ProjectileDamage>("Party Invitation Firework").Length);
        }
    }
}
