#if UNITY_EDITOR || UNITY_IOS || UNITY_ANDROID
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using GoogleMobileAds.Api.Mediation;
using Galnovia.Interfaces;
using Galnovia.Helpers;

namespace Galnovia.Ads
{

	public class Adverts  
	{   
		private const float REWARDED_TIMEOUT = 60f;
		private const float INTERSTITIAL_TIMEOUT = 4f;
		private const int INTERSTITIAL_MAX_LOAD_ON_FAIL = 3;
		private const string DEBUG_LOG_TAG = "Ads";

		public enum Type
		{
			rewarded,
			interstitial,
			banner,
		}
   
		public static event Action OnInterstitialStartedEvent;
		public static event Action OnInterstitialRequestEvent;     
		public static event Action OnInterstitialLoadedEvent;     
		public static event Action OnInterstitialFinishedEvent;
		public static event Action OnInterstitialClickedEvent;
		public static event Action<string> OnInterstitialFailedEvent;
		public static event Action OnInterstitialOpenedEvent;                
      
		public static event Action OnRewardedStartedEvent;
		public static event Action OnRewardedRequestEvent;
		public static event Action OnRewardedLoadedEvent;
		public static event Action<string> OnRewardedFinishedEvent;
		public static event Action OnRewardedClickedEvent;
		public static event Action<string> OnRewardedFailedEvent;
		public static event Action<string> OnRewardedOpenedEvent;     

		private bool _adDisplayed;
		private Galnovia.Interfaces.ICoroutable _coroutinesHost;

        private bool _isInterstitialLoading;
		private InterstitialAd _interstitialAd;
		private Coroutine _interstitialTimeoutCoroutine;
		private CachedInterstitials _cachedInterstitials;

		private RewardBasedVideoAd _rewardedAd;		
		private Coroutine _rewardedTimeoutCoroutine;
		private MediationExtras _extrasInterstitial;
		private MediationExtras _extrasRewarded;
		private MediationExtras _extrasBanner;		
		private bool _isRewardedLoading;
		private bool _isRewardedPreloading;
		private bool _isRewardedLoaded;
		private bool _rewardedEventsAdded;
		private bool _rewardedBonusEventAdded;
		private bool _rewardedPreloadingEventsAdded;
		private bool _displayAdAfterPreloading;
		private string _rewardedUnitId = string.Empty;
		private string _rewardedSource = "unknown";

		private Action _onInterstitialFinished;
		private Action _onInterstitialFailed;
		private Action _onInterstitialOpened;

		private BannerView _bannerView;
		private bool _bannerLoading;
		private bool _bannerLoaded;
		private bool _bannerEventsAdded;
		private bool _bannerHidden = true;
		private Action _onRewardedComplete;
		private Action _onRewardedClosed;
		private Action _onRewardedFailed;
		private Action _onRewardedLoaded;
		private Action _onRewardedOpened; 


		public Adverts(string appID, Galnovia.Interfaces.ICoroutable coroutinesHost, MediationExtras rewardedExtras = null, MediationExtras interstitialExtras = null, MediationExtras bannerExtras = null)
		{
			_coroutinesHost = coroutinesHost;
			_extrasInterstitial = interstitialExtras;
			_extrasRewarded = rewardedExtras;
			_extrasBanner = bannerExtras;
			_cachedInterstitials = new CachedInterstitials();

			MobileAds.Initialize(appID);
		}



        #region Interstitial

		public bool IsInterstitialAvailable(string adUnitID)
		{
            InterstitialAd interstitial = GetInterstitial(adUnitID);
			if (!interstitial.IsLoaded())
			{
                LoadInterstitial(interstitial);
			}
			
			if (_adDisplayed)
            {
				return false;
            }

            return interstitial.IsLoaded();
		}




        public void PreloadInterstitial(string adUnitID)
        {
            LoadInterstitial(adUnitID);
		}





