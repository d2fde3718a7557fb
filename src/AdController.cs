/*
 * Wraps one Adverts instance in a singleton component that stays across scene loads, so other code
 * can show rewarded and interstitial ads by the unit IDs fixed here. Init builds Adverts with this
 * component as its ICoroutable and preloads both ad kinds, and Start preloads the rewarded unit
 * again. Every public method dereferences _adverts, so none may run before Init.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Galnovia.Ads;
using Galnovia.Interfaces;
using System;

public class AdController : Galnovia.Helpers.MonoSingleton<AdController>, ICoroutable
{
    private const string AD_UNIT_ID = "YOUR_ADMOB_APP_ID";
    private const string REWARDED_AD_UNIT = "YOUR_REWARDED_AD_UNIT_ID";
    private const string INTERSTITIAL_AD_UNIT = "YOUR_INTERSTITIAL_AD_UNIT_ID";

    private Adverts _adverts;
    public override void Init()
    {
        base.Init();
        DontDestroyOnLoad(gameObject);

        // Passes this component as the ICoroutable, which is why the explicit interface members
        // below forward to MonoBehaviour's own coroutine methods.
        _adverts = new Adverts(AD_UNIT_ID, this, null, null, null);
        _adverts.PreloadRewarded(REWARDED_AD_UNIT);
        _adverts.PreloadInterstitial(INTERSTITIAL_AD_UNIT);
        Debug.Log("Ads initialized");
    }


    private void Start()
    {
        PreloadRewarded();
        
    }

    public void PreloadRewarded()
    {
        _adverts.PreloadRewarded(REWARDED_AD_UNIT);
    }

    public void ShowRewarded(string source, Action onComplete, Action onClosed, Action onFailed, Action onLoaded, Action onOpened = null)
    {
        _adverts.ShowRewarded(REWARDED_AD_UNIT, source, onComplete, onClosed, onFailed, onLoaded, onOpened);
    }

    public void ShowInterstitial()
    {
        _adverts.ShowInterstitial(INTERSTITIAL_AD_UNIT, null, null, null);
    }

    Coroutine ICoroutable.StartCoroutine(IEnumerator routine)
    {
        return StartCoroutine(routine);
    }

    void ICoroutable.StopCoroutine(Coroutine routine)
    {
        StopCoroutine(routine);
    }

    void ICoroutable.StopAllCoroutines()
    {
        StopAllCoroutines();
    }
}
