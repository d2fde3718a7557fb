/*
 * Level-up popup that shows the old and new level, rewards and a filling bar, then hands control
 * back to the fight. ShowPlayerLevelUpPopup stores the level, measures the protagonist camera area
 * and activates the object. Animator events follow: Evt_IntroFinished starts the fill, and
 * Evt_SwitchModel may swap the protagonist. Evt_ClosePopup or the back button resumes play, and
 * _active and _modelUpdated keep each close and model swap to once per popup.
 */
using System.Collections;
using System.Collections.Generic;
using Galnovia.Helpers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerLevelUpPopup : MonoBehaviour
{
	[SerializeField] private Animator _MainAnimator;
	
	[SerializeField] private Text _PreviousLevelAmount;
	[SerializeField] private Image _LevelAmountFill;
	[SerializeField] private Text _LevelAmount;
    
    [SerializeField] private Text _GoldCurrencyAmount;
    [SerializeField] private Text _DamageAmount;
    
    [SerializeField] private AnimationCurve _PlayerLevelUpAmountGoingUpAnimationCurve;
    [SerializeField] private float _PlayerLevelUpAmountGoingUpDuration = 1;

    /// <summary>
    /// The four edges of the on-screen hole; their positions define ProtagonistCameraRect.
    /// </summary>
    [SerializeField] private RectTransform _HoleTop;
    [SerializeField] private RectTransform _HoleBottom;
    [SerializeField] private RectTransform _HoleLeft;
    [SerializeField] private RectTransform _HoleRight;

	private PlayerLevelScriptable _lastScriptable;
	private IEnumerator _fillCoroutine;

	private bool _active = false;
	public bool IsActive { get { return _active; }}
	
	private bool _modelUpdated = false;
	
	private Rect _protagonistCameraRect;
	public Rect ProtagonistCameraRect { get { return _protagonistCameraRect; } }
	private Vector2 _protagonistCameraRectHelper;
	
    /// <summary>
    /// Converts each edge to screen space (a null camera is used for screen-space overlay
    /// canvases), then to the fight camera's viewport. Left and bottom give x and y, and right
    /// minus left and top minus bottom give the size. For example, edges at 0.2 and 0.8 give x 0.2
    /// and width 0.6.
    /// </summary>
    private void SetProtagonistCameraRect()
    {
	    _protagonistCameraRectHelper = RectTransformUtility.WorldToScreenPoint(null, _HoleLeft.position);
	    _protagonistCameraRectHelper = GameLogic.CurrentFightManager.MainFightCameraController.MainCamera.ScreenToViewportPoint(_protagonistCameraRectHelper);
	    _protagonistCameraRect.x = _protagonistCameraRectHelper.x;
	    
	    _protagonistCameraRectHelper = RectTransformUtility.WorldToScreenPoint(null, _HoleRight.position);
	    _protagonistCameraRectHelper = GameLogic.CurrentFightManager.MainFightCameraController.MainCamera.ScreenToViewportPoint(_protagonistCameraRectHelper);
	    _protagonistCameraRect.width = _protagonistCameraRectHelper.x - _protagonistCameraRect.x;
	    
	    _protagonistCameraRectHelper = RectTransformUtility.WorldToScreenPoint(null, _HoleBottom.position);
	    _protagonistCameraRectHelper = GameLogic.CurrentFightManager.MainFightCameraController.MainCamera.ScreenToViewportPoint(_protagonistCameraRectHelper);
	    _protagonistCameraRect.y = _protagonistCameraRectHelper.y;
	    
	    _protagonistCameraRectHelper = RectTransformUtility.WorldToScreenPoint(null, _HoleTop.position);
	    _protagonistCameraRectHelper = GameLogic.CurrentFightManager.MainFightCameraController.MainCamera.ScreenToViewportPoint(_protagonistCameraRectHelper);
	    _protagonistCameraRect.height = _protagonistCameraRectHelper.y - _protagonistCameraRect.y;
    }
    
    public void ShowPlayerLevelUpPopup(PlayerLevelScriptable levelToShow)
	{
		SetProtagonistCameraRect();
		
		_lastScriptable = levelToShow;
		// The popup shows the level's ID as the old level and ID + 1 as the new one.
		_PreviousLevelAmount.text = _lastScriptable.ID.ToString();
		_LevelAmount.text = (_lastScriptable.ID + 1).ToString();
		
		_GoldCurrencyAmount.text = _lastScriptable.GoldCurrency.ToStringWithSuffixArray(GameLogic.CurrentInGameUI.SuffixArray, "0.#", 3);
		_DamageAmount.text = _lastScriptable.GlobalDamageModDifferenceComm;
		
		_modelUpdated = false;
		
		gameObject.SetActive(true);
		// A tiny update makes the animator apply its first frame now that the object is active
		// again.
		_MainAnimator.Update(0.0001f);
		
		_active = true;
	}
	
	public void Evt_ClosePopup()
	{
		AudioLogic.AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound);
		
		// Calls while inactive only play the click sound, so a double close or back press does
		// nothing more.
		if (_active)
		{
			// If the model-switch event never fired, the protagonist is still replaced here, so it
			// changes exactly once per popup.
			if (!_modelUpdated)
			{
				GameLogic.CurrentFightManager.SetNewProtagonist();
			}
			
			GameLogic.CurrentFightManager.PlayerLevelUpResumeFighting();
			GameLogic.CurrentFightManager.TurnProtagonistCam(false);
			
			GameLogic.CurrentInGameUI.ShowDamageAmount();
			GameLogic.CurrentInGameUI.ShowLevelBar();
			
			_active = false;
			GameLogic.CurrentMergeManager.BoardUsable();
			
			gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Needs ShowPlayerLevelUpPopup to have run first, because _lastScriptable is read below.
	/// </summary>
	public void Evt_IntroFinished()
	{
		GameLogic.CurrentFightManager.TurnProtagonistCam(true);

		// Stopping any earlier fill keeps a single coroutine writing to the bar.
		if (_fillCoroutine != null)
		{
			StopCoroutine(_fillCoroutine);
		}

		_fillCoroutine = FillCoroutine();
		StartCoroutine(_fillCoroutine);
		
		GameLogic.CurrentInGameUI.HideLevelBar();
		GameLogic.CurrentInGameUI.HideDamageAmount();
		
		GameLogic.CurrentInGameUI.UpdateExperience(GameLogic.ExperienceFillAmount);
		GameLogic.CurrentInGameUI.UpdatePlayerLevel(_lastScriptable.ID - 1, _lastScriptable.ID, true, false);
	}
	
	public void Evt_SwitchModel()
	{
		GameLogic.CurrentFightManager.SetNewProtagonist();
		_modelUpdated = true;
	}

	/// <summary>
	/// The do-while runs at least one frame. LerpUnclamped from 0 to 1 returns the curve value
	/// itself, so a curve that overshoots can push the fill past full. With a duration of 1 at 60
	/// fps it lasts about 60 frames, then snaps to full.
	/// </summary>
	private IEnumerator FillCoroutine()
	{
		float t = 0;
		float eval = 0;

		do
		{
			t += Time.deltaTime;
			eval = t / _PlayerLevelUpAmountGoingUpDuration;
			_LevelAmountFill.fillAmount = Mathf.LerpUnclamped(0, 1, _PlayerLevelUpAmountGoingUpAnimationCurve.Evaluate(eval));
            
			yield return null;
		} while (eval < 1);
        
		_LevelAmountFill.fillAmount = 1;
		// Moves the animator to its next state and updates it at once; the particle effect starts
		// 0.1 s later.
		_MainAnimator.SetTrigger("Continue");
		_MainAnimator.Update(0.0001f);
		
		yield return new WaitForSeconds(0.1f);
		GameLogic.CurrentFightManager.PlayLevelUpParticle();
	}
	
	public void BackButtonLogic()
    {
		Evt_ClosePopup();
    }
}
