// Stand-in for UnityEngine.Object: name, fake null after Destroy, Instantiate (hierarchy clone with re-pointed references),
// Destroy, DontDestroyOnLoad and FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    public class Object {
        static int _nextId;
        readonly int _id = ++_nextId;
        internal string _name = "";
        internal bool _destroyed;
        internal bool _doomed;

        public string name {
            get { return this is Component c && (object)c._gameObject != null ? c._gameObject._name : _name; }
            set {
                if (this is Component c && (object)c._gameObject != null) {
                    c._gameObject._name = value;
                }
                else {
                    _name = value;
                }
            }
        }

        public int GetInstanceID() => _id;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => _id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

        public static bool operator ==(Object a, Object b) {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, false, default, default);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, false, default, default);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object {
            return (T)Clone(original, parent, worldPositionStays, false, default, default);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            return (T)Clone(original, null, false, true, position, rotation);
        }

        public static void Destroy(Object obj, float t = 0f) => Engine.ScheduleDestroy(obj, t);

        public static void DontDestroyOnLoad(Object target) {
            var go = target as GameObject ?? (target as Component)?._gameObject;
            if ((object)go == null) {
                return;
            }
            Transform t = go._transform;
            while (t._parent != null) {
                t = t._parent;
            }
            t._gameObject._keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => Engine.FindObjectOfType<T>();

        // Instantiate: new objects for the hierarchy, new components from Activator, then the serialized fields copied.

        static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 position, Quaternion rotation) {
            if (IsNull(original)) {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var source = original as GameObject ?? ((Component)original)._gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            var root = CloneTree(source, map, pairs);
            root._name = source._name + "(Clone)";
            foreach (var pair in pairs) {
                CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map);
            }
            var t = root._transform;
            if (setPose) {
                t.position = position;
                t.rotation = rotation;
            }
            else if (parent == null) {
                t.position = source._transform.position;
                t.rotation = source._transform.rotation;
            }
            else {
                t.Attach(parent);
                if (worldStays) {
                    t.position = source._transform.position;
                    t.rotation = source._transform.rotation;
                }
            }
            if (!Engine.Quiet && !root._asset && root.activeInHierarchy) {
                Engine.ActivateTree(root);
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs) {
            var go = new GameObject(source._name);
            go._activeSelf = source._activeSelf;
            go._layer = source._layer;
            map[source] = go;
            map[source._transform] = go._transform;
            pairs.Add(new KeyValuePair<Component, Component>(source._transform, go._transform));
            foreach (var c in source._components) {
                if (c is Transform) {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (var child in source._transform._children) {
                CloneTree(child._gameObject, map, pairs)._transform.Attach(go._transform);
            }
            return go;
        }

        static void CopyFields(object source, object target, Type type, Dictionary<Object, Object> map) {
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) {
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) {
                        continue;
                    }
                    if (TryCopy(f.GetValue(source), f.FieldType, map, out var value)) {
                        f.SetValue(target, value);
                    }
                }
            }
        }

        static bool IsStandIn(Type t) => t.Assembly == typeof(Object).Assembly;

        static bool IsSerializable(Type t) {
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) {
                return false;
            }
            if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string)) {
                return true;
            }
            // Jagged arrays and lists of arrays or lists pass this check through the recursion and
            // are copied, though Unity's serializer skips nested collections such as List<List<T>>
            // and T[][].
            if (t.IsArray) {
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                return IsSerializable(t.GetGenericArguments()[0]);
            }
            if (t.Assembly == typeof(object).Assembly || t.IsAbstract || t.IsInterface) {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && IsStandIn(t);
        }

        static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, out object result) {
            result = value;
            if (!IsSerializable(type)) {
                return false;
            }
            // A null field of a serializable class type stays null in the clone, whereas Unity's
            // serializer writes such a field as a newly built instance, so a clone in Unity never
            // holds null there.
            if (value == null || type.IsPrimitive || type.IsEnum || type == typeof(string)) {
                return true;
            }
            if (value is Object o) {
                if (map.TryGetValue(o, out var mapped)) {
                    result = mapped;
                }
                return true;
            }
            if (type.IsArray) {
                var source = (Array)value;
                var elementType = type.GetElementType();
                var array = Array.CreateInstance(elementType, source.Length);
                for (int i = 0; i < source.Length; i++) {
                    TryCopy(source.GetValue(i), elementType, map, out var element);
                    array.SetValue(element, i);
                }
                result = array;
                return true;
            }
            if (value is IList list) {
                var elementType = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) {
                    TryCopy(item, elementType, map, out var element);
                    copy.Add(element);
                }
                result = copy;
                return true;
            }
            // The clone keeps the value's runtime type, whereas Unity serializes a plain field
            // (without SerializeReference) as its declared type, so a derived instance comes back
            // as the base type.
            var runtimeType = value.GetType();
            if (runtimeType.IsValueType && IsStandIn(runtimeType)) {
                return true;
            }
            object clone = runtimeType.IsValueType || runtimeType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null
                ? RuntimeHelpers.GetUninitializedObject(runtimeType)
                : Activator.CreateInstance(runtimeType, true);
            CopyFields(value, clone, runtimeType, map);
            result = clone;
            return true;
        }
    }
}
