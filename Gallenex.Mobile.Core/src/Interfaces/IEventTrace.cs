using System;
using System.Collections.Generic;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>Telemetry: named events and handled exceptions, with global properties attached to each.</summary>
    public interface IEventTrace
    {
        /// <summary>Records an event; <typeparamref name="T"/> names its source.</summary>
        void TrackEvent<T>(string eventName, IDictionary<string, string> properties = null);

        void TrackException(Exception exception, IDictionary<string, string> properties = null);

        string EnforceRouteCompliance { get; set; }

        string ServerVersion { get; set; }

        string UseSingleScreen { get; set; }
    }
}
