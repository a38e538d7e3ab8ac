/*
 * Runs one scene from the command line as a short scripted play session: the first argument names
 * the scene, the second the seconds to simulate (30 by default), and each later "TIME:WHO:WHAT"
 * token is a timed input. After the engine is reset, the scene builders are registered and the
 * scene is built, EngineHost.Run steps the frames. After every frame the due inputs are applied
 * and Watch compares what a player would see with what it last printed, printing only changes.
 * When the time runs out it prints a summary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// dotnet run --project example -- <scene> [seconds] [TIME:WHO:WHAT ...]
// Does the host's part: builds the scene, holds the gamepads, runs the frames and prints what happens.
if (args.Length == 0)
{
    Console.WriteLine("usage: <MainMenu|CharacterSelect|Boss1|Boss2|Boss3|Boss4> [seconds] [TIME:WHO:WHAT ...]");
    return 1;
}
float seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 30f;
// "1.5:p1:south" becomes (1.5, "p1", "south"), and a token with fewer than three parts throws
// here. OrderBy is stable, so inputs given for the same time keep their command-line order.
var inputs = args.Skip(2).Select(a => a.Split(':'))
    .Select(p => (time: float.Parse(p[0], CultureInfo.InvariantCulture), who: p[1], what: p[2]))
    .OrderBy(i => i.time).ToList();

// Reset clears the table of scene loaders, so it must come before Register. Register must come
// before LoadScene, which builds the scene at once.
EngineHost.Reset();
Scenes.Register();
EngineHost.LoadScene(args[0]);
var watch = new Watch();
EngineHost.Run(seconds, () =>
{
    // An input is applied after the frame whose Time.time first reaches its time, so the scripts
    // see it on the next frame. Time.time is frameCount / 60, so an input at 0.5 lands after frame
    // 30.
    while (inputs.Count > 0 && inputs[0].time <= Time.time)
    {
        Watch.Apply(inputs[0].who, inputs[0].what);
        inputs.RemoveAt(0);
    }
    watch.Check();
});
watch.Summary();
return 0;

/// <summary>Prints each change the scripts make that a player would see.</summary>
class Watch
{
    /// <summary>
    /// Keyed by owner and label, such as (a player, "P1 health"), so Note can tell a change from a
    /// repeat.
    /// </summary>
    readonly Dictionary<(object, string), string> last = new Dictionary<(object, string), string>();
    /// <summary>
    /// Holds each Animator's stateTime at the previous Check; steps counts the Checks in which that
    /// time had changed.
    /// </summary>
    readonly Dictionary<Animator, float> times = new Dictionary<Animator, float>();
    readonly Dictionary<Animator, int> steps = new Dictionary<Animator, int>();
    GameObject scene;
    readonly HashSet<PlayerMovements> gone = new HashSet<PlayerMovements>();

    public static void Apply(string who, string what)
    {
        EngineHost.Print($"input {who} {what}");
        if (who == "menu")
        {
            if (what == "play") Scenes.Menu.PlayGame();
            else Scenes.Menu.QuitGame();
            return;
        }
        var pad = Scenes.Pads[who == "p1" ? 0 : 1];
        switch (what)
        {
            case "south": pad.buttonSouth.Press(); break;
            case "east": pad.buttonEast.Press(); break;
            case "left": pad.leftStick.Set(new Vector2(-1, 0)); break;
            case "right": pad.leftStick.Set(new Vector2(1, 0)); break;
            case "up": pad.leftStick.Set(new Vector2(0, 1)); break;
            case "down": pad.leftStick.Set(new Vector2(0, -1)); break;
            default: pad.leftStick.Set(Vector2.zero); break;
        }
    }

    public void Check()
    {
        // A scene loaded at the end of this frame has not woken yet.
        GameObject first = EngineHost.sceneObjects.FirstOrDefault();
        // Only the first object's identity is compared, so after a swap one Check just records the
        // new scene and reads nothing. That includes the first Check of the run, since scene
        // starts null.
        if (!ReferenceEquals(first, scene))
        {
            scene = first;
            return;
        }
        foreach (GameObject o in EngineHost.sceneObjects.ToList())
        {
            foreach (MonoBehaviour b in o.GetComponents<MonoBehaviour>())
            {
                string state = State(b);
                if (state != null) Note(b, o.name + " " + b.GetType().Name, state);
            }
            foreach (TextMeshProUGUI t in o.GetComponents<TextMeshProUGUI>()) Note(t, o.name + " text", t.text);
            // Visibility is noted with first=false: the starting value is stored silently and only
            // later toggles print.
            if (o.transform is RectTransform || o.GetComponent<TextMeshProUGUI>() != null) Note(o, o.name + " shown", o.activeSelf.ToString(), false);
            foreach (Image i in o.GetComponents<Image>())
            {
                if (i.sprite != null) Note(i, o.name + " sprite", i.sprite.name);
                else Note(i, o.name + " fill", i.fillAmount.ToString("0.##"));
            }
            foreach (PlayerMovements p in o.GetComponents<PlayerMovements>()) Note(p, o.name + " health", p.currentHealth.ToString("0.##"));
            foreach (Animator a in o.GetComponents<Animator>())
            {
                // The first sighting only records stateTime. After that any change counts, whether
                // the engine advanced an enabled Animator, a script stepped it or CrossFade reset
                // it to 0.
                if (times.TryGetValue(a, out float t) && t != a.stateTime) steps[a] = steps.GetValueOrDefault(a) + 1;
                times[a] = a.stateTime;
            }
        }
        foreach (PlayerMovements p in Scenes.Players ?? new PlayerMovements[0])
        {
            // A player that now compares equal to null is reported a single time, because gone.Add
            // returns false on later frames.
            if (p == null && gone.Add(p))
            {
                Note(p, p.name + " health", p.currentHealth.ToString("0.##"));
                EngineHost.Print($"{p.name} died and left the scene");
            }
        }
    }

    void Note(object owner, string what, string value, bool first = true)
    {
        // Note("P1 health", "3") prints, a second "3" is skipped and a later "2" prints; with
        // first false, a key not seen before is stored without printing.
        bool seen = last.TryGetValue((owner, what), out string before);
        if (seen && before == value) return;
        last[(owner, what)] = value;
        if (seen || first) EngineHost.Print($"{what}: {value}");
    }

    // The public state enum of a boss or a minion.
    static string State(MonoBehaviour b)
    {
        // currentState wins when both fields exist; GetField without binding flags finds only
        // public fields.
        FieldInfo f = b.GetType().GetField("currentState") ?? b.GetType().GetField("currentPhase");
        return f != null && f.FieldType.IsEnum ? f.GetValue(b).ToString() : null;
    }

    public void Summary()
    {
        foreach (PlayerMovements p in Scenes.Players ?? new PlayerMovements[0])
        {
            EngineHost.Print(p != null ? $"{p.name}: health {p.currentHealth:0.##} at {p.transform.position}" : $"{p.name}: gone");
        }
        if (Scenes.Boss != null)
        {
            var model = Scenes.Boss.GetComponentInChildren<Animator>();
            EngineHost.Print($"{Scenes.Boss.GetType().Name}: {State(Scenes.Boss)} at {Scenes.Boss.transform.position}");
            EngineHost.Print($"boss animator stepped by hand {steps.GetValueOrDefault(model)} times in {Time.time:0.##} s (enabled: {model.enabled})");
        }
    }
}
