// Stand-in for UnityEngine's Component, Behaviour, MonoBehaviour, Transform and RectTransform: the hierarchy, local and
// world positions, enabling, coroutines and Invoke. Nothing is rendered.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Component : Object {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject._transform;

        public T GetComponent<T>() => _gameObject.GetComponent<T>();
    }

    public class Behaviour : Component {
        [SerializeField] internal bool _enabled = true;
        internal bool _awoken;
        internal bool _enabledCalled;
        internal bool _started;

        public bool enabled {
            get { return _enabled; }
            set {
                if (_enabled == value) {
                    return;
                }
                _enabled = value;
                if ((object)_gameObject == null || _gameObject._asset || Engine.Quiet || !_gameObject.activeInHierarchy) {
                    return;
                }
                if (value) {
                    Engine.Wake(this);
                }
                else {
                    Engine.Disable(this);
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(IEnumerator routine) {
            if (routine != null) {
                Engine.StopCoroutines(this, routine);
            }
        }

        public void StopCoroutine(Coroutine routine) {
            if (routine != null) {
                routine._done = true;
            }
        }

        public void StopAllCoroutines() => Engine.StopCoroutines(this);

        public void Invoke(string methodName, float time) => Engine.ScheduleInvoke(this, methodName, time);
    }

    public class Transform : Component {
        [SerializeField] Vector3 _localPosition;
        [SerializeField] Quaternion _localRotation = Quaternion.identity;
        [SerializeField] Vector3 _localScale = Vector3.one;
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Transform parent => _parent;

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        public Vector3 localPosition {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Quaternion localRotation {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 position {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays) {
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            bool was = _gameObject.activeInHierarchy;
            Attach(parent);
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
                if (parent != null) {
                    Vector3 s = parent.lossyScale;
                    _localScale = new Vector3(Div(worldScale.x, s.x), Div(worldScale.y, s.y), Div(worldScale.z, s.z));
                }
                else {
                    _localScale = worldScale;
                }
            }
            if (was != _gameObject.activeInHierarchy) {
                Engine.ActiveChanged(_gameObject, !was);
            }
        }

        /// <summary>
        /// Only this two-argument form exists here. Unity also has LookAt with Vector3.up as the
        /// default up, and overloads taking a Transform.
        /// </summary>
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
            Vector3 f = worldPosition - position;
            if (f.sqrMagnitude < 1e-10f) {
                return;
            }
            rotation = Quaternion.LookRotation(f, worldUp);
        }

        internal void Attach(Transform parent) {
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
        }

        internal Vector3 TransformPoint(Vector3 p) {
            p = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        internal Vector3 InverseTransformPoint(Vector3 p) {
            if (_parent != null) {
                p = _parent.InverseTransformPoint(p);
            }
            p = Quaternion.Inverse(_localRotation) * (p - _localPosition);
            return new Vector3(Div(p.x, _localScale.x), Div(p.y, _localScale.y), Div(p.z, _localScale.z));
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;
    }

    /// <summary>
    /// This class is empty here. None of Unity's RectTransform members, such as anchoredPosition,
    /// sizeDelta or rect, exist, so it behaves as a plain Transform.
    /// </summary>
    public class RectTransform : Transform {
    }
}
