// Stand-in for the GameAnalytics SDK for Unity (GameAnalyticsSDK; outside library, not rebuilt): nothing is sent anywhere.
// Each event the game reports is written to the log (Debug.Log, "[GameAnalytics] ...").
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType
    {
        Undefined = 0,
        Source = 1,
        Sink = 2
    }

    public enum GAErrorSeverity
    {
        Undefined = 0,
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Critical = 5
    }

    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName)
        {
            Record("design " + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Record("design " + eventName + " = " + eventValue.ToString(CultureInfo.InvariantCulture));
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Record("resource " + flowType + " " + amount.ToString(CultureInfo.InvariantCulture) + " " + currency + " " + itemType + ":" + itemId);
        }

        public static void NewErrorEvent(GAErrorSeverity severity, string message)
        {
            Record("error " + severity + " " + message);
        }

        /// <summary>
        /// The receipt and signature are ignored in this stub and never logged, unlike the
        /// GameAnalytics SDK, which sends them with the business event so the purchase can be
        /// validated.
        /// </summary>
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Record("business " + amount + " " + currency + " " + itemType + ":" + itemId + " cart " + cartType);
        }

        private static void Record(string text)
        {
            Debug.Log("[GameAnalytics] " + text);
        }
    }
}
