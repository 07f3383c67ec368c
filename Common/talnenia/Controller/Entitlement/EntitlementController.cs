using Microsoft.Practices.Prism.Logging;
using talnenia.Common.EASLicensing;
using talnenia.Infrastructure;

namespace talnenia.Controller.Entitlement
{
    /// <summary>
    /// The subscription, as the licensing service grants it. Until the service grants an active
    /// one, the service counts as expired and only the compact definitions are used.
    /// </summary>
    public static class EntitlementController
    {
        public class SystemShieldEntitlement
        {
            public bool UseFullDefs { get; internal set; }
        }

        public static bool IsServiceExpired { get; private set; } = true;

        public static SystemShieldEntitlement SystemShield { get; } = new SystemShieldEntitlement();

        /// <summary>Asks the licensing service; silent leaves a failure to reach it unlogged.</summary>
        public static void Initialize(bool silent)
        {
            Subscription subscription = LicensingClient.GetSubscription();
            IsServiceExpired = subscription == null || !subscription.Active;
            SystemShield.UseFullDefs = !IsServiceExpired && subscription.FullDefs;
            if (subscription == null && !silent)
            {
                Logging.Log("The licensing service could not be reached; the subscription counts as expired", Category.Warn, Priority.Medium);
            }
        }
    }
}