		public void ShowInterstitial(string adUnitID, Action onFinished, Action onFailed, Action onOpened)
        {
			if (_adDisplayed)
			{
				return;
			}

            _onInterstitialFinished = onFinished;
			_onInterstitialFailed = onFailed;
			_onInterstitialOpened = onOpened;
			_interstitialAd = GetInterstitial(adUnitID);
			
			RemoveInterstitialListeners();
			_interstitialAd.OnAdOpening += OnInterstitialOpened;					
			_interstitialAd.OnAdClosed += OnInterstitialClosed;
			_interstitialAd.OnAdFailedToLoad += OnInterstitialFailed;
			_interstitialAd.OnAdLoaded += OnInterstitialLoaded;
			_interstitialAd.OnAdLeavingApplication += OnInterstitialClicked;

			if (!_interstitialAd.IsLoaded())
			{
				LoadInterstitial(_interstitialAd);
				return;
			}
			
			_adDisplayed = true;			
			Loom.QueueOnMainThread(() =>
			{				
				KillInterstitialTimeout();
				_interstitialTimeoutCoroutine = _coroutinesHost.StartCoroutine(InterstitialTimeout());				
			});
			_interstitialAd.Show();
			
			if (OnInterstitialStartedEvent != null)
            {
				OnInterstitialStartedEvent();
            }
        }




		public void KillInterstitialTimeout()
		{
			if (_interstitialTimeoutCoroutine != null)
			{
				_coroutinesHost.StopCoroutine(_interstitialTimeoutCoroutine);
			}
			_interstitialTimeoutCoroutine = null;
		}



		private IEnumerator InterstitialTimeout()
		{
			yield return new WaitForSeconds(INTERSTITIAL_TIMEOUT);			
			ShowInterstitialFailed("Interstitial ad killed after timeout", _interstitialAd);			
			if (_interstitialAd != null)
			{
				NullInterstitial();
			}
			KillInterstitialTimeout();
		}


        private void NullInterstitial()
        {
            _isInterstitialLoading = false;
            if (_interstitialAd != null)
			{
				RemoveInterstitialListeners();
				_cachedInterstitials.Remove(_interstitialAd);
				_interstitialAd = null;
			}
        }

        private void RemoveInterstitialListeners()
		{
			_interstitialAd.OnAdOpening -= OnInterstitialOpened;
			_interstitialAd.OnAdClosed -= OnInterstitialClosed;
			_interstitialAd.OnAdFailedToLoad -= OnInterstitialFailed;
			_interstitialAd.OnAdLoaded -= OnInterstitialLoaded;
			_interstitialAd.OnAdLeavingApplication -= OnInterstitialClicked;
		}
		

		

        private void OnInterstitialLoaded(object sender, EventArgs args)
        {
			_isInterstitialLoading = false;

			if (sender != null)
			{
				if (OnInterstitialLoadedEvent != null)
				{
					OnInterstitialLoadedEvent();
				}

				_cachedInterstitials.ResetNumFailedLoads(sender as InterstitialAd);
			}
			else
			{
				ExterminateInterstitial();
			}
        }


		private void OnInterstitialClicked(object sender, EventArgs args)
        {
            if (OnInterstitialClickedEvent != null)
            {
				OnInterstitialClickedEvent();
            }
        }
		

		private InterstitialAd GetInterstitial(string adUnitID)
		{
			InterstitialAd interstitial;
			if (_cachedInterstitials.Contain(adUnitID))
			{
				interstitial = _cachedInterstitials.Get(adUnitID);
			}
			else
			{
				interstitial = new InterstitialAd(adUnitID);
				_cachedInterstitials.Add(adUnitID, interstitial);
			}
			return interstitial;
		}
		


		private void LoadInterstitial(string adUnitID)
        {
            InterstitialAd interstitial = GetInterstitial(adUnitID);                
            LoadInterstitial(interstitial);
        }
		


		private void LoadInterstitial(InterstitialAd interstitial)
		{
			if (_isInterstitialLoading)
			{
				return;
			}
						
			if (OnInterstitialRequestEvent != null)
            {
				OnInterstitialRequestEvent();
            }	

			_isInterstitialLoading = true;
			interstitial.OnAdFailedToLoad -= OnInterstitialFailed;
			interstitial.OnAdLoaded -= OnInterstitialLoaded;
			interstitial.OnAdFailedToLoad += OnInterstitialFailed;
			interstitial.OnAdLoaded += OnInterstitialLoaded;
			interstitial.LoadAd(CreateAdRequest(Type.interstitial));            
		}


		private void ShowInterstitialFailed(string reason, InterstitialAd interstitial)
		{						
			AdFailedToLoadEventArgs args = new AdFailedToLoadEventArgs();
			args.Message = reason;
			OnInterstitialFailed(interstitial, args);
		}


