using System;
using System.Collections.Generic;

namespace Melnovia
{
    /// <summary>
    /// Crash and analytics reporting. Firebase already writes every call to the log, so this one
    /// keeps nothing.
    /// </summary>
    public class Answers : ITrackingProvider
    {
        public void TrackEvent(string name, Dictionary<string, object> properties)
        {
        }

        public void TrackException(string message, Exception e)
        {
        }

        public void SetUserId(string userId)
        {
        }

        public void SetUserProperty(string name, string value)
        {
        }
    }
}
