/*
 * Plays game sound effects and music through one persistent component that adds its AudioSources
 * to its own GameObject. PlaySound picks a random clip from an AudioClipScriptable and routes it
 * by importance. High-importance clips get one dedicated source per distinct clip, kept in a list.
 * Other sounds share a fixed static pool of 25 slots, filled front to back and reused when idle.
 * Music plays on a serialized pair of sources. The sound and music flags are static; they are
 * loaded from PlayerPrefs when the first instance wakes, and StopSounds/ResumeSounds disable,
 * pause and restore every source together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace AudioLogic
{
    public class AudioManager : MonoBehaviour
    {
        public static bool MusicOn { get { return _musicOn; } }
        public static bool SoundOn { get { return _soundOn; } }

        /// <summary>
        /// Size of the shared effect pool, read once when the static array below is created;
        /// changing it later does not resize that array.
        /// </summary>
        static int SOURCE_COUNT_STANDARD = 25;

        /// <summary>
        /// Set by the first Awake; the static play, music and toggle methods dereference it, so
        /// calling them before any AudioManager has woken throws a NullReferenceException.
        /// </summary>
        public static AudioManager Instance;
        const int THRESHOLD_MUSIC_CHANGE = 2;
        const int THRESHOLD_MUSIC_MUSTCHANGE = 2;

        const float MUSIC_STANDARD_VOLUME = 0.45f;
        /// <summary>
        /// Volume given to every effect AudioSource this class creates; reused pool slots keep it.
        /// </summary>
        const float SOUND_STANDARD_VOLUME = 0.32f;

        int loopSoundsCount = 0;

        int _counterMusicChange = 0;

        /// <summary>
        /// Holds one AudioSource per distinct high-importance clip. Entries are added by
        /// PlayPrioritySound and not removed here, so the list grows with the number of different
        /// clips played.
        /// </summary>
        List<AudioSource> efxSourceImportant = new List<AudioSource>();

        /// <summary>
        /// Static pool shared by normal and no-matter-what sounds. Slots are filled strictly in
        /// index order, so once a null is found every later slot is null too; the Stop/Resume loops
        /// rely on this to break early.
        /// </summary>
        static AudioSource[] efxSourceCommon = new AudioSource[SOURCE_COUNT_STANDARD];

        /// <summary>
        /// Two music sources assigned in the Inspector; PlayMusic only uses index 0, while
        /// StopSounds and ResumeSounds pause and unpause both.
        /// </summary>
        [SerializeField]
        AudioSource[] _MusicSource = new AudioSource[2];

        /// <summary>
        /// Bounds for the random pitch set on each play, so with the defaults a clip plays at 95%
        /// to 105% speed; the float Random.Range includes both ends.
        /// </summary>
        public float lowPitchRange = .95f;
        public float highPitchRange = 1.05f;

        /// <summary>
        /// Static so the flags outlive any instance and can be read through MusicOn/SoundOn; they
        /// read as on until LoadSettings runs.
        /// </summary>
        static bool _musicOn = true;
        static bool _soundOn = true;

        bool _isPlayerWantSound = true;

        int _importantCurrentAudioSource = SOURCE_COUNT_STANDARD;

        // Awake is always called before any Start functions
        void Awake()
        {
            // Check if instance already exists
            if (Instance == null)
            {
                // if not, set instance to this
                Instance = this;
                // DontDestroyOnLoad on a component applies to its GameObject, keeping the manager
                // and every AudioSource it added alive across scene changes.
                DontDestroyOnLoad(Instance);
                // Only the first instance loads settings, so later duplicates cannot reset the
                // flags; a duplicate loses only this component, not its GameObject.
                LoadSettings();
            }
            // If instance already exists and it's not this:
            else
            {
                // Then destroy this. This enforces our singleton pattern, meaning there can only ever be one instance of an AudioManager.
                Destroy(this);
            }
        }

        /// <summary>
        /// AudioClips are passed using a scriptable object.
        /// </summary>
        /// <param name="audioScriptable"></param>
        public static void PlaySound(AudioClipScriptable audioScriptable)
        {
            // The integer Random.Range excludes its upper bound, so with Length 3 the index is 0,
            // 1 or 2. If that index falls outside Clips, for example index 0 on an empty array,
            // the IndexOutOfRangeException is caught and Length is logged instead of the error
            // propagating.
            try
            {
                Instance.PlaySound(audioScriptable.Clips[Random.Range(0, audioScriptable.Length)],
                    audioScriptable.Importance,
                    audioScriptable.IsRepeating,
                    audioScriptable.AudioGroup);
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.LogError("Length: " + audioScriptable.Length);
            }
        }



        /// <summary>
        /// Plays audio clip based on soundImportance
        /// </summary>
        /// <param name="audioClip">Audio clip to use</param>
        /// <param name="soundImportance">Importance</param>
        /// <param name="bRepeat">Determines if sound loop</param>
        /// <param name="mixerGroup">Audio mixer group to output to</param>
        void PlaySound(AudioClip audioClip, SoundImportance soundImportance, bool bRepeat, AudioMixerGroup mixerGroup)
        {
            // With sound off the request is dropped, not queued, so turning sound back on will not
            // play it.
            if (_soundOn)
            {
                switch (soundImportance)
                {
                    // High importance goes to the dedicated per-clip sources; low and any other
                    // value share the common pool.
                    case SoundImportance.high:
                        Instance.PlayPrioritySound(audioClip, bRepeat, mixerGroup);
                        break;
                    case SoundImportance.low:
                        PlayNormalSound(audioClip, bRepeat, mixerGroup);
                        break;
                    default:
                        PlayNormalSound(audioClip, bRepeat, mixerGroup);
                        break;
                }
            }
        }

        public static void PlaySoundsNoMatterWhat(AudioClipScriptable audioScriptable)
        {
            // Passes a single chosen clip, so the single-AudioClip overload runs; with no catch
            // here, an index outside Clips throws to the caller.
            Instance.PlaySoundsNoMatterWhat(audioScriptable.Clips[Random.Range(0, audioScriptable.Length)], audioScriptable.Importance, audioScriptable.AudioGroup);
        }

        void PlaySoundsNoMatterWhat(AudioClip[] audioClips, SoundImportance soundImportance, AudioMixerGroup audioType)
        {
            // Picks one clip from the array at random and plays it through the single-clip
            // overload below.
            PlaySoundsNoMatterWhat(audioClips[Random.Range(0, audioClips.Length)], soundImportance, audioType);
        }

        /// <summary>
        /// Uses the common pool, but unlike PlayNormalSound it never restarts a slot that already
        /// holds the same clip, so repeated calls can overlap copies of one clip. Sources created
        /// here get no mixer group and keep the default loop setting.
        /// </summary>
        void PlaySoundsNoMatterWhat(AudioClip audioClip, SoundImportance soundImportance, AudioMixerGroup audioType)
        {
            if (_soundOn)
            {
                for (int index = 0; index < efxSourceCommon.Length; index++)
                {
                    if (efxSourceCommon[index] == null)
                    {
                        efxSourceCommon[index] = Instance.gameObject.AddComponent<AudioSource>();
                        efxSourceCommon[index].volume = SOUND_STANDARD_VOLUME;
                        efxSourceCommon[index].clip = audioClip;
                        efxSourceCommon[index].pitch = Random.Range(Instance.lowPitchRange, Instance.highPitchRange);
                        efxSourceCommon[index].playOnAwake = false;
                        efxSourceCommon[index].Play();
                        return;
                    }
                }

                // Reached only when all 25 slots exist. The first idle slot is reused and keeps
                // its previous mixer group and loop flag; if every slot is playing, the sound is
                // dropped.
                for (int index = 0; index < efxSourceCommon.Length; index++)
                {
                    if (efxSourceCommon[index].isPlaying == false)
                    {
                        efxSourceCommon[index].clip = audioClip;
                        efxSourceCommon[index].pitch = Random.Range(Instance.lowPitchRange, Instance.highPitchRange);
                        efxSourceCommon[index].Play();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Each distinct clip gets exactly one source. A repeat request restarts that existing
        /// source from the beginning with its original pitch, loop flag and mixer group instead of
        /// layering a second copy.
        /// </summary>
        void PlayPrioritySound(AudioClip audioClip, bool bRepeat, AudioMixerGroup mixerGroup)
        {
            for (int index = 0; index < efxSourceImportant.Count; index++)
            {
                if (efxSourceImportant[index].clip == audioClip)
                {
                    efxSourceImportant[index].Play();
                    return;
                }
            }

            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.outputAudioMixerGroup = mixerGroup;
            audioSource.volume = SOUND_STANDARD_VOLUME;
            audioSource.clip = audioClip;
            audioSource.pitch = Random.Range(lowPitchRange, highPitchRange);
            audioSource.playOnAwake = false;
            audioSource.loop = bRepeat;
            audioSource.Play();
            efxSourceImportant.Add(audioSource);
        }

        /// <summary>
        /// Stops the first high-importance source whose clip matches, whether or not it loops; pool
        /// sources playing the same clip are not affected.
        /// </summary>
        public void DisableLoopedSound(AudioClip audioClip)
        {
            for (int index = 0; index < efxSourceImportant.Count; index++)
            {
                if (efxSourceImportant[index].clip == audioClip)
                {
                    efxSourceImportant[index].Stop();
                    return;
                }
            }
        }

        public void DisableLoopedSoundsInvoke()
        {
            // Invoke resolves the method by its name string, so renaming DisableLoopedSounds
            // breaks this call without a compile error.
            Invoke("DisableLoopedSounds", 0.1f);
        }

        public void DisableLoopedSounds()
        {
            // Only the high-importance list is scanned, so looping sounds started through the
            // common pool keep playing.
            foreach (AudioSource source in efxSourceImportant)
            {
                if (source.loop)
                {
                    source.Stop();
                }
            }
        }

        /// <summary>
        /// Creates and plays audio source on game object.
        /// </summary>
        void PlayNormalSound(AudioClip audioClip, bool bRepeat, AudioMixerGroup mixerGroup)
        {
            // Slots are scanned in order: the first null slot gets a new source, and a slot
            // already holding this clip is restarted with a fresh pitch. Because slots fill front
            // to back, reaching a null means no earlier slot had the clip; for example, with slots
            // 0–2 filled and slot 1 holding the clip, slot 1 replays and slot 3 stays empty.
            for (int index = 0; index < efxSourceCommon.Length; index++)
            {
                if (efxSourceCommon[index] == null)
                {
                    efxSourceCommon[index] = gameObject.AddComponent<AudioSource>();
                    efxSourceCommon[index].outputAudioMixerGroup = mixerGroup;
                    efxSourceCommon[index].volume = SOUND_STANDARD_VOLUME;
                    efxSourceCommon[index].clip = audioClip;
                    efxSourceCommon[index].pitch = Random.Range(lowPitchRange, highPitchRange);
                    efxSourceCommon[index].playOnAwake = false;
                    efxSourceCommon[index].loop = bRepeat;
                    efxSourceCommon[index].Play();
                    return;
                }
                // A matching slot keeps the mixer group and loop flag from when it was set up,
                // even if this call passes different ones.
                if (efxSourceCommon[index].clip == audioClip)
                {
                    efxSourceCommon[index].pitch = Random.Range(lowPitchRange, highPitchRange);
                    efxSourceCommon[index].Play();
                    return;
                }
            }

            // Every slot exists and none holds this clip, so the first idle one is reused,
            // swapping only clip and pitch; if all are playing, the sound is dropped.
            for (int index = 0; index < efxSourceCommon.Length; index++)
            {
                if (efxSourceCommon[index].isPlaying == false)
                {
                    efxSourceCommon[index].clip = audioClip;
                    efxSourceCommon[index].pitch = Random.Range(lowPitchRange, highPitchRange);
                    efxSourceCommon[index].Play();
                    return;
                }
            }
        }

        public static void PlayMusic(AudioClipScriptable scriptable)
        {
            // The whole Clips array is passed on and the private overload makes the random choice;
            // Length is not consulted here.
            Instance.PlayMusic(scriptable.Clips);
        }

        /// <summary>
        /// Plays a single track from the array of audio clips, using 1st audio source.
        /// </summary>
        /// <param name="clips">Audio clips</param>
        void PlayMusic(params AudioClip[] clips)
        {
            // The integer Random.Range excludes the top, so every clip can be chosen, but an empty
            // array yields index 0 and throws. The chosen clip replaces whatever music source 0
            // was playing.
            int clipIndex = UnityEngine.Random.Range(0, clips.Length);
            _MusicSource[0].clip = clips[clipIndex];
            _MusicSource[0].Play();
        }

        /// <summary>
        /// Sets the audio source volume.
        /// </summary>
        public void SetVolume(AudioSource source, float vol)
        {
            source.volume = vol;
        }

        /// <summary>
        /// Stops all audio sources.
        /// </summary>
        public void StopSounds()
        {
            // Only disables and pauses; _soundOn is left unchanged, so PlaySound keeps creating
            // and playing sources unless ToggleSoundOn also clears the flag.
            _isPlayerWantSound = false;

            // Disabling a component halts its playback; the break relies on the pool's
            // front-to-back fill order.
            for (int index = 0; index < efxSourceCommon.Length; index++)
            {
                if (efxSourceCommon[index] != null)
                {
                    efxSourceCommon[index].enabled = false;
                }
                else
                {
                    break;
                }
            }

            for (int index = 0; index < efxSourceImportant.Count; index++)
            {
                efxSourceImportant[index].enabled = false;
            }
            // Music is paused rather than disabled so UnPause continues from the same position.
            for (int index = 0; index < _MusicSource.Length; index++)
            {
                if (_MusicSource[index] != null)
                {
                    _MusicSource[index].Pause();
                }
            }
        }

        /// <summary>
        /// Resume sounds
        /// </summary>
        public void ResumeSounds()
        {
            _isPlayerWantSound = true;
            // Effect sources created here have playOnAwake off, so re-enabling them does not
            // replay anything; only music picks up where it paused.
            for (int index = 0; index < efxSourceCommon.Length; index++)
            {
                if (efxSourceCommon[index] != null)
                {
                    efxSourceCommon[index].enabled = true;
                }
                else
                {
                    break;
                }
            }

            for (int index = 0; index < efxSourceImportant.Count; index++)
            {
                efxSourceImportant[index].enabled = true;
            }
            for (int index = 0; index < _MusicSource.Length; index++)
            {
                if (_MusicSource[index] != null)
                {
                    _MusicSource[index].UnPause();
                }
            }
        }


        /// <summary>
        /// Toggle sound effects and optionally save settings
        /// </summary>
        /// <param name="val">Toggle on/off</param>
        /// <param name="saveSettings">Save settings or not</param>
        public static void ToggleSoundOn(bool val, bool saveSettings)
        {
            // Stop or Resume runs before _soundOn changes, and runs even when the flag already has
            // that value; for example, ToggleSoundOn(true, false) while on still re-enables all
            // sources and unpauses music.
            if (val)
            {
                Instance.ResumeSounds();
            }
            else
            {
                Instance.StopSounds();
            }
            _soundOn = val;

            // When saveSettings is false, the new value lasts only until the next LoadSettings
            // call.
            if (saveSettings)
                SaveSettings();
        }

        /// <summary>
        /// PlayerPrefs keys; renaming them makes previously stored choices unreadable.
        /// </summary>
        const string PREFSNAME_SOUND_ON = "_soundOn";
        const string PREFSNAME_MUSIC_ON = "_musicOn";

        public static void LoadSettings()
        {
            // A missing key returns the default 1, so both flags start on for a fresh install; any
            // stored value other than 1 reads as off.
            _soundOn = PlayerPrefs.GetInt(PREFSNAME_SOUND_ON, 1) == 1;
            _musicOn = PlayerPrefs.GetInt(PREFSNAME_MUSIC_ON, 1) == 1;
        }

        public static void SaveSettings()
        {
            PlayerPrefs.SetInt(PREFSNAME_SOUND_ON, _soundOn ? 1 : 0);
            PlayerPrefs.SetInt(PREFSNAME_MUSIC_ON, _musicOn ? 1 : 0);
            // PlayerPrefs.Save writes to disk now instead of waiting for the application to quit.
            PlayerPrefs.Save();
        }
    }
}
