// Stand-in for the Google Mobile Ads Unity SDK: every load succeeds at once; showing an ad raises the
// events of a fully watched ad and uses up the loaded one. Nothing is displayed.
using System;
using System.Collections.Generic;
using GoogleMobileAds.Api.Mediation;
using UnityEngine;

#pragma warning disable CS0067

namespace GoogleMobileAds.Api {
    public static class MobileAds {
        /// <summary>
        /// An empty body; the SDK would start up here, but nothing else in this stub checks that it
        /// ran.
        /// </summary>
        public static void Initialize(string appId) {
        }
    }

    public class AdRequest {
        public List<MediationExtras> MediationExtras { get; } = new List<MediationExtras>();

        public class Builder {
            private readonly AdRequest _request = new AdRequest();

            public Builder AddMediationExtras(MediationExtras extras) {
                _request.MediationExtras.Add(extras);
                return this;
            }

            public AdRequest Build() {
                return _request;
            }
        }
    }

    public class AdSize {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition {
        Top
    }

    public class AdFailedToLoadEventArgs : EventArgs {
        public string Message { get; set; }
    }

    public class Reward : EventArgs {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class InterstitialAd {
        private bool _loaded;
        private bool _destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId) {
        }

        public void LoadAd(AdRequest request) {
            if (_destroyed) {
                return;
            }
            _loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded() {
            return _loaded;
        }

        public void Show() {
            if (_destroyed || !_loaded) {
                return;
            }
            _loaded = false;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            // Both events are raised inside Show, before it returns; with the SDK they come later,
            // when the ad opens and when the user closes it.
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy() {
            _destroyed = true;
            _loaded = false;
        }
    }

    public class RewardBasedVideoAd {
        private static RewardBasedVideoAd _instance;
        private bool _loaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        static RewardBasedVideoAd() {
            Engine.OnReset += () => _instance = null;
        }

        private RewardBasedVideoAd() {
        }

        public static RewardBasedVideoAd Instance {
            get {
                if (_instance == null) {
                    _instance = new RewardBasedVideoAd();
                }
                return _instance;
            }
        }

        public void LoadAd(AdRequest request, string adUnitId) {
            _loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded() {
            return _loaded;
        }

        public void Show() {
            if (!_loaded) {
                return;
            }
            _loaded = false;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            // The reward is fixed at type "Reward" and amount 1; the SDK reports the reward
            // configured for the ad unit.
            OnAdRewarded?.Invoke(this, new Reward { Type = "Reward", Amount = 1 });
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class BannerView {
        private bool _destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position) {
        }

        public void LoadAd(AdRequest request) {
            if (!_destroyed) {
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            }
        }

        public void Show() {
        }

        public void Hide() {
        }

        public void Destroy() {
            _destroyed = true;
        }
    }
}

namespace GoogleMobileAds.Api.Mediation {
    public abstract class MediationExtras {
    }
}
