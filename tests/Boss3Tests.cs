/*
 * Runs the third boss scene through its minion orbit, laser and kamikaze phases and the respawn.
 * It checks that touching the boss costs two health and pushes the player back. It also checks
 * that lost minions are refilled and that every orbiting minion fires at once at a close player.
 * Minions are found by their tag, and Ring, their mean distance from the boss, measures the orbit
 * radius of each phase.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using State = Boss3Controller.Boss3State;

public class Boss3Tests : SceneTest
{
    Boss3Controller Boss => (Boss3Controller)Scenes.Boss;

    static MinionController[] Minions => Tagged("Minion").Select(m => m.GetComponent<MinionController>()).ToArray();

    float Ring => Minions.Average(m => Vector3.Distance(m.transform.position, Boss.transform.position));

    [Fact]
    public void MinionsOrbitFireLasersRushAndTheBossRespawns()
    {
        Load("Boss3");
        // Both maxima are raised to 50 before the fight. By the laser phase, the two current
        // healths must then sum below 100.
        foreach (var p in Scenes.Players) p.maxHealth = 50f;
        Assert.True(RunUntil(() => Boss.currentState == State.Phase1_MinionOrbit, 6));
        Assert.Equal("FIGHT!", Boss.countdownTexts[0].text);
        // The first minion appears within 2.1 s, and no second one appears in the following
        // second.
        Assert.True(RunUntil(() => Minions.Length == 1, 2.1f));
        EngineHost.Run(1f);
        Assert.Single(Minions);
        Assert.True(RunUntil(() => Minions.Length == Boss.maxMinions, 8));
        EngineHost.Run(1f);
        // After a further second of orbit, Ring must match phase1Radius to one decimal.
        Assert.Equal(Boss.phase1Radius, Ring, 1);
        // The name Rocket is matched as it stands, because in this stub an instantiated copy keeps
        // its prefab's name.
        Assert.True(RunUntil(() => Tagged("Bullet").Any(b => b.name == "Rocket"), 2));

        Assert.True(RunUntil(() => Boss.currentState == State.Phase2_LaserSequence, 12));
        Assert.True(P1.currentHealth + P2.currentHealth < 100f);
        EngineHost.Run(2.5f);
        Assert.Equal(Boss.phase2Radius, Ring, 1);
        Assert.Equal(3, Minions.Count(m => m.laserObject.activeSelf));

        Assert.True(RunUntil(() => Boss.currentState == State.Phase3_Kamikaze, 10));
        Assert.False(Boss.bossMesh.enabled);
        // Phase 3 adds three minions to the full ring, and every minion switches to Kamikaze.
        Assert.Equal(Boss.maxMinions + 3, Minions.Length);
        Assert.All(Minions, m => Assert.Equal(MinionController.MinionState.Kamikaze, m.currentState));
        // Every ram costs the player it hits one heart.
        var steps = HealthSteps(P1, 2).Concat(HealthSteps(P2, 1)).ToList();
        Assert.NotEmpty(steps);
        // Each recorded health step must be a whole number.
        Assert.All(steps, s => Assert.Equal(System.Math.Round(s), s));

        Assert.True(RunUntil(() => Boss.currentState == State.Respawing, 8));
        Assert.True(RunUntil(() => Boss.currentState == State.Phase1_MinionOrbit, 2.1f));
        Assert.True(Boss.bossMesh.enabled);
    }

    [Fact]
    public void TouchingTheBossCostsTwoAndPushesBack()
    {
        Load("Boss3");
        Assert.True(RunUntil(() => Boss.currentState == State.Phase1_MinionOrbit, 6));
        Vector3 toBoss = (Boss.transform.position - P1.transform.position).normalized;
        Stick(0, toBoss.x, toBoss.z);
        Assert.True(RunUntil(() => P1.currentHealth < 3, 2));
        // Health drops from 3 to exactly 1, and P1's velocity then points away from the boss.
        Assert.Equal(1f, P1.currentHealth);
        Assert.True(Vector3.Dot(Velocity(P1), toBoss) < 0);
    }

    [Fact]
    public void LostMinionsAreRefilledAndAClosePlayerDrawsPanicFire()
    {
        Load("Boss3");
        P1.maxHealth = 50f;
        Assert.True(RunUntil(() => Minions.Length == Boss.maxMinions, 20));
        EngineHost.Run(Boss.initialSpawnInterval);
        Object.Destroy(Minions[0].gameObject);
        EngineHost.Frame();
        // One frame after the destroy, the count is already one short.
        Assert.Equal(Boss.maxMinions - 1, Minions.Length);
        Assert.True(RunUntil(() => Minions.Length == Boss.maxMinions, Boss.refillSpawnInterval + 0.1f));

        // Every orbiting minion fires at once when a player comes within proximityRange.
        EngineHost.Run(1f);
        Vector3 toBoss = (Boss.transform.position - P1.transform.position).normalized;
        Stick(0, toBoss.x, toBoss.z);
        var seen = Tagged("Bullet").ToHashSet();
        int most = 0;
        // Over 90 frames, most records the largest number of bullets that appear new in a single
        // frame. It must equal maxMinions, so all minions fired together.
        for (int i = 0; i < 90; i++)
        {
            EngineHost.Frame();
            var fresh = Tagged("Bullet").Where(b => !seen.Contains(b)).ToList();
            most = System.Math.Max(most, fresh.Count);
            seen.UnionWith(fresh);
        }
        Assert.Equal(Boss.maxMinions, most);
    }
}
