using System;
using System.Collections.Generic;

namespace Melnovia
{
    /// <summary>
    /// One analytics or crash reporting service that Tracking passes every call on to.
    /// </summary>
    public interface ITrackingProvider
    {
        void TrackEvent(string name, Dictionary<string, object> properties);
        void TrackException(string message, Exception e);
        void SetUserId(string userId);
        void SetUserProperty(string name, string value);
    }
}
