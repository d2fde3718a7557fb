/// <summary>
/// How AudioManager treats a sound when it is asked to play it.
/// </summary>
public enum SoundImportance {
    low,
    high
}
