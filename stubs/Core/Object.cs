// Stand-in of the Unity engine for this build (not Unity's code): the base of engine objects, with Unity's null rules and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }

    public partial class Object
    {
        static int nextId = 1;
        [NonSerialized] internal int instanceId = nextId++;
        [NonSerialized] internal bool destroyed;

        public virtual string name { get; set; } = "";

        public override string ToString() => $"{name} ({GetType().FullName})";
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && destroyed);
        public override int GetHashCode() => instanceId;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b)
            => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only GameObjects and components can be cloned in this stub, and anything else throws
            // here; Unity's Instantiate also clones other objects, such as ScriptableObjects and
            // materials.
            var root = original is GameObject g ? g : original is Component c ? c.gameObject
                : throw new ArgumentException($"{original} can't be instantiated in this build");
            var map = new Dictionary<Object, Object>();
            var clone = root.CloneTree(map);
            clone.name = root.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Value is Component comp) CopyFields(pair.Key, comp, map);
            }
            clone.transform.SetParent(parent, worldPositionStays, false);
            clone.ActivateTree();
            return (T)map[original];
        }

        public static void Destroy(Object obj, float t = 0)
        {
            if (IsNull(obj)) return;
            if (t > 0) Engine.DestroyLater(obj, Time.time + t);
            else Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            // For a child object this stub moves its whole root hierarchy to the kept scene,
            // whereas Unity acts only on root objects or components on root objects.
            if (go != null) go.transform.root.gameObject.sceneRef = SceneManagement.SceneManager.dontDestroy;
        }

        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive = FindObjectsInactive.Exclude) where T : Object
            => (T)FindAnyObjectByType(typeof(T), inactive);

        public static Object FindAnyObjectByType(Type type, FindObjectsInactive inactive = FindObjectsInactive.Exclude)
            => FindAll(type, inactive).FirstOrDefault();

        static IEnumerable<Object> FindAll(Type type, FindObjectsInactive inactive)
        {
            foreach (var go in Engine.objects.ToArray())
            {
                if (go.destroyed || (inactive == FindObjectsInactive.Exclude && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components)
                {
                    if (type.IsInstanceOfType(c)) yield return c;
                }
            }
        }

        // Clone support: engine types copy every field but their [NonSerialized] ones; game types copy their
        // serialized fields (public, or marked [SerializeField]) as the editor would, the rest keep their initial values.
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsCopied(f)) f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
                }
            }
        }

        static bool IsCopied(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsInitOnly || f.IsLiteral) return false;
            if (f.DeclaringType.Assembly == typeof(Object).Assembly) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !typeof(Delegate).IsAssignableFrom(f.FieldType);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var clone) ? clone : o;
                case string or Delegate: return value;
                case Array array:
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                    return copy;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > 10) return value;
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            // Dictionary fields are deep-copied here, yet Unity's serializer does not save
            // dictionaries, so in Unity a cloned script keeps its own initial dictionary.
            if (value is IDictionary dict)
            {
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dict) copy.Add(e.Key, CopyValue(e.Value, map, depth + 1));
                return copy;
            }
            if (type.IsValueType || !(type.IsSerializable || type.Assembly == typeof(Object).Assembly)) return value;
            var obj = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                // Every field of a nested object is copied, private and [NonSerialized] ones
                // included, whereas a Unity clone carries over only the public or [SerializeField]
                // fields of a [Serializable] class.
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(obj, CopyValue(f.GetValue(value), map, depth + 1));
                }
            }
            return obj;
        }
    }
}
