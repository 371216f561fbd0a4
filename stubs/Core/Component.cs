// Stand-in of the Unity engine for this build (not Unity's code): components, behaviours and the script life cycle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }

        public bool CompareTag(string tag) => go.tag == tag;
        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public bool TryGetComponent(Type type, out Component component) => (component = go.GetComponent(type)) != null;

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
            => go.Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool awoken, started, enabledInScene;
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (value && go.activeInHierarchy) Activate();
                else if (!value) Deactivate();
            }
        }

        public bool isActiveAndEnabled => isEnabled && enabledInScene;

        internal void Activate()
        {
            if (destroyed) return;
            if (!awoken)
            {
                awoken = true;
                Engine.Call(this, "Awake");
                if (destroyed || !go.activeInHierarchy) return;
            }
            if (!isEnabled || enabledInScene) return;
            enabledInScene = true;
            Engine.Call(this, "OnEnable");
            if (!started) Engine.starting.Add(this);
        }

        internal void Deactivate()
        {
            if (!enabledInScene) return;
            enabledInScene = false;
            Engine.Call(this, "OnDisable");
            if (this is MonoBehaviour m && !go.activeInHierarchy) m.StopAllCoroutines();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> coroutines = new();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Resume();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.done = true;
            coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine) => StopCoroutine(coroutines.FirstOrDefault(c => c.Runs(routine)));

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines) c.done = true;
            coroutines.Clear();
        }
    }
}
