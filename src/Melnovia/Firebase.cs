using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// Firebase setup and analytics. The analytics calls are written to the log.
    /// </summary>
    public class Firebase : ITrackingProvider
    {
        public static bool FirebaseReady { get; private set; }

        /// <summary>
        /// The SDK stand-in has no missing dependencies, so Firebase is ready at once.
        /// </summary>
        public static void CheckDependencies(Action ready)
        {
            FirebaseReady = true;
            ready();
        }

        public void TrackEvent(string name, Dictionary<string, object> properties)
        {
            Debug.Log("Analytics event " + name + (properties != null ? " " + JsonConvert.SerializeObject(properties) : string.Empty));
        }

        public void TrackException(string message, Exception e)
        {
            Debug.Log("Analytics exception " + message + (e != null ? ": " + e.Message : string.Empty));
        }

        public void SetUserId(string userId)
        {
            Debug.Log("Analytics user id " + userId);
        }

        public void SetUserProperty(string name, string value)
        {
            Debug.Log("Analytics user property " + name + " = " + value);
        }
    }
}
