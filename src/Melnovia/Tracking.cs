using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// Passes every tracking call on to all added providers.
    /// </summary>
    public static class Tracking
    {
        const string TRACKED_DAY_KEY = "TrackedDay";

        static List<ITrackingProvider> providers = new List<ITrackingProvider>();

        /// <summary>
        /// Where the player came from before the next transaction ("Upgrade"); null when unknown.
        /// </summary>
        static string referrer;
        static int trackedDay = -1;

        /// <summary>
        /// A second provider of the same type (a restarted main object) is not added again.
        /// </summary>
        public static void AddTrackingProvider(ITrackingProvider provider)
        {
            if (!providers.Any(e => e.GetType() == provider.GetType()))
            {
                providers.Add(provider);
            }
        }

        public static void TrackEvent(string name, Dictionary<string, object> properties = null)
        {
            foreach (var provider in providers)
            {
                provider.TrackEvent(name, properties);
            }
        }

        public static void TrackException(string message, Exception e = null)
        {
            foreach (var provider in providers)
            {
                provider.TrackException(message, e);
            }
        }

        public static void SetUserId(string userId)
        {
            foreach (var provider in providers)
            {
                provider.SetUserId(userId);
            }
        }

        public static void SetUserProperty(string name, string value)
        {
            foreach (var provider in providers)
            {
                provider.SetUserProperty(name, value);
            }
        }

        public static void TrackTransaction(string transactionId, bool buy, bool consume)
        {
            var properties = new Dictionary<string, object>();
            properties["Id"] = transactionId;
            properties["Buy"] = buy;
            properties["Consume"] = consume;
            if (referrer != null)
            {
                properties["Referrer"] = referrer;
            }
            TrackEvent("Transaction", properties);
        }

        public static void SetNewReferrer(string newReferrer)
        {
            referrer = newReferrer;
        }

        public static void TrackLinearProgress(string step)
        {
            var properties = new Dictionary<string, object>();
            properties["Step"] = step;
            TrackEvent("LinearProgress", properties);
        }

        /// <summary>
        /// Called every frame with the game time; tracks "FirstDay" on day 0 and "UniqueDay" on
        /// every later day played, once per day.
        /// </summary>
        public static void UpdateFirstAndUniqueDayTracking(double lastUpdateTime)
        {
            int day = (int)(lastUpdateTime / (24 * 60 * 60));
            if (day == trackedDay)
            {
                return;
            }
            trackedDay = day;
            if (PlayerPrefs.HasKey(TRACKED_DAY_KEY) && PlayerPrefs.GetString(TRACKED_DAY_KEY).Equals(day.ToString()))
            {
                return;
            }
            PlayerPrefs.SetString(TRACKED_DAY_KEY, day.ToString());

            var properties = new Dictionary<string, object>();
            properties["Day"] = day;
            TrackEvent(day == 0 ? "FirstDay" : "UniqueDay", properties);
        }

        /// <summary>
        /// Reports earned revenue in steps of ten cents. Nothing earns revenue here (no ads, no
        /// billing), so there is never a step to send.
        /// </summary>
        public static void SendNextTenCentRevenue()
        {
        }
    }
}
