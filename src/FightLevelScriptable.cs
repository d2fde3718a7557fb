/*
 * An asset for one fight level that holds its waves. Setup stores the level's index within its
 * world and calls SetupWave on each wave in array order.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New LevelScriptable", menuName = "MergeFight/Progress/LevelScriptable", order = 103)]
public class FightLevelScriptable : ScriptableObject
{
    [SerializeField]
    private WaveScriptable[] _WaveScriptables;

    /// <summary>
    /// Stays -1 until SetupFightLevelScriptable assigns it.
    /// </summary>
    private int _IDInWorld = -1;

    public WaveScriptable[] WaveScriptables
    {
        get
        {
            return _WaveScriptables;
        }
    }

    public int IDInWorld
    {
        get
        {
            return _IDInWorld;
        }
    }

    public void SetupFightLevelScriptable(int newIDInWorld)
    {
        _IDInWorld = newIDInWorld;
        for (int i = 0; i < _WaveScriptables.Length; i++)
        {
            _WaveScriptables[i].SetupWave();
        }
    }
}
