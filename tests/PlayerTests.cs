/*
 * Tests player movement, damage, slow stacks and hazards in the Boss1 and Boss3 scenes, plus the
 * hand-stepped boss animator. The tests push sticks and wait with RunUntil for the start lock or a
 * boss state. They then compare velocities, health and heart fills against the player's own tuning
 * fields.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests : SceneTest
{
    [Fact]
    public void MovesOnlyWhenUnlockedAndDamageFillsTheHeartsAndKnocksBack()
    {
        Load("Boss1");
        var boss = (BossController)Scenes.Boss;
        Stick(1, 0, 1);
        // P2's stick is held from the start, yet after a second it still sits at its spawn point
        // because control is locked.
        EngineHost.Run(1f);
        Assert.Equal(new Vector3(4, 1, -6), P2.transform.position);
        Assert.True(RunUntil(() => Velocity(P2).z > 0, 5));
        Assert.Equal(P2.moveSpeed, Velocity(P2).z, 3);

        // Walking into the chasing boss.
        Assert.True(RunUntil(() => P2.currentHealth < 3, 3));
        Assert.Equal(2f, P2.currentHealth);
        // Losing one of three health points empties only the third heart.
        Assert.Equal(new[] { 1f, 1f, 0f }, P2.healthUI.heartIcons.Select(h => h.fillAmount));
        EngineHost.Frame();
        // A frame after the hit, knockback shows as motion along -z, and the boss has switched to
        // Returning.
        Assert.True(Velocity(P2).z < 0);
        Assert.Equal(BossController.BossState.Returning, boss.currentState);
    }

    [Fact]
    public void StackingSlowIsCappedAndWearsOff()
    {
        Load("Boss1");
        Assert.True(RunUntil(() => !P1.isControlLocked && Time.time > 1, 6));
        Stick(0, 1, 0);
        // Three more calls than maxSlowStacks check that extra stacks slow no further than the
        // cap.
        for (int i = 0; i < P1.maxSlowStacks + 3; i++) P1.ApplyStackingSlow();
        EngineHost.Frame();
        Assert.Equal(P1.moveSpeed * (1 - P1.maxSlowStacks * P1.slowPerStack), Velocity(P1).x, 3);
        // After slowDuration with no new stacks, full speed is back.
        EngineHost.Run(P1.slowDuration);
        Assert.Equal(P1.moveSpeed, Velocity(P1).x, 3);
    }

    [Fact]
    public void TrapKillsOnEntryAndALaserTicksWhileAPlayerStaysInIt()
    {
        Load("Boss1");
        Assert.True(RunUntil(() => !P1.isControlLocked && Time.time > 1, 6));
        Stick(0, -1, 0);
        EngineHost.Run(1f);
        Stick(0, 0, -1);
        var player = P1;
        // Walking left for a second and then down puts P1 on the trap. Health is still 3, so the
        // trap removes the player without dealing damage.
        Assert.True(RunUntil(() => player == null, 1));
        Assert.Contains("Player terkena Instant Kill!", log);
        Assert.Equal(3f, player.currentHealth);

        // One minion, so one laser, with player 1 standing between the ring and the boss.
        Load("Boss3");
        var boss = (Boss3Controller)Scenes.Boss;
        boss.maxMinions = 1;
        // With 20 health, repeated 0.5 ticks cannot kill P1 before the laser sequence ends.
        P1.maxHealth = 20f;
        Assert.True(RunUntil(() => boss.currentState == Boss3Controller.Boss3State.Phase2_LaserSequence, 30));
        Vector3 way = new Vector3(0, 1, 0) - P1.transform.position;
        Stick(0, way.normalized.x, way.normalized.z);
        // Travel time is distance over moveSpeed, so P1 stops at about (0, 1, 0).
        EngineHost.Run(way.magnitude / P1.moveSpeed);
        Stick(0, 0, 0);
        var ticks = new List<float>();
        float health = P1.currentHealth;
        while (boss.currentState == Boss3Controller.Boss3State.Phase2_LaserSequence)
        {
            EngineHost.Frame();
            if (P1.currentHealth == health) continue;
            Assert.Equal(0.5f, health - P1.currentHealth);
            ticks.Add(Time.time);
            health = P1.currentHealth;
        }
        Assert.True(ticks.Count >= 2);
        // Consecutive ticks must be at least 0.5 s apart, with 1e-4 slack for float time.
        Assert.All(ticks.Zip(ticks.Skip(1)), t => Assert.True(t.Second - t.First >= 0.5f - 1e-4f));
    }

    [Fact]
    public void TheAnimatorIsSteppedByHandAtItsOwnRate()
    {
        Load("Boss1");
        var animator = Scenes.Boss.GetComponentInChildren<Animator>();
        var choppy = Scenes.Boss.GetComponentInChildren<ChoppyAnimation>();
        EngineHost.Run(0.5f);
        Assert.False(animator.enabled);
        int steps = 0;
        float last = animator.stateTime;
        // 120 frames at the 60 per second that RunUntil assumes make two seconds. That should give
        // between 80% and 100% of animationFPS * 2 steps, each advancing stateTime by at least one
        // animation frame.
        for (int i = 0; i < 120; i++)
        {
            EngineHost.Frame();
            if (animator.stateTime == last) continue;
            Assert.True(animator.stateTime - last >= 1f / choppy.animationFPS - 1e-4f);
            last = animator.stateTime;
            steps++;
        }
        Assert.InRange(steps, choppy.animationFPS * 2 * 0.8f, choppy.animationFPS * 2);
        Assert.InRange(Time.time - animator.stateTime, 0f, 1f / choppy.animationFPS + 0.02f);
    }
}
