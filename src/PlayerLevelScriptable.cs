/*
 * Asset describing one player level. Designers set the cumulative experience threshold, rewards
 * and damage modifier. SetupPlayerLevelScriptable then derives per-level values from the previous
 * level, so the derived fields are only valid after that runs.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New PlayerLevelScriptable", menuName = "MergeFight/Progress/PlayerLevelScriptable", order = 104)]
public class PlayerLevelScriptable : ScriptableObject
{
	[SerializeField] private GameObject _PlayerAppearance;
	[SerializeField] private double _WholeExperienceRequired = 1000;

	[SerializeField] private double _AscendCurrency = 10;
	[SerializeField] private double _GoldCurrency = 10;

	[SerializeField] private double _GlobalDamageMod = 1;
	
	public double WholeExperienceRequired { get { return _WholeExperienceRequired; } }
	public double GoldCurrency { get { return _GoldCurrency; } }
	public double AscendCurrency { get { return _AscendCurrency; } }
	public double GlobalDamageMod { get { return _GlobalDamageMod; } }
	public GameObject PlayerAppearance { get { return _PlayerAppearance; } }

	/// <summary>
	/// Not serialized, so the ID stays -1 until setup assigns the level's index.
	/// </summary>
	private int _ID = -1;
	public int ID { get { return _ID; } }

	/// <summary>
	/// Holds -1 until setup; afterwards it is the previous level's cumulative threshold, or 0 for
	/// the first level.
	/// </summary>
	private double _wholeExperienceOfPreviousLevel = -1;
	public double WholeExperienceOfPreviousLevel { get { return _wholeExperienceOfPreviousLevel; } }

	private double _experienceRequired = -1;
	public double ExperienceRequired { get { return _experienceRequired; } }

	private double _globalDamageModDifferenceToPreviousLevel;

	private string _globalDamageModDifferenceComm;
	public string GlobalDamageModDifferenceComm { get { return _globalDamageModDifferenceComm; } }

	/// <summary>
	/// Expects the previous level's threshold and damage modifier. For example, a threshold of 1000
	/// after one of 600 gives ExperienceRequired 400.
	/// </summary>
	public void SetupPlayerLevelScriptable(int id, double wholeExperienceOfPreviousLevel, double previousGlobalDamageMod)
	{
		_ID = id;

		_wholeExperienceOfPreviousLevel = wholeExperienceOfPreviousLevel;
		_experienceRequired = _WholeExperienceRequired - _wholeExperienceOfPreviousLevel;

		// Difference in damage modifier from the previous level. For example, 1.25 after 1.0 gives
		// 0.25, which the next line shows as "+25% Spell Power".
		_globalDamageModDifferenceToPreviousLevel = _GlobalDamageMod - previousGlobalDamageMod;
		_globalDamageModDifferenceComm = "+" + Mathf.RoundToInt((float) (_globalDamageModDifferenceToPreviousLevel * 100)).ToString() + "% Spell Power";
	}
}
