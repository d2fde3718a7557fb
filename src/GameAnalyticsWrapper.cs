/*
 * Each method turns one game moment into a single GameAnalytics call. The event id is a fixed
 * string, sometimes joined with a number or a name, and some calls attach an int as the event's
 * value. Nothing is stored between calls, so the methods can be called in any order and as often
 * as needed.
 */
using GameAnalyticsSDK;

/// <summary>
/// The game's analytics events in one place, sent to GameAnalytics: progress as progression
/// events, gems gained as resource events, everything else as design events.
/// </summary>
public static class GameAnalyticsWrapper {

    #region User properties
    /// <summary>
    /// These user values are sent as ordinary design events with the number as the event value.
    /// Every call sends a new event rather than replacing an earlier one.
    /// </summary>
    public static void SetUserProperty_WorldNumber(int world) {
        GameAnalytics.NewDesignEvent("User:WorldNumber", world);
    }

    public static void SetUserProperty_FightLevel(int fightLevel) {
        GameAnalytics.NewDesignEvent("User:FightLevel", fightLevel);
    }

    public static void SetUserProperty_WaveNumber(int wave) {
        GameAnalytics.NewDesignEvent("User:WaveNumber", wave);
    }

    public static void SetUserProperty_PlayerLevel(int playerLevel) {
        GameAnalytics.NewDesignEvent("User:PlayerLevel", playerLevel);
    }

    public static void SetUserProperty_HighestMergeItemLevel(int itemLevel) {
        GameAnalytics.NewDesignEvent("User:HighestMergeItemLevel", itemLevel);
    }
    #endregion

    #region Progress
    /// <summary>
    /// The step name becomes part of the event id. For example, stepName "Drag" and step 2 send
    /// "Tutorial:Drag" with value 2.
    /// </summary>
    public static void Event_TutorialStepDone(string stepName, int step) {
        GameAnalytics.NewDesignEvent("Tutorial:" + stepName, step);
    }

    public static void Event_TutorialFinished() {
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Tutorial");
    }

    /// <summary>
    /// This marks a level's start, not its completion; fightLevel 5 starts the progression
    /// "FightLevel5".
    /// </summary>
    public static void Event_NewFightLevel(int fightLevel) {
        GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "FightLevel" + fightLevel);
    }

    public static void Event_NewMergedItem(int itemLevel) {
        GameAnalytics.NewDesignEvent("Merge:NewItemLevel", itemLevel);
    }
    #endregion

    #region Shop
    /// <summary>
    /// The value is the number of tiles bought before this one, so the first purchase sends 0.
    /// </summary>
    public static void Event_TileBought(int tilesBoughtBefore) {
        GameAnalytics.NewDesignEvent("Shop:TileBought", tilesBoughtBefore);
    }

    public static void Event_ShopItemBought(int itemLevel) {
        // This records one gem gained, with item type "Shop" and item id "Level" plus the level,
        // such as "Level3". The amount is 1 whatever the item's level.
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gem", 1, "Shop", "Level" + itemLevel);
    }

    public static void Event_ShopTimedGiftClaimed(int itemLevel) {
        GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Gem", 1, "TimedGift", "Level" + itemLevel);
    }
    #endregion

    #region Gem upgrade
    /// <summary>
    /// Offer, Intent and Claim are three separate design events with no value attached, so each
    /// call counts once.
    /// </summary>
    public static void Event_GemUpgradeOffer() {
        GameAnalytics.NewDesignEvent("GemUpgrade:Offer");
    }

    public static void Event_GemUpgradeIntent() {
        GameAnalytics.NewDesignEvent("GemUpgrade:Intent");
    }

    public static void Event_GemUpgradeClaim() {
        GameAnalytics.NewDesignEvent("GemUpgrade:Claim");
    }
    #endregion
}
