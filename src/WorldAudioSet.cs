/*
 * Bundles a fixed set of AudioClipScriptable references in one asset: music, button, chest, shop
 * gift, popup and purchase sounds, plus a set of merge sounds. Fields are filled in the Inspector
 * and exposed through read-only properties, so callers can pass them straight to
 * AudioManager.PlaySound or PlayMusic.
 */
using UnityEngine;
using AudioLogic;

/// <summary>
/// Adds an entry to the Create asset menu so new sets can be made in the Editor; order positions it
/// among other entries.
/// </summary>
[CreateAssetMenu(fileName = "WorldAudioSet", menuName = "MergeFight/Audio/WorldAudioSet", order = 108)]
public class WorldAudioSet: ScriptableObject
{
    [SerializeField] private AudioClipScriptable _Music;
    [SerializeField] private AudioClipScriptable _MainButtonSound;
    [SerializeField] private AudioClipScriptable _ChestOpen;
    [SerializeField] private AudioClipScriptable _ShopGiftOpen;
    [SerializeField] private AudioClipScriptable _ButtonClick;

    [SerializeField] private AudioClipScriptable[] _MergeSound;

    [SerializeField] AudioClipScriptable _NormalPopup;
    [SerializeField] AudioClipScriptable _ErrorPopup;

    [SerializeField] private AudioClipScriptable _BuyGem;
    [SerializeField] private AudioClipScriptable _BuyTile;

    public AudioClipScriptable Music { get => _Music; }
    public AudioClipScriptable MainButtonSound { get => _MainButtonSound; }
    public AudioClipScriptable ChestOpen { get => _ChestOpen; }
    public AudioClipScriptable ShopGiftOpen { get => _ShopGiftOpen; }
    public AudioClipScriptable ButtonClick { get => _ButtonClick; }
    /// <summary>
    /// Returns the serialized array itself, so callers can change its elements in the asset.
    /// </summary>
    public AudioClipScriptable[] MergeSounds { get => _MergeSound; }
    public AudioClipScriptable NormalPopup { get => _NormalPopup; }
    public AudioClipScriptable ErrorPopup { get => _ErrorPopup; }
    public AudioClipScriptable BuyGem { get => _BuyGem; }
    public AudioClipScriptable BuyTile { get => _BuyTile; }
}