        private void OnInterstitialFailed(object sender, AdFailedToLoadEventArgs args)
        {
			_isInterstitialLoading = false;

			string failedReason = args != null ? "Interstitial failed because:\n" + args.Message : "No feedback on the reason";
			if (OnInterstitialFailedEvent != null)
            {
				OnInterstitialFailedEvent(failedReason);
            }
			
			DDebug.LogWarning(failedReason, DEBUG_LOG_TAG);
			if (_onInterstitialFailed != null)
			{
				Loom.QueueOnMainThread(InterstitialFailedMainThread);				
			}
			else
			{
				ClearInterstitial();
			}            
			
			if (sender != null)
			{
				InterstitialAd interstitial = sender as InterstitialAd;
				_cachedInterstitials.IncrementNumFailedLoads(interstitial);
				if (_cachedInterstitials.GetNumFailedLoads(interstitial) <= INTERSTITIAL_MAX_LOAD_ON_FAIL)
				{
					PreloadFreshInterstitial(interstitial);
				}
			}
			else
			{
				ExterminateInterstitial();
			}
        }
		


		private void InterstitialFailedMainThread()
		{
			if (_onInterstitialFailed != null)
			{
				_onInterstitialFailed();
			}
			ClearInterstitial();
		}




		private void OnInterstitialClosed(object sender, EventArgs args)
        {
            if (OnInterstitialFinishedEvent != null)
            {
				OnInterstitialFinishedEvent();
            }
			
			if (_onInterstitialFinished != null)
			{
				Loom.QueueOnMainThread(InterstitialClosedMainThread);				
			}
			else
			{
				ClearInterstitial();
			}						

			if (sender != null)
			{
				InterstitialAd interstitial = sender as InterstitialAd;
				LoadInterstitial(interstitial);
			}
			else
			{
				ExterminateInterstitial();
			}                        
        }




        private void PreloadFreshInterstitial(InterstitialAd interstitial)
        {
			string id = _cachedInterstitials.GetIDOf(interstitial);
			int numFailedLoads = _cachedInterstitials.GetNumFailedLoads(interstitial);
			InterstitialAd current = _interstitialAd != interstitial ? _interstitialAd : null;
			_interstitialAd = interstitial;
            NullInterstitial();
			_interstitialAd = current;
			_cachedInterstitials.Add(id, new InterstitialAd(id), numFailedLoads);
			LoadInterstitial(id);
        }
		



		private void InterstitialClosedMainThread()
		{
			if (_onInterstitialFinished != null)
			{
				_onInterstitialFinished();
			}
			ClearInterstitial();
		}




        private void OnInterstitialOpened(object sender, EventArgs args)
        {
			if (OnInterstitialOpenedEvent != null)
            {
				OnInterstitialOpenedEvent();
            }

            Loom.QueueOnMainThread(InterstitialOpenedMainThread);
        }
		


		private void InterstitialOpenedMainThread()
		{
			KillInterstitialTimeout();
			if (_onInterstitialOpened != null)
			{
				_onInterstitialOpened();
			}
		}



		private void ClearInterstitial()
		{
			_onInterstitialFinished = null;
			_onInterstitialFailed = null;
			_onInterstitialOpened = null;
			_interstitialAd = null;          
			_adDisplayed = false;
		}
		


		private void ExterminateInterstitial()
		{
			InterstitialAd ad = _interstitialAd; // Clear interstitial already nulls local pointer.
			ClearInterstitial();			
			_interstitialAd = ad;
			NullInterstitial();
		}




		internal class CachedInterstitials
        {
            private List<InterstitialAd> _interstitials;
            private List<string> _ids;
            private List<int> _numFailedLoads;

			public CachedInterstitials()
			{
				_interstitials = new List<InterstitialAd>();
				_ids = new List<string>();
				_numFailedLoads = new List<int>();
			}
			
			public void Add(string id, InterstitialAd interstitial, int numFailedLoads = 0)
			{
				_ids.Add(id);
				_interstitials.Add(interstitial);
				_numFailedLoads.Add(numFailedLoads);
			}
			
			public bool Contain(string id)
			{
				return _ids.Contains(id);
			}
			
			public string GetIDOf(InterstitialAd interstitial)
			{
				int index = _interstitials.IndexOf(interstitial);
				if (index > -1)
				{
					return _ids[index];
				}
				return string.Empty;
			}
			
			public InterstitialAd Get(string id)
			{
				int index = _ids.IndexOf(id);
				if (index > -1)
				{
					return _interstitials[index];
				}
				return null;
			}

