/*
 * Shows ads from AdController together with on-screen popups. A rewarded ad puts up a "Loading
 * video..." popup, which is destroyed when the ad is granted, closed or fails, or when the extra
 * loading callback fires. A failed ad also gets a failure popup. An interstitial runs only when
 * its remote config flag is on: a "commercial break" popup shows for 0.8 seconds, then the ad is
 * requested. This class is not a MonoBehaviour, so the delay runs as a coroutine on the
 * ICoroutable host given to the constructor. Each popup field is set to null once its object is
 * destroyed, so every new request can clear what the previous one left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AudioLogic;
using Galnovia.Interfaces;
using UnityEngine;

/// <summary>
/// Object that is using SDK methods to display ads
/// </summary>
public class AdsDisplayer
{
    #region Variables
    private ICoroutable _coroutinesHost;
    // Interstitial
    private Coroutine _interstitialCoroutine;

    // Rewarded
    private MergeGenericPopup _loadingRewardedPopup;
    private MergeGenericPopup _commercialBreakPopup;

    #endregion

    public AdsDisplayer(ICoroutable coroutinesHost)
    {
        _coroutinesHost = coroutinesHost;
	}

    #region Rewarded
    public void ShowRewarded(string source, Action onComplete, Action onClosed, Action onFailed)
    {
        // An earlier loading popup is destroyed first; otherwise the field would be overwritten
        // and that popup would stay on screen with nothing left to remove it.
        KillLoadingRewardedPopup();
        _loadingRewardedPopup = MergePopupManager.Instance.ShowGenericPopup(MergePopupManager.MergePopupManagerGenericPopupSound.POSITIVE, "LOADING", "Loading video...");
        // Each wrapper removes the loading popup before it calls the caller's callback, and
        // callers may pass null. The fifth argument is a separate callback that only removes the
        // loading popup.
        AdController.Instance.ShowRewarded(source,
            () => { RewardGranted(); onComplete?.Invoke(); },
            () => { RewardClosed(); onClosed?.Invoke(); },
            () => { RewardFailed(); onFailed?.Invoke(); },
            KillRewardLoading);
    }
    #endregion

    #region Interstitial
    public void ShowInterstitialAttempt()
    {
        // The flag is read on every attempt. Its default, VARIABLE_INTERSTITIALS_ENABLED, is
        // false, so interstitials stay off unless remote config turns them on.
        if (!FirebaseRemoteConfig.GetConfigValue(RemoteConfigVariables.PROPERTY_INTERSTITIALS_ENABLED).BooleanValue)
        {
            return;
        }

        // Cancels a pending attempt, so two calls within 0.8 s give one popup and one ad instead
        // of two.
        KillInterstitial();
        _commercialBreakPopup = MergePopupManager.Instance.ShowGenericPopup(MergePopupManager.MergePopupManagerGenericPopupSound.POSITIVE, "COMMERCIAL BREAK", "An ad is coming up...");
        _interstitialCoroutine = _coroutinesHost.StartCoroutine(InterstitialCoroutine());
    }

    private IEnumerator InterstitialCoroutine()
    {
        yield return new WaitForSeconds(.8f);
        KillCommercialBreakPopup();
        // The handle is cleared before the ad is shown, so a later KillInterstitialCoroutine does
        // not try to stop a coroutine that has already finished.
        _interstitialCoroutine = null;
        AdController.Instance.ShowInterstitial();
    }

    private void KillInterstitial()
    {
        KillCommercialBreakPopup();
        KillInterstitialCoroutine();
    }

    private void KillInterstitialCoroutine()
    {
        if (_interstitialCoroutine != null)
        {
            _coroutinesHost.StopCoroutine(_interstitialCoroutine);
            _interstitialCoroutine = null;
        }
    }

    private void KillCommercialBreakPopup()
    {
        if (_commercialBreakPopup != null)
        {
            UnityEngine.Object.Destroy(_commercialBreakPopup.gameObject);
            _commercialBreakPopup = null;
        }
    }
    #endregion

    #region PopupHandling
    //Rewarded
    private void RewardGranted()
    {
        KillLoadingRewardedPopup();
    }

    private void RewardClosed()
    {
        KillLoadingRewardedPopup();
    }

    private void RewardFailed()
    {
        KillLoadingRewardedPopup();
        // The popup's single button hides it and plays the world's button-click sound.
        MergePopupManager.Instance.ShowGenericPopup(MergePopupManager.MergePopupManagerGenericPopupSound.NEGATIVE, "FAILURE", "Video failed to complete!",
            new MergeGenericPopup.ButtonAction { name = "OOH...", hideOnClick = true, action = () => { AudioManager.PlaySound(ProgressInfo.WorldInfo.ButtonClickSound); } });
    }

    private void KillRewardLoading()
    {
        KillLoadingRewardedPopup();
    }

    private void KillLoadingRewardedPopup()
    {
        if (_loadingRewardedPopup != null)
        {
            UnityEngine.Object.Destroy(_loadingRewardedPopup.gameObject);
            _loadingRewardedPopup = null;
        }
    }
    #endregion
}
