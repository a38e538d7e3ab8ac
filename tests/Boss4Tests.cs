/*
 * Drives the Boss4 scene through its countdown and its attack phases. The seed given to Load fixes
 * which attack comes first. Each test steers pad sticks, steps frames through EngineHost and reads
 * the boss's public fields, Rigidbody velocities and tagged objects to check timing, speeds and
 * bullet directions.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Phase = Boss4Controller.BossPhase;

public class Boss4Tests : SceneTest
{
    Boss4Controller Boss => (Boss4Controller)Scenes.Boss;

    [Fact]
    public void CountsDownThenChasesAndATouchKillsTwoSecondsLater()
    {
        // Seed 0 makes the first attack a chase.
        Load("Boss4", seed: 0);
        var text = Boss.countdownTexts[0];
        // The stick is held during the countdown to show that input is ignored: P1 stays at the
        // spawn point and locked until START! appears.
        Stick(0, 1, 0);
        EngineHost.Frame();
        Assert.Equal("3", text.text);
        EngineHost.Run(1.1f);
        Assert.Equal("2", text.text);
        Assert.True(P1.isControlLocked);
        Assert.Equal(new Vector3(-4, 1, -6), P1.transform.position);
        Assert.True(RunUntil(() => text.text == "START!", 2.1f));
        EngineHost.Frame();
        Assert.False(P1.isControlLocked);
        Assert.True(Velocity(P1).x > 0);
        Stick(0, 0, 0);
        Assert.True(RunUntil(() => text.text == "", 1.1f));

        Assert.True(RunUntil(() => Boss.currentPhase == Phase.Chase, 1.1f));
        var target = P1;
        // target keeps this reference so the same object is checked later. An upward speed above
        // 10 marks the touch, and health still at 3 shows the touch itself deals no damage.
        Assert.True(RunUntil(() => Velocity(target).y > 10f, 5));
        Assert.Equal(3f, target.currentHealth);
        // Alive after 1.9 s and gone after 2.1 s brackets the kill delay at two seconds.
        EngineHost.Run(1.9f);
        Assert.True(target != null);
        EngineHost.Run(0.2f);
        Assert.True(target == null);
        Assert.DoesNotContain(Tagged("Player"), p => p == target.gameObject);
    }

    [Fact]
    public void SniperSlowsThePlayersWithFastShotsUntilItsPhaseEnds()
    {
        // Seed 3 makes the attacks Sniper, then Chase.
        Load("Boss4", seed: 3);
        Assert.True(RunUntil(() => Tagged("Bullet").Any(), 7));
        Assert.Equal(Boss.sniperBulletSpeed, Velocity(Tagged("Bullet")[0].transform).magnitude, 2);
        Stick(0, -1, 0);
        EngineHost.Frame();
        // Pushing left gives a negative x, scaled by sniperSlowMultiplier and compared to 3
        // decimal places.
        Assert.Equal(-P1.moveSpeed * P1.sniperSlowMultiplier, Velocity(P1).x, 3);
        Stick(0, 0, 0);
        Assert.True(RunUntil(() => Boss.currentPhase == Phase.Chase, 12));
        Stick(0, 1, 0);
        EngineHost.Frame();
        Assert.Equal(P1.moveSpeed, Velocity(P1).x, 3);
    }

    [Fact]
    public void BulletStormSpraysFromEveryStormPointWhileTurning()
    {
        // Seed 5 makes the first attack a bullet storm.
        Load("Boss4", seed: 5);
        Assert.True(RunUntil(() => Boss.currentPhase == Phase.BulletStorm, 7));
        float yaw = Boss.transform.eulerAngles.y;
        EngineHost.Run(0.5f);
        Assert.NotEqual(yaw, Boss.transform.eulerAngles.y);
        var fresh = Tagged("Bullet").Where(b => Velocity(b.transform) != Vector3.zero).ToList();
        foreach (Transform point in Boss.stormFirePoints)
        {
            // A dot above 0.99 means the bullet flies within about 8 degrees of straight away from
            // the point. The distance bound keeps it within half a second of travel, so every
            // storm point must have fired recently.
            Assert.Contains(fresh, b => Vector3.Dot(Velocity(b.transform).normalized, (b.transform.position - point.position).normalized) > 0.99f
                && Vector3.Distance(b.transform.position, point.position) < Boss.stormBulletSpeed * 0.5f);
        }
        Assert.All(fresh, b => Assert.Equal(Boss.stormBulletSpeed, Velocity(b.transform).magnitude, 2));
    }
}
