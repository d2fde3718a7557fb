// Stand-in for UnityEngine's asset and renderer holders: Sprite, SpriteRenderer, ParticleSystem,
// AudioSource, AudioClip and AudioMixerGroup. Nothing is drawn or heard; they keep their state.
using System;
using UnityEngine.Audio;

namespace UnityEngine {
    public class Sprite : Object {
        public Sprite(string name) {
            this.name = name;
        }
    }

    public class SpriteRenderer : Component {
        public Sprite sprite;
        public int sortingOrder;
    }

    public class ParticleSystem : Component {
        private bool _playing;

        public bool isPlaying => _playing;

        public void Play() {
            _playing = true;
        }

        public void Stop() {
            _playing = false;
        }

        public void Clear() {
        }
    }

    public class AudioClip : Object {
        private readonly float _length;

        public AudioClip(string name, float length) {
            this.name = name;
            _length = length;
        }

        public float length => _length;
    }

    public class AudioSource : MonoBehaviour {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public AudioMixerGroup outputAudioMixerGroup;

        private bool _playing;
        private bool _paused;
        private float _startTime;
        private float _pausedPosition;

        public bool isPlaying {
            get {
                if (!_playing || _paused || !isActiveAndEnabled || clip == null) {
                    return false;
                }
                // Play time counts unscaled seconds and ignores pitch, so a 2 s clip stops
                // reporting playing 2 s after Play at any pitch, whereas in Unity pitch changes
                // playback speed.
                return loop || Time.unscaledTime - _startTime < clip.length;
            }
        }

        public void Play() {
            if (!isActiveAndEnabled || clip == null) {
                // Unity warns when a disabled source is played; this stub returns silently.
                return;
            }
            _playing = true;
            _paused = false;
            _startTime = Time.unscaledTime;
        }

        public void Stop() {
            _playing = false;
            _paused = false;
        }

        public void Pause() {
            if (_playing && !_paused) {
                _paused = true;
                _pausedPosition = Time.unscaledTime - _startTime;
            }
        }

        public void UnPause() {
            if (_playing && _paused) {
                _paused = false;
                _startTime = Time.unscaledTime - _pausedPosition;
            }
        }

        private void OnEnable() {
            if (playOnAwake) {
                Play();
            }
        }

        private void OnDisable() {
            Stop();
        }
    }
}

namespace UnityEngine.Audio {
    public class AudioMixerGroup : Object {
        public AudioMixerGroup(string name) {
            this.name = name;
        }
    }
}
