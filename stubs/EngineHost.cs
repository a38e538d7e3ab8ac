// Stand-in for the Unity engine: the one class that is not Unity API. It runs the frames at a fixed
// step of simulated time, sends the messages by name, resumes coroutines, destroys at the end of the
// frame and swaps scenes through the loaders that the host registered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const float StepTime = 1f / 60f;
        public static int frameCount { get; private set; }
        public static bool quitRequested;
        public static Action<string> Output = line => Console.WriteLine($"{Time.time,7:F2}  {line}");

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static string pendingScene;
        static readonly Dictionary<GameObject, double> destroyAt = new Dictionary<GameObject, double>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static double now => frameCount * (double)StepTime;

        public static IReadOnlyList<GameObject> sceneObjects => objects;

        public static void Reset(int seed = 0)
        {
            objects.Clear();
            coroutines.Clear();
            destroyAt.Clear();
            scenes.Clear();
            Physics.ignored.Clear();
            Physics.contacts.Clear();
            PlayerPrefs.ints.Clear();
            frameCount = 0;
            quitRequested = false;
            pendingScene = null;
            Random.InitState(seed);
        }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        public static void LoadScene(string name)
        {
            pendingScene = name;
            SwapScene();
        }

        // Keeps a built object and its children out of the scene as a template for Instantiate.
        public static void MakePrefab(GameObject root)
        {
            foreach (GameObject o in root.GetComponentsInChildren<Transform>().Select(t => t.gameObject))
            {
                o.isPrefab = true;
                objects.Remove(o);
            }
        }

        public static void Print(string line)
        {
            Output?.Invoke(line);
        }

        public static void Run(float seconds, Action afterFrame = null)
        {
            int frames = (int)Math.Round(seconds / StepTime);
            for (int i = 0; i < frames && !quitRequested; i++)
            {
                Frame();
                afterFrame?.Invoke();
            }
        }

        public static void Frame()
        {
            frameCount++;
            foreach (MonoBehaviour b in Behaviours()) TryAwake(b);
            foreach (MonoBehaviour b in Behaviours())
            {
                if (b.started || !Live(b)) continue;
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            // FixedUpdate runs exactly once per frame at the same 1/60 s step, unlike Unity, whose
            // fixed timestep can run it zero or more times in a frame.
            foreach (MonoBehaviour b in Behaviours()) if (b.started && Live(b)) Call(b, "FixedUpdate");
            Physics.Step(StepTime);
            // LateUpdate is never sent, unlike Unity, which calls it after every Update.
            foreach (MonoBehaviour b in Behaviours()) if (b.started && Live(b)) Call(b, "Update");
            foreach (Animator a in objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Animator>()).ToList())
            {
                if (a.enabled) a.Update(StepTime);
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && (c.waitFor != null ? c.waitFor.done : frameCount >= c.resumeFrame && now + 1e-6 >= c.resumeTime)) Resume(c);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var due in destroyAt.Where(d => d.Value <= now + 1e-6).ToList()) DestroyNow(due.Key);
            if (pendingScene != null) SwapScene();
        }

        static List<MonoBehaviour> Behaviours()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        static bool Live(MonoBehaviour b)
        {
            return b.enabled && b.gameObject.activeInHierarchy;
        }

        internal static void TryAwake(MonoBehaviour b)
        {
            if (b.awoken || b.gameObject.isPrefab || !b.gameObject.activeInHierarchy) return;
            b.awoken = true;
            Call(b, "Awake");
        }

        internal static void AwakeAll(GameObject root)
        {
            foreach (MonoBehaviour b in root.GetComponentsInChildren<MonoBehaviour>().ToList()) TryAwake(b);
        }

        internal static void Disable(MonoBehaviour b)
        {
            if (b.awoken && b.enabled) Call(b, "OnDisable");
            foreach (Coroutine c in coroutines) if (c.owner == b) c.done = true;
        }

        internal static void Send(GameObject target, string message, object argument)
        {
            foreach (MonoBehaviour b in target.components.OfType<MonoBehaviour>().ToList())
            {
                if (Live(b)) Call(b, message, argument);
            }
        }

        static object Call(MonoBehaviour b, string name, object argument = null)
        {
            if (b.destroyed) return null;
            if (!methods.TryGetValue((b.GetType(), name), out MethodInfo m))
            {
                m = methods[(b.GetType(), name)] = b.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            if (m == null) return null;
            object[] args = m.GetParameters().Length == 1 ? new[] { argument } : null;
            return m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        internal static void Resume(Coroutine c)
        {
            if (c.owner.destroyed || !c.routine.MoveNext())
            {
                c.done = true;
                return;
            }
            object current = c.routine.Current;
            c.waitFor = current as Coroutine;
            c.resumeFrame = frameCount + 1;
            // Only WaitForSeconds and a yielded Coroutine are waited on. Any other value, a nested
            // IEnumerator included, resumes on the next frame, whereas Unity runs a yielded
            // IEnumerator to its end first.
            c.resumeTime = current is WaitForSeconds w ? now + w.seconds : 0;
        }

        // A second Destroy keeps the earlier time, as in Unity.
        internal static void ScheduleDestroy(GameObject o, float delay)
        {
            double at = now + delay;
            destroyAt[o] = destroyAt.TryGetValue(o, out double t) ? Math.Min(t, at) : at;
        }

        static void DestroyNow(GameObject root)
        {
            destroyAt.Remove(root);
            if (root.destroyed) return;
            var all = root.GetComponentsInChildren<Transform>().Select(t => t.gameObject).ToList();
            foreach (MonoBehaviour b in all.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList())
            {
                // Destroyed scripts get OnDisable only; OnDestroy is never called, unlike Unity.
                Disable(b);
            }
            root.transform.parent?.children.Remove(root.transform);
            foreach (GameObject o in all)
            {
                o.destroyed = true;
                o.components.ForEach(c => c.destroyed = true);
                objects.Remove(o);
            }
        }

        static void SwapScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (GameObject o in objects.Where(o => o.transform.parent is null).ToList()) DestroyNow(o);
            destroyAt.Clear();
            Physics.ignored.Clear();
            Physics.contacts.Clear();
            // The old scene is already destroyed by now, so an unknown name leaves an empty scene,
            // unlike Unity, which logs an error and keeps the current one.
            if (!scenes.TryGetValue(name, out Action build))
            {
                Print($"Scene '{name}' couldn't be loaded: no loader is registered for it");
                return;
            }
            build();
            Print($"Scene {name} loaded");
        }
    }
}
