/*
 * Exercises the gift box's claim cycle through separate MergeGiftboxLogic instances built with a
 * cooldown in seconds: ready with zero seconds left on a first run, a claim starts the cooldown, a
 * second instance sees it, and a claim works again once it has passed.
 */
using System.Threading;
using Merge;
using Xunit;

namespace MergeFight.Tests {
    public class MergeGiftboxTests {
        public MergeGiftboxTests() {
            UnityEngine.Engine.Reset();
        }

        [Fact]
        public void TheFirstGiftIsReadyOnAFirstRun() {
            var gift = new MergeGiftboxLogic(7200);

            Assert.True(gift.IsGiftboxReadyToClaim());
            Assert.Equal(0, gift.GetNumSecondsToNextClaim());
        }

        [Fact]
        public void AClaimStartsACooldownThatSurvivesARestart() {
            Assert.True(new MergeGiftboxLogic(7200).ClaimGiftbox());

            var reloaded = new MergeGiftboxLogic(7200);

            Assert.False(reloaded.IsGiftboxReadyToClaim());
            // The range leaves up to two seconds for the time between the claim and this read.
            Assert.InRange(reloaded.GetNumSecondsToNextClaim(), 7198, 7200);
            Assert.False(reloaded.ClaimGiftbox());
        }

        [Fact]
        public void TheGiftIsReadyAgainOnceTheCooldownHasPassed() {
            var gift = new MergeGiftboxLogic(1);
            gift.ClaimGiftbox();

            Thread.Sleep(1100);

            Assert.True(gift.IsGiftboxReadyToClaim());
            Assert.True(gift.ClaimGiftbox());
        }
    }
}
