/*
 * Writes telemetry as single log lines. TrackEvent tags each line with the generic type's name;
 * TrackException tags it "Exception", uses the exception's text and also copies the line to
 * standard error. Format merges the three settable context values with the caller's properties,
 * lets the caller win on a shared key and drops null values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallenex.Mobile.Core.Interfaces;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>Telemetry written to the log (System.Diagnostics.Trace; exceptions also to the error output).</summary>
    public class EventTrace : IEventTrace
    {
        public string EnforceRouteCompliance { get; set; }

        public string ServerVersion { get; set; }

        public string UseSingleScreen { get; set; }

        public void TrackEvent<T>(string eventName, IDictionary<string, string> properties = null) =>
            System.Diagnostics.Trace.WriteLine(Format(typeof(T).Name, eventName, properties));

        public void TrackException(Exception exception, IDictionary<string, string> properties = null)
        {
            // A null exception gives an empty text, since interpolating null adds nothing.
            var line = Format("Exception", exception?.ToString(), properties);
            System.Diagnostics.Trace.WriteLine(line);
            Console.Error.WriteLine(line);
        }

        private string Format(string source, string text, IDictionary<string, string> properties)
        {
            var all = new Dictionary<string, string>
            {
                { nameof(EnforceRouteCompliance), EnforceRouteCompliance },
                { nameof(ServerVersion), ServerVersion },
                { nameof(UseSingleScreen), UseSingleScreen },
            };
            if (properties != null)
                foreach (var pair in properties)
                    all[pair.Key] = pair.Value;
            var details = string.Join(", ", all.Where(p => p.Value != null).Select(p => p.Key + "=" + p.Value));
            // E.g. event "Logout" from LoginProvider with only UseSingleScreen set to "True" gives
            // "<ISO-8601 UTC time> [LoginProvider] Logout {UseSingleScreen=True}". When no value
            // is non-null, the braces are left off entirely.
            return $"{DateTime.UtcNow:O} [{source}] {text}" + (details.Length > 0 ? " {" + details + "}" : "");
        }
    }
}
