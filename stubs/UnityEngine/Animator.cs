// Stand-in for UnityEngine.Animator: parameters kept in dictionaries; no animation is played. Stand-in only: AddClip
// lets the host attach what a clip's events do (send a message to the object, or turn it off) some seconds after a
// trigger, a bool turning true, a played state, or (when == null) the animator being enabled.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Animator : Behaviour {
        [Serializable]
        class Clip {
            public string when;
            public float seconds;
            public string message;
            public bool unscaledTime;
        }

        [SerializeField] List<Clip> _clips = new List<Clip>();
        readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        readonly Dictionary<string, bool> _triggers = new Dictionary<string, bool>();
        readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public void AddClip(string when, float seconds, string message, bool unscaledTime = false) {
            _clips.Add(new Clip { when = when, seconds = seconds, message = message, unscaledTime = unscaledTime });
        }

        public void SetTrigger(string name) {
            _triggers[name] = true;
            Begin(name);
        }

        public void ResetTrigger(string name) {
            _triggers[name] = false;
        }

        public void SetBool(string name, bool value) {
            bool was = GetBool(name);
            _bools[name] = value;
            if (value && !was) {
                Begin(name);
            }
        }

        public bool GetBool(string name) => _bools.TryGetValue(name, out var value) && value;

        public void SetInteger(string name, int value) {
            _ints[name] = value;
        }

        public void SetFloat(string name, float value) {
            _floats[name] = value;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) {
            Begin(stateName);
        }

        public void Update(float deltaTime) {
            Engine.AdvanceClips(this, deltaTime);
        }

        void OnEnable() {
            Begin(null);
        }

        void OnDisable() {
            Engine.DropClips(this);
        }

        void Begin(string when) {
            if (_gameObject._asset || !isActiveAndEnabled) {
                return;
            }
            foreach (var clip in _clips) {
                if (clip.when == when) {
                    Engine.ScheduleClip(this, clip.seconds, clip.unscaledTime, clip.message);
                }
            }
        }
    }
}
