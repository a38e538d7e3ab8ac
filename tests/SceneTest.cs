/*
 * Base class for the scene tests, which share the static EngineHost and Scenes and so run one at a
 * time. Load resets the engine with a seed, sends its output to log and loads a scene. The helpers
 * step frames, set pad sticks and read players, velocities and tagged objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts a scene the way the example does and runs its frames.</summary>
public abstract class SceneTest
{
    protected readonly List<string> log = new List<string>();

    protected void Load(string scene, int seed = 0)
    {
        EngineHost.Reset(seed);
        EngineHost.Output = log.Add;
        Scenes.Register();
        EngineHost.LoadScene(scene);
    }

    // Runs frames until the condition holds; false when it never did within the limit.
    protected static bool RunUntil(Func<bool> done, float seconds)
    {
        // Frames are counted at 60 per second, so 1.1 s allows up to 66 frames. The final check
        // reports whether the condition held when the loop stopped.
        for (int i = 0; i < seconds * 60 && !done(); i++) EngineHost.Frame();
        return done();
    }

    protected static PlayerMovements P1 => Scenes.Players[0];
    protected static PlayerMovements P2 => Scenes.Players[1];

    protected static void Stick(int pad, float x, float y)
    {
        Scenes.Pads[pad].leftStick.Set(new Vector2(x, y));
    }

    protected static Vector3 Velocity(Component c)
    {
        return c.GetComponent<Rigidbody>().linearVelocity;
    }

    protected static GameObject[] Tagged(string tag)
    {
        return GameObject.FindGameObjectsWithTag(tag);
    }

    protected static List<float> HealthSteps(PlayerMovements p, float seconds)
    {
        var steps = new List<float>();
        float last = p.currentHealth;
        for (int i = 0; i < seconds * 60; i++)
        {
            EngineHost.Frame();
            // Each entry is the health lost on one frame.
            if (p.currentHealth != last) steps.Add(last - p.currentHealth);
            last = p.currentHealth;
        }
        return steps;
    }
}
