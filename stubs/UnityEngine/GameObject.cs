// Stand-in for UnityEngine.GameObject: components, active flags, layer and SendMessage; every object carries a
// RectTransform as its transform. Objects made while the host builds a prefab are assets.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public sealed class GameObject : Object {
        internal readonly List<Component> _components = new List<Component>();
        internal readonly RectTransform _transform;
        internal bool _activeSelf = true;
        internal bool _asset;
        internal bool _keep;
        internal int _layer;

        public GameObject() : this("New Game Object") {
        }

        public GameObject(string name) {
            _name = name;
            _asset = Engine.MakingPrefab;
            // Every object gets a RectTransform here, while in Unity only UI objects carry one and
            // others have a plain Transform.
            _transform = new RectTransform();
            Engine.AddObject(this);
            Attach(_transform);
        }

        public Transform transform => _transform;

        public GameObject gameObject => this;

        public int layer {
            get { return _layer; }
            // Any value is stored as given, while Unity logs an error and rejects a layer outside
            // 0 to 31.
            set { _layer = value; }
        }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (_transform._parent == null || _transform._parent._gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            if (value == _activeSelf) {
                return;
            }
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) {
                Engine.ActiveChanged(this, !was);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) {
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (c is Behaviour b && !_asset && !Engine.Quiet && activeInHierarchy) {
                Engine.Wake(b);
            }
            return c;
        }

        public T GetComponent<T>() {
            foreach (var c in _components) {
                if (c is T found) {
                    return found;
                }
            }
            return default;
        }

        public void SendMessage(string methodName) {
            bool received = false;
            foreach (var c in _components.ToArray()) {
                var m = c is MonoBehaviour ? Engine.FindMethod(c.GetType(), methodName, 0) : null;
                if (m != null) {
                    received = true;
                    Engine.Call(m, c, null);
                }
            }
            if (!received) {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        internal void Attach(Component c) {
            c._gameObject = this;
            _components.Add(c);
            Engine.AddComponent(c);
        }
    }
}
