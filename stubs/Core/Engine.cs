// Stand-in of the Unity engine for this build (not Unity's code): the frame loop, time, coroutines and yield instructions.
// Engine.Step(seconds) is the host's call that runs one frame; it is not a Unity API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<Behaviour> starting = new();
        internal static readonly List<(Object target, float time)> destroying = new();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new();
        internal static readonly Dictionary<string, Object> assets = new();
        internal static readonly List<Action> nextFrame = new();
        internal static int phase; // 0 outside a frame, 1 fixed update, 2 update and after

        /// <summary>
        /// Makes an engine asset that the host built (a prefab as the asset holds it, a sprite sheet texture) loadable by
        /// Resources.Load(key) and Addressables.LoadAssetAsync(key). A prefab leaves the scene: it is an asset, copied by Instantiate.
        /// </summary>
        public static void AddAsset(string key, Object asset)
        {
            if (asset is GameObject prefab)
            {
                foreach (var go in prefab.Tree()) objects.Remove(go);
                prefab.SetActive(true, false);
            }
            assets[key] = asset;
        }

        /// <summary>Runs one frame: Start where due, FixedUpdate, Update, LateUpdate and the coroutines between them.</summary>
        public static void Step(float seconds = 0)
        {
            if (seconds <= 0) seconds = Time.fixedDeltaTime;
            Time.frameCount++;
            Time.realtimeSinceStartup += seconds;
            // realtimeSinceStartup advances by the simulated frame length here, not by the wall
            // clock as in Unity, so WaitForSecondsRealtime counts Steps.
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            try
            {
                var due = nextFrame.ToArray();
                nextFrame.Clear();
                foreach (var action in due) action();
                foreach (var b in starting.ToArray())
                {
                    if (b.destroyed) starting.Remove(b);
                    if (!b.isActiveAndEnabled || b.started) continue;
                    b.started = true;
                    starting.Remove(b);
                    if (Call(b, "Start") is IEnumerator routine) ((MonoBehaviour)b).StartCoroutine(routine);
                }
                phase = 1;
                // FixedUpdate runs exactly once per Step whatever seconds is; Unity runs it zero
                // or more times per frame to keep pace with fixedDeltaTime.
                Broadcast("FixedUpdate");
                phase = 2;
                Broadcast("Update");
                Broadcast("LateUpdate");
                foreach (var d in destroying.Where(d => d.time <= Time.time).ToArray())
                {
                    destroying.Remove(d);
                    DestroyNow(d.target);
                }
            }
            finally { phase = 0; }
        }

        /// <summary>Destroys every object, as closing the player does; for hosts and tests that start again.</summary>
        public static void Clear()
        {
            while (objects.Count > 0) objects[^1].DestroyTree();
            starting.Clear();
            destroying.Clear();
            assets.Clear();
            nextFrame.Clear();
        }

        static void Broadcast(string method)
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                {
                    if (c is Behaviour b && b.started && b.isActiveAndEnabled) Call(b, method);
                }
            }
            if (method != "LateUpdate") Resume();
        }

        static void Resume()
        {
            foreach (var go in objects.ToArray())
            {
                foreach (var c in go.components.ToArray())
                {
                    if (c is MonoBehaviour m) foreach (var co in m.coroutines.ToArray()) co.Tick();
                }
            }
        }

        internal static object Call(Behaviour target, string name)
        {
            var key = (target.GetType(), name);
            if (!methods.TryGetValue(key, out var method))
            {
                for (var t = target.GetType(); method == null && t != typeof(Behaviour); t = t.BaseType)
                {
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }
                methods[key] = method;
            }
            try { return method?.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void DestroyLater(Object target, float time) => destroying.Add((target, time));

        internal static void DestroyNow(Object target)
        {
            if (target.destroyed) return;
            if (target is GameObject go) go.DestroyTree();
            else if (target is Component c) c.gameObject.DestroyComponent(c);
            else target.destroyed = true;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) => until = Time.realtimeSinceStartup + time;
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Always true in this stub, so waits on loads end at once; in Unity an operation finishes
        /// over later frames.
        /// </summary>
        public bool isDone { get; internal set; } = true;
    }

    // A running routine: a stack of nested enumerators and what the top one waits for.
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new();
        object waiting;
        float resumeAt;
        int yieldFrame, yieldPhase;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Runs(IEnumerator routine) => stack.Contains(routine);

        internal void Tick()
        {
            if (done) return;
            var due = waiting switch
            {
                WaitForFixedUpdate => Engine.phase == 1,
                Coroutine c => c.done,
                AsyncOperation op => op.isDone && Engine.phase == 2,
                WaitForSeconds => Engine.phase == 2 && Time.time >= resumeAt,
                _ => Engine.phase == 2,
            };
            if (due && (waiting is Coroutine || Time.frameCount > yieldFrame || Engine.phase > yieldPhase)) Resume();
        }

        internal void Resume()
        {
            try
            {
                while (!done)
                {
                    var top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                        if (stack.Count > 0) continue;
                        Finish();
                        return;
                    }
                    if (top.Current is IEnumerator nested)
                    {
                        stack.Push(nested);
                        continue;
                    }
                    waiting = top.Current;
                    yieldFrame = Time.frameCount;
                    yieldPhase = Engine.phase;
                    if (waiting is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                    if (waiting is Coroutine c && c.done) continue;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish();
            }
        }

        void Finish()
        {
            done = true;
            owner.coroutines.Remove(this);
        }
    }
}
