/*
 * Tracks when the gift box was last claimed and answers whether the cooldown has passed and how
 * many seconds remain. The claim time is stored in ObscuredPrefs as the string form of
 * DateTime.ToBinary. It is read lazily and cached in _lastClaimDate, where default(DateTime) means
 * not yet loaded.
 */
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace Merge
{
    public class MergeGiftboxLogic
    {
        private const string LAST_CLAIM_KEY = "GiftboxLogic.LastClaimKey";

        static readonly DateTime s_defaultDate = default(DateTime);
        private DateTime _lastClaimDate;
        private int _intervalBetweenClaims; // In seconds

        public MergeGiftboxLogic(int interval)
        {
            _intervalBetweenClaims = interval;

            if (!ObscuredPrefs.HasKey(LAST_CLAIM_KEY))
            {
                // Make the first gift claimable right away
                SaveLastClaimDate(DateTime.UtcNow.AddSeconds(-_intervalBetweenClaims - 2));
            }

            // Clears the cache, so the first read after construction loads the value from prefs.
            _lastClaimDate = s_defaultDate;
        }

        public bool ClaimGiftbox()
        {
            if (IsGiftboxReadyToClaim())
            {
                SaveLastClaimDate(DateTime.UtcNow);
                return true;
            }

            return false;
        }

        public bool IsGiftboxReadyToClaim()
        {
            // Uses UTC throughout, so the check does not depend on the device's time zone.
            return GetSecondsSinceLastClaim() >= _intervalBetweenClaims;
        }

        public int GetNumSecondsToNextClaim()
        {
            double nextClaimTime = _intervalBetweenClaims - GetSecondsSinceLastClaim();
            if (nextClaimTime <= 0)
                return 0;

            // The cast truncates. With a 7200-second interval and 100.7 seconds elapsed, 7099.3
            // becomes 7099.
            return (int)(nextClaimTime);
        }

        private double GetSecondsSinceLastClaim()
        {
            return DateTime.UtcNow.Subtract(GetLastClaimDate()).TotalSeconds;
        }

        private void SaveLastClaimDate(DateTime timeStamp)
        {
            _lastClaimDate = timeStamp;
            ObscuredPrefs.SetString(LAST_CLAIM_KEY, timeStamp.ToBinary().ToString());
            // Flushes right away, so a claim is kept even if the app stops soon after.
            ObscuredPrefs.Save();
        }

        private DateTime GetLastClaimDate()
        {
            if (_lastClaimDate == s_defaultDate)
            {
                var savedClaimStr = ObscuredPrefs.GetString(LAST_CLAIM_KEY, string.Empty);
                // With no saved string the default date stays. It lies so far in the past that the
                // box reads as ready.
                _lastClaimDate = string.IsNullOrEmpty(savedClaimStr) ? s_defaultDate : DateTime.FromBinary(long.Parse(savedClaimStr));
            }
            return _lastClaimDate;
        }
    }
}
