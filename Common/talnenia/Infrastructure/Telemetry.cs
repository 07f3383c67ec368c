using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;

namespace talnenia.Infrastructure
{
    public static class Telemetry
    {
        /// <summary>
        /// The program's Application Insights client. No connection string is known here, so what
        /// it tracks stays on this machine until one is configured.
        /// </summary>
        public static TelemetryClient Active { get; } = new TelemetryClient(new TelemetryConfiguration());
    }
}