			public void Remove(InterstitialAd ad)
			{
				int index = _interstitials.IndexOf(ad);
				if (index > -1)
				{
					_interstitials[index].Destroy();
					_ids.RemoveAt(index);
					_interstitials.RemoveAt(index);
					_numFailedLoads.RemoveAt(index);
				}
			}
			
			public void IncrementNumFailedLoads(InterstitialAd forAd)
			{
				int index = _interstitials.IndexOf(forAd);
				if (index > -1)
				{
					_numFailedLoads[index]++;
				}
			}

			public void ResetNumFailedLoads(InterstitialAd forAd)
			{
				int index = _interstitials.IndexOf(forAd);
				if (index > -1)
				{
					_numFailedLoads[index] = 0;
				}
			}
			
			public int GetNumFailedLoads(InterstitialAd forAd)
			{
				int index = _interstitials.IndexOf(forAd);
				if (index > -1)
				{
					return _numFailedLoads[index];
				}
				return 0;
			}            
        }
		#endregion




































        #region Banner
		
		public void LoadBanner(string unitID)
        {
            if (_bannerHidden && !_bannerLoading && !_bannerLoaded)
            {
				if (_bannerView != null)
				{
					_bannerView.OnAdLoaded -= HandleBannerLoaded;
					_bannerView.OnAdFailedToLoad -= HandleBannerFailedToLoad;
					_bannerView = null;
				}
                if (_bannerView == null)
                {
                    _bannerView = new BannerView(unitID, AdSize.Banner, AdPosition.Top);
                }
                
				_bannerView.OnAdLoaded += HandleBannerLoaded;
				_bannerView.OnAdFailedToLoad += HandleBannerFailedToLoad;
				_bannerView.LoadAd(CreateAdRequest(Type.banner));
    
                _bannerView.Hide();
                _bannerHidden = true;
                _bannerLoading = true;

                if (!_bannerEventsAdded)
                {
					_bannerView.OnAdLoaded += HandleBannerLoaded;
					_bannerView.OnAdFailedToLoad += HandleBannerFailedToLoad;
                }
            }
        }   
        

		
        public bool IsBannerLoaded()
        {
            return _bannerLoaded;
        }



        public void HandleBannerLoaded(object sender, EventArgs args)
        {
            // Handle the ad loaded event.
            _bannerLoaded = true;
            _bannerLoading = false;

            // Show only if ad not removed in background
            if (!_bannerHidden)
            {   
                _bannerView.Show();
            }
        }
        

        
        public void HandleBannerFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            _bannerLoading = false;
            _bannerLoaded = false;
            _bannerHidden = true;
			if (_bannerView != null)
            {
				_bannerView.OnAdLoaded -= HandleBannerLoaded;
				_bannerView.OnAdFailedToLoad -= HandleBannerFailedToLoad;
                _bannerView.Destroy();
                _bannerView = null;
            }
        }



        public void ShowBannerAdvert(string unitID)
        {
            // If ad is not loaded or failed to load, load ne ad
			if (_bannerView == null)
			{
                LoadBanner(unitID);
				_bannerHidden = false;
				return;
            }

            if (_bannerLoaded)
            {
                _bannerView.Show();
                _bannerHidden = false;
            }
        }
        


        public void HideBannerAdvert(string unitID)
        {
            if (_bannerView != null)
			{
                _bannerView.Hide();
                _bannerHidden = true;
            }
			else
            {
                LoadBanner(unitID);    
            }                
        }



        public bool IsBannerHidden()
        {
            return _bannerHidden;
        }
        #endregion



















        #region Rewarded Ads
        public void ShowRewarded(string unitID, string source, Action onComplete, Action onClosed, Action onFailed, Action onLoaded, Action onOpened = null)
        {
			if (_adDisplayed)
            {
				DDebug.Log("Show rewarded ad already displayed", DEBUG_LOG_TAG);
				return;
            }

			_rewardedSource = source;
			_onRewardedComplete = onComplete;
			_onRewardedClosed = onClosed;
			_onRewardedFailed = onFailed;
			_onRewardedOpened = onOpened;
			_onRewardedLoaded = onLoaded;

			if (_rewardedAd == null)
			{
				_rewardedAd = RewardBasedVideoAd.Instance;
			}

			if (!_rewardedEventsAdded)
			{				
				_rewardedAd.OnAdLoaded += OnRewardedLoaded;
				_rewardedAd.OnAdFailedToLoad += OnRewardedFailed;
				_rewardedAd.OnAdStarted += OnRewardedOpened;
				_rewardedAd.OnAdClosed += OnRewardedClosed;
				_rewardedAd.OnAdLeavingApplication += OnRewardedClicked;
				if (!_rewardedBonusEventAdded)
				{
					_rewardedAd.OnAdRewarded += OnRewardedFinished;
					_rewardedBonusEventAdded = true;
				}
				_rewardedEventsAdded = true;
			}

			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				DDebug.Log("Show rewarded failed - no internet", DEBUG_LOG_TAG);
				if (OnRewardedRequestEvent != null)
				{
					OnRewardedRequestEvent();
				}	
				ShowRewardedFailed("No internet connection", _rewardedAd);
				return;
			}

