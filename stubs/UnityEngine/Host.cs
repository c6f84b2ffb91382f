// Stand-in of the Unity player itself: the scene's objects, the lifecycle messages (Awake on
// creation or first activation, Start before the first Update, Update every frame, the
// application pause, focus and quit messages), coroutines, and the frame clock. The example (the
// host's part) loads a scene between BeginScene and EndScene and drives frames through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>Seconds of game time a frame lasts.</summary>
        public const float FrameTime = 1 / 30f;

        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<(float at, Action action)> scheduled = new List<(float, Action)>();
        private static bool loading;

        /// <summary>Everything the engine logged: Debug output and exceptions thrown by scripts.</summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>Exceptions that scripts threw into the engine.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>Runs once a frame after the scripts' Update (tweens and the like hang on it).</summary>
        public static event Action OnFrame;

        /// <summary>Runs when the scene is thrown away, so that stand-ins can forget their state.</summary>
        public static event Action OnReset;

        public static bool Quitted { get; private set; }

        /// <summary>Throws the scene away; preferences are read again from GAME_PREFS.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray())
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
            }
            objects.Clear();
            coroutines.Clear();
            scheduled.Clear();
            Log.Clear();
            Exceptions.Clear();
            Quitted = false;
            Time.Reset();
            Input.Reset();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            PlayerPrefs.Reload();
            OnReset?.Invoke();
        }

        public static void BeginScene() { loading = true; }

        /// <summary>Awakes the scene's active objects in the order they were made.</summary>
        public static void EndScene()
        {
            loading = false;
            foreach (var go in SceneObjects().Where(g => g.activeInHierarchy).ToArray()) Awake(go);
        }

        /// <summary>Marks a tree as an asset: never awoken, updated or found, only instantiated.</summary>
        public static void MakePrefab(GameObject prefab)
        {
            foreach (var go in prefab.SelfAndDescendants()) go.isPrefab = true;
        }

        public static void Schedule(float delaySeconds, Action action) { scheduled.Add((Time.time + delaySeconds, action)); }

        /// <summary>One frame: Start where due, Update, coroutines, frame hooks, due actions.</summary>
        public static void Frame()
        {
            Time.Advance(FrameTime);
            foreach (var b in Behaviours().ToArray())
                if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Messages.Send(b, "Start"); }
            foreach (var b in Behaviours().ToArray())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Messages.Send(b, "Update");
            foreach (var c in coroutines.ToArray()) Resume(c);
            coroutines.RemoveAll(c => c.done);
            Guard(() => OnFrame?.Invoke());
            foreach (var due in scheduled.Where(s => s.at <= Time.time + 1e-4f).ToArray())
            {
                scheduled.Remove(due);
                Guard(due.action);
            }
            Input.EndFrame();
        }

        /// <summary>Runs frames for that many seconds of game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / FrameTime - 1e-3));
            for (int i = 0; i < frames && !Quitted; i++) Frame();
        }

        /// <summary>The OS sends the app to the background (true) or back (false).</summary>
        public static void Pause(bool paused)
        {
            if (paused) { Broadcast("OnApplicationFocus", false); Broadcast("OnApplicationPause", true); }
            else { Broadcast("OnApplicationPause", false); Broadcast("OnApplicationFocus", true); }
        }

        /// <summary>The app gets the focus, as it does once it has started.</summary>
        public static void Focus() { Broadcast("OnApplicationFocus", true); }

        /// <summary>The app ends: OnApplicationQuit, then the preferences are written.</summary>
        public static void Quit()
        {
            if (Quitted) return;
            Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
            Quitted = true;
        }

        private static void Broadcast(string message, params object[] args)
        {
            foreach (var b in Behaviours().Where(b => b.gameObject.activeInHierarchy).ToArray()) Messages.Send(b, message, args);
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Exceptions.Add(e);
                Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
            }
        }

        internal static IEnumerable<GameObject> SceneObjects() { return objects.Where(o => !o.isPrefab && !o.destroyed); }

        private static IEnumerable<MonoBehaviour> Behaviours() { return SceneObjects().SelectMany(o => o.components.OfType<MonoBehaviour>()); }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static void Added(Component c)
        {
            if (!loading && c is MonoBehaviour b && !c.gameObject.isPrefab && c.gameObject.activeInHierarchy) AwakeOne(b);
        }

        internal static void Activated(GameObject go) { if (!loading) Awake(go); }

        internal static void Deactivated(GameObject go)
        {
            foreach (var c in coroutines.Where(c => !c.owner.gameObject.activeInHierarchy)) c.done = true;
        }

        internal static void Instantiated(GameObject copy) { if (!loading) Awake(copy); }

        private static void Awake(GameObject root)
        {
            foreach (var go in root.SelfAndDescendants().ToArray())
            {
                if (go.isPrefab || !go.activeInHierarchy) continue;
                foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) AwakeOne(b);
            }
        }

        private static void AwakeOne(MonoBehaviour b)
        {
            if (b.awoken || b.destroyed) return;
            b.awoken = true;
            Messages.Send(b, "Awake");
        }

        internal static void DestroyGameObject(GameObject root)
        {
            root.transform.SetParent(null, false);
            foreach (var go in root.SelfAndDescendants().ToArray())
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
                objects.Remove(go);
            }
            foreach (var c in coroutines.Where(c => c.owner.destroyed)) c.done = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            var c = new Coroutine { owner = owner, methodName = name };
            c.stack.Push(routine);
            Step(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (var c in coroutines.Where(c => c.owner == owner && (name == null || c.methodName == name))) c.done = true;
        }

        private static void Resume(Coroutine c)
        {
            if (c.done) return;
            switch (c.waitingFor)
            {
                case WaitForSeconds w when Time.time + 1e-4f < c.waitStart + w.seconds: return;
                case WWW www: www.WaitDone(); break;
                case Coroutine inner when !inner.done: return;
            }
            Step(c);
        }

        private static void Step(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more = false;
                Guard(() => more = top.MoveNext());
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                if (top.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitingFor = top.Current;
                c.waitStart = Time.time;
                return;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal string methodName;
        internal object waitingFor;
        internal float waitStart;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        internal static void Advance(float dt) { time += dt; deltaTime = dt; }

        internal static void Reset() { time = 0; deltaTime = 0; }
    }
}
