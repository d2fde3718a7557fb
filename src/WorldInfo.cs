/*
 * Scene component describing one world: its fight levels, tile sprites and audio set. Awake
 * registers it with ProgressInfo as the current world and gives each fight level its index, and
 * OnDestroy unregisters it. The audio properties forward to the serialized WorldAudioSet, so other
 * code reads sounds through ProgressInfo.WorldInfo.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class WorldInfo : MonoBehaviour
{
    [SerializeField] private WorldScriptable _MyWorld;
    
    [Header("Fight Levels")]
    [SerializeField] [ContextMenuItem("Check percentages","SetCumulativePercentages")] private FightLevelScriptable[] _FightLevels;
    public FightLevelScriptable[] FightLevels { get { return _FightLevels; } }

    [Header("Tiles")] 
    [SerializeField] private Sprite _TileMainSprite;
    public Sprite TileMainSprite { get { return _TileMainSprite; } }
    [SerializeField] private Sprite _TileGrassSprite;
    public Sprite TileGrassSprite { get { return _TileGrassSprite; } }

    [Header("Audio")] 
    [SerializeField] private WorldAudioSet _WorldAudioSet;
    public AudioClipScriptable Music { get { return _WorldAudioSet.Music; } }
    public AudioClipScriptable MainButtonSound { get { return _WorldAudioSet.MainButtonSound; } }
    public AudioClipScriptable ChestOpenSound { get { return _WorldAudioSet.ChestOpen; } }
    public AudioClipScriptable ShopGiftOpenSound { get { return _WorldAudioSet.ShopGiftOpen; } }
    public AudioClipScriptable ButtonClickSound { get { return _WorldAudioSet.ButtonClick; } }
    public AudioClipScriptable[] MergeSounds { get { return _WorldAudioSet.MergeSounds; } }
    public AudioClipScriptable NormalPopupSound { get { return _WorldAudioSet.NormalPopup; } }
    public AudioClipScriptable ErrorPopupSound { get { return _WorldAudioSet.ErrorPopup; } }
    public AudioClipScriptable BuyGemSound { get { return _WorldAudioSet.BuyGem; } }
    public AudioClipScriptable BuyTileSound { get { return _WorldAudioSet.BuyTile; } }
    
    private void Awake()
    {
        // Registering first makes this the current world before the fight levels are set up.
        ProgressInfo.RegisterWorldProgressInfo(this);

        SetupFightLevelScriptables();
    }

    private void OnDestroy()
    {
        // Clears the registration only if this is still the current world.
        ProgressInfo.UnregisterWorldProgressInfo(this);
    }

    private void SetupFightLevelScriptables()
    {
        // Each fight level receives its position in the array as its index.
        for (int i = 0; i < FightLevels.Length; i++)
        {
            FightLevels[i].SetupFightLevelScriptable(i);
        }
    }
}
