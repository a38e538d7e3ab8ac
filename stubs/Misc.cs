// Stand-in for the Unity engine: Animator, Renderer, Sprite, Time, Debug, Application, PlayerPrefs,
// Gizmos (draws nothing) and the inspector attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly HashSet<string> triggers = new HashSet<string>();

        // What the host reads: the state played and how far it has played.
        public string stateName { get; private set; } = "";
        public float stateTime { get; private set; }

        // The engine steps an enabled Animator every frame; a disabled one only moves when
        // Update is called by hand.
        public void Update(float deltaTime)
        {
            stateTime += deltaTime;
        }

        /// <summary>
        /// The state switches at once and its time restarts at 0, with no blend over the
        /// transition, unlike Unity's CrossFade.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration)
        {
            this.stateName = stateName;
            stateTime = 0f;
        }

        /// <summary>
        /// Triggers and bools are only stored and nothing reads them, so they never change the
        /// state as Unity's controller parameters do.
        /// </summary>
        public void SetTrigger(string name)
        {
            triggers.Add(name);
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    // A blank placeholder for art.
    public class Sprite : Object
    {
    }

    public static class Time
    {
        public static float time => (float)(EngineHost.frameCount * (double)EngineHost.StepTime);
        public static float deltaTime => EngineHost.StepTime;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            EngineHost.Print(message?.ToString());
        }
    }

    public static class Application
    {
        public static void Quit()
        {
            EngineHost.quitRequested = true;
            EngineHost.Print("Application quit");
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory and Reset clears them, unlike Unity's PlayerPrefs, which
        /// persist between runs.
        /// </summary>
        internal static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static void SetInt(string key, int value)
        {
            ints[key] = value;
            EngineHost.Print($"PlayerPrefs {key} = {value}");
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return ints.TryGetValue(key, out int v) ? v : defaultValue;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type)
        {
            this.type = type;
        }
    }
}
