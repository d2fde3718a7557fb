// Stand-in for the GameAnalytics Unity SDK: events are kept in memory, one line each in
// GameAnalytics.Events (e.g. "design User:WorldNumber 2", "progression Start:FightLevel1").
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK {
    public enum GAProgressionStatus {
        Undefined,
        Start,
        Complete,
        Fail
    }

    public enum GAResourceFlowType {
        Undefined,
        Source,
        Sink
    }

    public static class GameAnalytics {
        public static readonly List<string> Events = new List<string>();

        static GameAnalytics() {
            Engine.OnReset += Events.Clear;
        }

        public static void NewDesignEvent(string eventName) {
            Events.Add("design " + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue) {
            Events.Add("design " + eventName + " " + eventValue.ToString(CultureInfo.InvariantCulture));
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01) {
            Events.Add("progression " + progressionStatus + ":" + progression01);
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId) {
            Events.Add("resource " + flowType + ":" + currency + ":" + itemType + ":" + itemId + " " + amount.ToString(CultureInfo.InvariantCulture));
        }
    }
}
