// Stand-in of the Unity engine for this build (not Unity's code): game objects holding components, active state and scene membership.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new();
        [NonSerialized] internal SceneManagement.Scene sceneRef = SceneManagement.SceneManager.active;
        bool active = true;

        public Transform transform => (Transform)components[0];
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject gameObject => this;
        public SceneManagement.Scene scene => transform.parent == null ? sceneRef : transform.root.gameObject.sceneRef;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var rect = components.Contains(typeof(RectTransform));
            this.components.Add(rect ? new RectTransform() : new Transform());
            this.components[0].go = this;
            Engine.objects.Add(this);
            foreach (var type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
            }
        }

        GameObject(bool raw) { }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value) => SetActive(value, true);

        internal void SetActive(bool value, bool notify)
        {
            if (active == value) return;
            if (!notify)
            {
                active = value;
                return;
            }
            var was = activeInHierarchy;
            active = value;
            if (was && !activeInHierarchy) DeactivateTree();
            else if (!was && activeInHierarchy) ActivateTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null && !t.IsAbstract && !t.IsInterface) AddComponent(t);
                }
            }
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && transform is not RectTransform) components[0] = transform.ConvertTo(new RectTransform());
                return transform;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (activeInHierarchy) (c as Behaviour)?.Activate();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => transform.GetComponentInParent<T>(includeInactive);

        public static GameObject Find(string name)
            => Engine.objects.FirstOrDefault(o => !o.destroyed && o.activeInHierarchy && o.name == name);

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var child in transform.children.ToArray())
            {
                foreach (var go in child.gameObject.Tree()) yield return go;
            }
        }

        internal void ActivateTree()
        {
            foreach (var go in Tree().ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray()) (c as Behaviour)?.Activate();
            }
        }

        internal void DeactivateTree()
        {
            foreach (var go in Tree().ToArray())
            {
                foreach (var c in go.components.ToArray()) (c as Behaviour)?.Deactivate();
            }
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var clone = new GameObject(true) { name = name, active = active, layer = layer, tag = tag };
            map[this] = clone;
            Engine.objects.Add(clone);
            foreach (var c in components)
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = clone;
                clone.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in transform.children)
            {
                var childClone = child.gameObject.CloneTree(map);
                childClone.transform.parentTransform = clone.transform;
                clone.transform.children.Add(childClone.transform);
            }
            return clone;
        }

        internal void DestroyTree()
        {
            foreach (var go in Tree().Reverse().ToArray())
            {
                foreach (var c in go.components.ToArray()) go.DestroyComponent(c);
                go.destroyed = true;
                Engine.objects.Remove(go);
            }
            transform.SetParent(null, false, false);
        }

        internal void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b)
            {
                b.Deactivate();
                if (b.awoken) Engine.Call(b, "OnDestroy");
                (b as MonoBehaviour)?.StopAllCoroutines();
            }
            c.destroyed = true;
            if (c is not Transform) components.Remove(c);
        }
    }
}
