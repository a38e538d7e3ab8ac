/*
 * Runs the second boss scene through its aim, spin, burrow, jump and recovery phases. It fires the
 * boss's own bullet prefab by hand to test hits, shield reflection, wall bounces and the slow on
 * hit. It also times how soon a burrow ends under still and moving targets. Each phase is awaited
 * with RunUntil and a limit in seconds, so those limits also bound the phase lengths.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using State = Boss2Controller.Boss2State;

public class Boss2Tests : SceneTest
{
    Boss2Controller Boss => (Boss2Controller)Scenes.Boss;

    [Fact]
    public void AimsSpinsBurrowsJumpsAndRecovers()
    {
        Load("Boss2");
        Vector3 start = Boss.transform.position;
        Assert.True(RunUntil(() => Boss.currentState == State.RandomFire, 6));
        Assert.Equal("FIGHT!", Boss.countdownTexts[0].text);
        EngineHost.Run(0.1f);
        // The expected target is the player nearer the boss's starting spot, and a tie picks P1.
        var target = Vector3.Distance(P1.transform.position, start) <= Vector3.Distance(P2.transform.position, start) ? P1 : P2;
        Vector3 aim = target.transform.position - Boss.transform.position;
        aim.y = 0;
        // Dot products above 0.99 and 0.98 allow about 8 and 11.5 degrees between the boss's
        // facing, the first bullet's path and the flat aim line.
        Assert.True(Vector3.Dot(Boss.transform.forward, aim.normalized) > 0.99f);
        Assert.True(Vector3.Dot(Velocity(Tagged("Bullet")[0].transform).normalized, aim.normalized) > 0.98f);

        Assert.True(RunUntil(() => Boss.currentState == State.PlusSpin, 11));
        float yaw = Boss.transform.eulerAngles.y;
        var fired = new HashSet<Transform>();
        // Over 60 frames, a spin fire point counts once any bullet sits within 0.01 of it, so all
        // four points must have fired.
        for (int i = 0; i < 60; i++)
        {
            EngineHost.Frame();
            fired.UnionWith(Boss.spinFirePoints.Where(fp => Tagged("Bullet").Any(b => Vector3.Distance(b.transform.position, fp.position) < 0.01f)));
        }
        Assert.Equal(4, fired.Count);
        Assert.NotEqual(yaw, Boss.transform.eulerAngles.y);

        Assert.True(RunUntil(() => Boss.currentState == State.Burrowing, 9));
        EngineHost.Run(1f);
        Assert.True(Boss.transform.position.y < 0);
        Assert.True(Boss.burrowIndicator.activeSelf);
        Assert.Equal(Boss.transform.position.x, Boss.burrowIndicator.transform.position.x, 3);

        Assert.True(RunUntil(() => Boss.currentState == State.AttackUp, 5));
        Assert.False(Boss.burrowIndicator.activeSelf);
        var health = Scenes.Players.Where(p => p != null).ToDictionary(p => p, p => p.currentHealth);
        // Within a second some live player must be thrown upward faster than 3, and exactly one
        // player must have lost at least jumpDamage.
        Assert.True(RunUntil(() => health.Keys.Any(p => Velocity(p).y > 3), 1));
        Assert.Single(health.Keys, p => p.currentHealth <= health[p] - Boss.jumpDamage);

        Assert.True(RunUntil(() => Boss.currentState == State.Recovery, 12));
        Assert.True(RunUntil(() => Boss.currentState == State.RandomFire, 5));
        Assert.Equal(start, Boss.transform.position);

        // After the burrow the boss body still passes through players without pushing them.
        Vector3 inside = start + new Vector3(0.3f, 0, 0);
        P1.transform.position = inside;
        EngineHost.Frame();
        // Placed 0.3 inside the boss, P1 keeps its x to two decimals after a frame, so no push-out
        // moved it.
        Assert.Equal(inside.x, P1.transform.position.x, 2);
    }

    GameObject Fire(Vector3 position, float yaw)
    {
        // Instantiates the boss's bullet prefab at a yaw in degrees about the vertical, so 180
        // heads towards −z and −90 towards −x.
        return Object.Instantiate(Boss.bulletPrefab, position, Quaternion.Euler(0, yaw, 0));
    }

    [Fact]
    public void BulletsHurtPlainPlayersAndReflectOffShieldsThenOffWalls()
    {
        // During the countdown the players stand still and the boss does not fire.
        Load("Boss2");
        EngineHost.Frame();
        GameObject atShield = Fire(new Vector3(-4, 1, 0), -90);
        GameObject atShielded = Fire(P2.transform.position + new Vector3(0, 0, 3), 180);
        GameObject atPlayer = Fire(P1.transform.position + new Vector3(0, 0, 3), 180);
        EngineHost.Run(0.5f);
        // The shot towards −x comes back along +x, and the one at P2 comes back along +z while P2
        // keeps full health. The one at P1 costs it 0.5 and is destroyed.
        Assert.True(Velocity(atShield.transform).x > 0);
        Assert.True(Velocity(atShielded.transform).z > 0);
        Assert.Equal(3f, P2.currentHealth);
        Assert.Equal(2.5f, P1.currentHealth);
        Assert.True(atPlayer == null);

        // Off the far walls and back; a reflected bullet passes an unshielded player unharmed.
        P2.isShieldActive = false;
        EngineHost.Run(1.6f);
        Assert.True(Velocity(atShield.transform).x < 0);
        Assert.True(Velocity(atShielded.transform).z < 0);
        // The shot that bounced off the far wall back towards P2 passes P2's spot and ends beyond
        // z −5, and P2 still has 3.
        EngineHost.Run(0.8f);
        Assert.True(atShielded != null);
        Assert.True(atShielded.transform.position.z < -5f);
        Assert.Equal(3f, P2.currentHealth);

        // A hit also slows the player it hurts.
        Assert.True(RunUntil(() => Boss.currentState == State.RandomFire, 3));
        Stick(0, -1, 0);
        float health = P1.currentHealth;
        Fire(P1.transform.position + new Vector3(0, 0, 1.5f), 180);
        Assert.True(RunUntil(() => P1.currentHealth < health, 0.5f));
        EngineHost.Frame();
        // While P1 holds −x, its speed one frame after the hit must lie between 0.1 and moveSpeed
        // − 0.1, so it is slowed but not stopped.
        Assert.InRange(-Velocity(P1).x, 0.1f, P1.moveSpeed - 0.1f);
    }

    [Fact]
    public void JumpsEarlyUnderAStillTargetButWaitsWhileItMoves()
    {
        Load("Boss2");
        Assert.True(RunUntil(() => Boss.currentState == State.Burrowing, 30));
        // With both players standing still, the burrow ends within 2.5 seconds.
        Assert.True(RunUntil(() => Boss.currentState == State.AttackUp, 2.5f));

        Load("Boss2");
        Assert.True(RunUntil(() => Boss.currentState == State.Burrowing, 30));
        int frames = 0;
        for (; Boss.currentState == State.Burrowing && frames < 400; frames++)
        {
            // frames / 20 % 2 flips the direction every 20 frames, so frames 0 to 19 go +x and
            // frames 20 to 39 go −x.
            float x = frames / 20 % 2 == 0 ? 1 : -1;
            Stick(0, x, 0);
            Stick(1, x, 0);
            EngineHost.Frame();
        }
        // Frames are counted as sixtieths of a second. A target kept moving holds the boss
        // underground for burrowDuration, give or take 0.1 s.
        Assert.InRange(frames / 60f, Boss.burrowDuration - 0.1f, Boss.burrowDuration + 0.1f);
    }
}
