/*
 * An asset for one ascend level: the wave required and an ascend currency amount, plus an ID
 * assigned during setup.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New PlayerAscendLevelScriptable", menuName = "MergeFight/Progress/PlayerAscendLevelScriptable", order = 105)]
public class PlayerAscendLevelScriptable : ScriptableObject
{
    /// <summary>
    /// Stored as double, like the currency amount, rather than as an integer.
    /// </summary>
    [SerializeField]
    private double _WaveRequired = 10;
    [SerializeField]
    private double _AscendCurrency = 10;

    /// <summary>
    /// Stays -1 until SetupPlayerAscendLevelScriptable assigns it.
    /// </summary>
    private int _ID = -1;

    public double WaveRequired
    {
        get
        {
            return _WaveRequired;
        }
    }

    public double AscendCurrency
    {
        get
        {
            return _AscendCurrency;
        }
    }

    public int ID
    {
        get
        {
            return _ID;
        }
    }

    public void SetupPlayerAscendLevelScriptable(int id)
    {
        _ID = id;
    }
}