            if (string.IsNullOrEmpty(_rewardedUnitId))
            {
                _rewardedUnitId = unitID;
            }
            else if (_rewardedUnitId != unitID)
			{
				DDebug.LogError("Rewarded ad ID was already set to \"" + _rewardedUnitId + "\". Its not possible to replace it with: \"" + unitID + "\"", DEBUG_LOG_TAG);
			}

			_adDisplayed = true;
			if (_isRewardedPreloading)
			{
				// Wait for preloading to finish				
				DDebug.Log("Show rewarded ad - already preloading", DEBUG_LOG_TAG);
				_displayAdAfterPreloading = true;
				_rewardedAd.OnAdLoaded -= OnRewardedLoaded;
				_rewardedAd.OnAdFailedToLoad -= OnRewardedFailed;
				return;
            }
            else if (_isRewardedLoaded)
            {
				DDebug.Log("Show rewarded ad already loaded " + _rewardedAd, DEBUG_LOG_TAG);
                ProcessRewardedLoaded(null, null);
                return;
            }
			
			_isRewardedLoading = true;
			Loom.QueueOnMainThread(() =>
			{				
				KillRewardedTimeout();
				_rewardedTimeoutCoroutine = _coroutinesHost.StartCoroutine(RewardedTimeout());				
			});
			DDebug.Log("Show rewarded - loading started", DEBUG_LOG_TAG);
			_rewardedAd.LoadAd(CreateAdRequest(Type.rewarded), unitID);
			
