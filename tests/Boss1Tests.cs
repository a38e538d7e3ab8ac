/*
 * Runs the first boss scene through its countdown, fire, spiral, dash and return cycle, checks
 * that a fast player can outrun the chase, and checks that a dash bounces off a wall at unchanged
 * speed. Each phase is awaited with RunUntil and a limit in seconds, so those limits also bound
 * how long each phase may last.
 */
using UnityEngine;
using Xunit;
using State = BossController.BossState;

public class Boss1Tests : SceneTest
{
    BossController Boss => (BossController)Scenes.Boss;

    [Fact]
    public void CountsDownThenFiresDashesAndReturns()
    {
        Load("Boss1");
        var text = Boss.countdownTexts[0];
        // The second player's stick is held towards −z from the start. The unchanged position
        // after one second shows that input does nothing during the countdown, and the later z
        // below −6 shows that it works after FIGHT!.
        Stick(1, 0, -1);
        EngineHost.Run(1f);
        Assert.Equal("5", text.text);
        Assert.Equal(new Vector3(4, 1, -6), P2.transform.position);

        Assert.True(RunUntil(() => Boss.currentState == State.RandomFire, 5));
        Assert.Equal("FIGHT!", text.text);
        EngineHost.Run(1f);
        Assert.True(P2.transform.position.z < -6);
        Assert.NotEmpty(Tagged("Bullet"));
        EngineHost.Run(1f);
        Assert.False(text.gameObject.activeSelf);

        Assert.True(RunUntil(() => Boss.currentState == State.SpiralFire, 15));
        Assert.True(RunUntil(() => Boss.currentState == State.PrepareDash, 15.1f));
        Assert.True(RunUntil(() => Boss.currentState == State.Dashing, 3.1f));
        // Compared to three decimal places, the dash must run at exactly dashSpeed.
        Assert.Equal(Boss.dashSpeed, Velocity(Boss).magnitude, 3);
        Assert.True(RunUntil(() => Boss.currentState == State.Returning, 10.1f));
        Assert.True(RunUntil(() => Boss.currentState == State.RandomFire, 10));
        // After Returning and a new RandomFire, the boss must stand exactly on its home spot.
        Assert.Equal(new Vector3(0, 1.1f, 6), Boss.transform.position);
    }

    [Fact]
    public void ChaseGivesUpWhenThePlayerOutrunsTheRange()
    {
        Load("Boss1");
        // At speed 20 the player leaves the chase range within a second, and P1's health must stay
        // at 3.
        P1.moveSpeed = 20f;
        Assert.True(RunUntil(() => Boss.currentState == State.RandomFire, 6));
        Stick(0, 0, 1);
        Assert.True(RunUntil(() => Boss.currentState == State.Chasing, 1));
        Stick(0, 0, -1);
        Assert.True(RunUntil(() => Boss.currentState == State.Returning, 1));
        Assert.Equal(3f, P1.currentHealth);
    }

    [Fact]
    public void DashBouncesOffAWall()
    {
        Load("Boss1", seed: 2);
        // With no players left, nothing stops the dash before it reaches a wall.
        foreach (var p in Scenes.Players) Object.Destroy(p.gameObject);
        Assert.True(RunUntil(() => Boss.currentState == State.Dashing, 40));
        Vector3 before = Velocity(Boss);
        Assert.True(RunUntil(() => Velocity(Boss) != before, 3));
        Vector3 after = Velocity(Boss);
        // One horizontal component turned round, the other kept.
        Assert.True(before.x * after.x < 0 ^ before.z * after.z < 0);
        Assert.Equal(Boss.dashSpeed, after.magnitude, 3);
        Assert.Equal(State.Dashing, Boss.currentState);
    }
}
