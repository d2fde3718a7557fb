/*
 * Asset holding a set of audio clips with the mixer group, importance level and repeat flag they
 * share; Length reports how many clips the array holds, and the properties only expose the
 * serialized values.
 */
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu(fileName = "AudioClipObject", menuName = "MergeFight/Audio/AudioScriptable", order = 107)]
public class AudioClipScriptable : ScriptableObject
{
    [SerializeField] private AudioClip[] _AudioClips;
    public AudioClip[] Clips { get { return _AudioClips; } }
    public int Length { get { return _AudioClips.Length; } }
    [SerializeField] private AudioMixerGroup _AudioMixerGroup;
    public AudioMixerGroup AudioGroup { get { return _AudioMixerGroup; } }

    [SerializeField] private SoundImportance _SoundImportance;
    public SoundImportance Importance { get { return _SoundImportance; } }
    
    [SerializeField] private bool _IsRepeatable;
    public bool IsRepeating { get { return _IsRepeatable; } }
}
