/*
 * Holds the addresses of the backend services: compact and full definitions indexes, the engine's
 * ini file and the licensing endpoint.
 */
namespace talnenia.Common
{
    /// <summary>The backend services, on the product's service host.</summary>
    public static class BackendConstants
    {
        /// <summary>
        /// The two definitions addresses differ only in their compact or full folder and name the
        /// same ssdefs.ini.
        /// </summary>
        public const string AVDefsURL_Compact = "http://svc.example/__svc/avdefs/compact/ssdefs.ini";
        public const string AVDefsURL_Full = "http://svc.example/__svc/avdefs/full/ssdefs.ini";
        public const string CyrenEngineIniURL = "http://svc.example/__svc/avengine/avengine.ini";
        public const string LicensingURL = "http://svc.example/__svc/eas/Subscription.ashx";
    }
}