			if (OnRewardedRequestEvent != null)
            {
				OnRewardedRequestEvent();
            }            
        }
		

		

		public void PreloadRewarded(string unitID)
        {
            if (_isRewardedLoading || _isRewardedPreloading || _isRewardedLoaded)
            {
				return;
            }

			if (_adDisplayed || Application.internetReachability == NetworkReachability.NotReachable)
			{
				return;
			}
			
			NullRewarded();
			_rewardedAd = RewardBasedVideoAd.Instance;
			if (string.IsNullOrEmpty(_rewardedUnitId))
			{
				_rewardedUnitId = unitID;
			}
			else if (_rewardedUnitId != unitID)
            {
				DDebug.LogError("Rewarded ad ID was already set to \"" + _rewardedUnitId + "\". Its not possible to replace it with: \"" + unitID + "\"", DEBUG_LOG_TAG);
			}

			if (!_rewardedPreloadingEventsAdded)
            {				
				_rewardedAd.OnAdLoaded += OnRewardedPreloadingFinished;
				_rewardedAd.OnAdFailedToLoad += OnRewardedPreloadingFailed;
				_rewardedPreloadingEventsAdded = true;
            }

			_isRewardedPreloading = true;
			Loom.QueueOnMainThread(() =>
			{				
				KillRewardedTimeout();
				_rewardedTimeoutCoroutine = _coroutinesHost.StartCoroutine(RewardedTimeout());				
			});
			_rewardedAd.LoadAd(CreateAdRequest(Type.rewarded), unitID);
			
			if (OnRewardedRequestEvent != null)
            {
				OnRewardedRequestEvent();
            }
        }




		public void StopRewardedLoading()
		{
			if (_rewardedAd != null)
			{
				NullRewarded();
			}
			_isRewardedLoading = _isRewardedPreloading = false;
			_displayAdAfterPreloading = false;
			KillRewardedTimeout();
			ClearRewarded();
		}



        public void KillRewardedLoading()
        {
            if (_isRewardedLoading || _isRewardedPreloading)
            {
				if (_rewardedAd != null)
				{
					RewardClosedMainThread();
					NullRewarded();
				}
                _isRewardedLoading = _isRewardedPreloading = false;
				_displayAdAfterPreloading = false;
                KillRewardedTimeout();
            }
        }


        private void PreloadRewardedWithCachedID()
        {
            if (string.IsNullOrEmpty(_rewardedUnitId))
            {
                DDebug.LogError("Rewarded ad unit ID not set for auto preloading. Should never happen", DEBUG_LOG_TAG);
                return;
            }
            PreloadRewarded(_rewardedUnitId);
        }



        private void KillRewardedTimeout()
		{
			if (_rewardedTimeoutCoroutine != null)
			{
				_coroutinesHost.StopCoroutine(_rewardedTimeoutCoroutine);
			}
			_rewardedTimeoutCoroutine = null;
		}
		

		
		private IEnumerator RewardedTimeout()
		{
			yield return new WaitForSeconds(REWARDED_TIMEOUT);			
			ShowRewardedFailed("Rewarded ad loading killed after timeout", _rewardedAd);			
			if (_rewardedAd != null)
			{
				NullRewarded();
			}
			_isRewardedLoading = _isRewardedPreloading = false;
			_displayAdAfterPreloading = false;
			KillRewardedTimeout();
		}


        private void NullRewarded()
        {
            if (_rewardedAd != null)
            {
				if (_rewardedEventsAdded)
                {
					_rewardedAd.OnAdLoaded -= OnRewardedLoaded;
					_rewardedAd.OnAdFailedToLoad -= OnRewardedFailed;
					_rewardedAd.OnAdStarted -= OnRewardedOpened;
					_rewardedAd.OnAdClosed -= OnRewardedClosed;
					_rewardedAd.OnAdLeavingApplication -= OnRewardedClicked;
					_rewardedEventsAdded = false;
				}
				RemovePreloadingEvents();
				_rewardedAd = null;
			}
			_adDisplayed = false;
			_displayAdAfterPreloading = false;
        }
		


		private void OnRewardedLoaded(object sender, EventArgs args)
		{
			if (_rewardedAd != null && OnRewardedLoadedEvent != null)
			{
				OnRewardedLoadedEvent();
			}
            ProcessRewardedLoaded(sender, args);
		}


        private void ProcessRewardedLoaded(object sender, EventArgs args)
        {
			_isRewardedLoading = _isRewardedPreloading = false;
			DDebug.Log("Rewarded loaded " + _rewardedAd, DEBUG_LOG_TAG);
			if (_rewardedAd != null)
			{				
				if (OnRewardedStartedEvent != null)
				{
					OnRewardedStartedEvent();
				}
				if (_onRewardedLoaded != null)
				{
					Loom.QueueOnMainThread(_onRewardedLoaded);
				}
                _isRewardedLoaded = false;
				_rewardedAd.Show();
			}
			else
			{
				ShowRewardedFailed("Rewarded ad nulled before loaded", _rewardedAd);
			}
        }

		

		private void OnRewardedClicked(object sender, System.EventArgs args)
        {
            if (OnRewardedClickedEvent != null)
            {
				OnRewardedClickedEvent();
            }
        }


		
		private void OnRewardedPreloadingFinished(object sender, EventArgs args)
		{
			DDebug.Log("Rewarded preloading finished", DEBUG_LOG_TAG);
			if (_displayAdAfterPreloading)
            {				
				DDebug.Log("Play after preloading", DEBUG_LOG_TAG);
				_displayAdAfterPreloading = false;
				OnRewardedLoaded(sender, args);
			}
			else
			{
				if (OnRewardedLoadedEvent != null)
				{
					OnRewardedLoadedEvent();
				}
				_isRewardedPreloading = false;
                _isRewardedLoaded = true;
				RemovePreloadingEvents();
			}
			Loom.QueueOnMainThread(KillRewardedTimeout);
		}

		

        private void ShowRewardedFailed(string reason, RewardBasedVideoAd rewarded)
		{						
			AdFailedToLoadEventArgs args = new AdFailedToLoadEventArgs();
			args.Message = reason;
			OnRewardedFailed(rewarded, args);
		}


        private void OnRewardedFailed(object sender, AdFailedToLoadEventArgs args)
        {
            if (OnRewardedFailedEvent != null)
            {
				OnRewardedFailedEvent(args.Message);
            }

			string failedReason = args != null ? "Rewarded failed because:\n" + args.Message : "Rewarded failed but no AdFailedToLoadEventArgs object supplied";
			DDebug.LogWarning(failedReason, DEBUG_LOG_TAG);
			_isRewardedLoading = _isRewardedPreloading = false;
            _isRewardedLoaded = false;
			Loom.QueueOnMainThread(KillRewardedTimeout);
            
			if (_onRewardedFailed != null)
			{
				Loom.QueueOnMainThread(RewardedFailedMainThread);				
			}
			else
			{
				ClearRewarded();
			}
			
			NullRewarded();
		}

		
		private void RewardedFailedMainThread()
		{
			if (_onRewardedFailed != null)
			{
				_onRewardedFailed();
			}			
			ClearRewarded();
		}
		


		private void OnRewardedPreloadingFailed(object sender, AdFailedToLoadEventArgs args)
		{
			if (_displayAdAfterPreloading)
            {
				// Only if was loading on user's init, not from auto-loading
				OnRewardedFailed(sender, args);
				_displayAdAfterPreloading = false;
			}
			else
			{
				_isRewardedPreloading = false;				
                _isRewardedLoaded = false;
				RemovePreloadingEvents();
				if (OnRewardedFailedEvent != null)
				{
					OnRewardedFailedEvent(args.Message);
				}
			}
			Loom.QueueOnMainThread(KillRewardedTimeout);
		}

        
        
		private void OnRewardedOpened(object sender, EventArgs e)
		{
			_isRewardedLoaded = false;
			if (OnRewardedOpenedEvent != null)
            {
				OnRewardedOpenedEvent(_rewardedSource);
            }

            Loom.QueueOnMainThread(RewardedOpenedMainThread);
		}
		


		private void RewardedOpenedMainThread()
		{
			KillRewardedTimeout();
			if (_onRewardedOpened != null)
			{
				_onRewardedOpened();
			}
		}





		private void OnRewardedFinished(object sender, Reward e)
        {
            if (OnRewardedFinishedEvent != null)
            {
				OnRewardedFinishedEvent(_rewardedSource);
            }            
			_isRewardedLoaded = false;

			if (_onRewardedComplete != null)
			{
				Loom.QueueOnMainThread(RewardedCompleteMainThread);				
			}
			else
			{
				ClearRewarded();
			}
			
			Loom.QueueOnMainThread(PreloadRewardedWithCachedID);
        }


		private void RewardedCompleteMainThread()
		{
			if (_onRewardedComplete != null)
			{
				_onRewardedComplete();
				_onRewardedComplete = null;
			}
			ClearRewarded();
		}


		
		private void OnRewardedClosed(object sender, EventArgs e)
        {
            _isRewardedLoaded = false;
			DDebug.Log("Rewarded closed", DEBUG_LOG_TAG);

			if (_onRewardedClosed != null)
			{
				Loom.QueueOnMainThread(RewardClosedMainThread);				
			}
			else
			{
				ClearRewarded();
			}			
			NullRewarded();			
			Loom.QueueOnMainThread(PreloadRewardedWithCachedID);
        }


		private void RewardClosedMainThread()
		{
			if (_onRewardedClosed != null)
			{
				_onRewardedClosed();
				_onRewardedClosed = null;
			}
			ClearRewarded();
		}



		private void ClearRewarded()
		{			
			_onRewardedFailed = null;
			_onRewardedOpened = null;
			_onRewardedLoaded = null;            
            _adDisplayed = false;
		}

        #endregion
        private void RemovePreloadingEvents()
        {
            if (_rewardedAd != null && _rewardedPreloadingEventsAdded)
            {
                _rewardedAd.OnAdLoaded -= OnRewardedPreloadingFinished;
                _rewardedAd.OnAdFailedToLoad -= OnRewardedPreloadingFailed;
                _rewardedPreloadingEventsAdded = false;
            }
        }
        






		private AdRequest CreateAdRequest(Type extrasType)
        {
        	MediationExtras extras = null;
            switch (extrasType)
            {
                case Type.rewarded:
                    extras = _extrasRewarded;
                    break;
                case Type.interstitial:
                    extras = _extrasInterstitial;
                    break;
                case Type.banner:
                    extras = _extrasBanner;
                    break;
			}
			if (extras == null)
            {
                return new AdRequest.Builder().Build();
            }
        	return new AdRequest.Builder().AddMediationExtras(extras).Build();
        }
	}
}
#endif
