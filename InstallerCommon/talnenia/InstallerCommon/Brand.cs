/*
 * Carries the branding and tracking fields of one installer build and turns a product ID into a
 * display name. Products fills one ProductItem per known product in its static constructor.
 * ProductName asks Products.GetProductName for the name each time it is read, so it follows the
 * current ProductID. An ID that matches no entry yields a default name rather than an error.
 */
namespace talnenia.InstallerCommon
{
    public class Brand
    {
        // Properties
        public string ProductName => Products.GetProductName(ProductID);
        public string ShortName { get; set; }
        public string EcommID { get; set; }
        public string ProductID { get; set; }
        public string SourceCode { get; set; }
        public string SerialKey { get; set; }
        public string Department { get; set; }
        public string Partner { get; set; }
        public string Channel { get; set; }
        public string Campaign { get; set; }
        public string Language { get; set; }

        /// <summary>
        /// Static lookup table of known products. The static constructor runs before any member is
        /// first used, so each field is filled before GetProductName reads it.
        /// </summary>
        public static class Products
        {
            public static ProductItem DriveScrubber;
            public static ProductItem SearchAndRecover;

            public static ProductItem SMUD;
            public static ProductItem SMPro;
            public static ProductItem SMStd;
            public static ProductItem SMFree;
            public static ProductItem SystemShield;
            public static ProductItem PrivacyGuardian;
            public static ProductItem MalwareKiller;
            public static ProductItem SystemCheckup;

            static Products()
            {
                SMUD = new ProductItem("A50DE83F-EFEC-48D0-B4DC-3E98620FC509", "System Mechanic Ultimate Defense");
                SMPro = new ProductItem("88A8C50E-B46F-4067-B6D0-771DC3CCD0BE", "System Mechanic Pro");
                SMStd = new ProductItem("5488CB36-BE62-4606-B07B-2EE938868BD1", "System Mechanic");
                SMFree = new ProductItem("3ABD7AE4-8887-4599-86DF-F9077508A5A4", "System Mechanic Free");
                DriveScrubber = new ProductItem("D8CA18B1-497E-4625-BCB2-4BFE856A9B32", "Drive Scrubber");
                SearchAndRecover = new ProductItem("82BE6A80-BFDC-4AF6-BEA4-5A7EA8B7784F", "Search And Recover");
                SystemShield = new ProductItem("882362E0-C71A-411B-B16F-46D1B66E1890", "System Shield");
                PrivacyGuardian = new ProductItem("1E38E75F-AC2C-4B27-ADA5-C0EA08862383", "Privacy Guardian");
                MalwareKiller = new ProductItem("A852BE1C-512F-49B9-A420-541AA6FB2FEB", "Malware Killer");
                SystemCheckup = new ProductItem("918D30D3-AD9B-43A8-9EF7-463075DC93CD", "System Checkup");
            }

            /// <summary>
            /// Checks the IDs one by one in a fixed order, using ordinal, case-insensitive
            /// comparison. An ID that differs from a stored one only in letter case still matches.
            /// The first match wins and its Name is returned.
            /// </summary>
            public static string GetProductName(string productId)
            {
                if (productId.Equals(SMUD.ProductId, System.StringComparison.OrdinalIgnoreCase))
                {
                    return SMUD.Name;
                }
                if (productId.Equals(SMPro.ProductId, System.StringComparison.OrdinalIgnoreCase))
                {
                    return SMPro.Name;
                }
                if (productId.Equals(SMStd.ProductId, System.StringComparison.OrdinalIgnoreCase))
                {
                    return SMStd.Name;
                }
                if (productId.Equals(SMFree.ProductId, System.StringComparison.OrdinalIgnoreCase))
                {
                    return SMFree.Name;
                }
                if (productId.Equals(SystemShield.ProductId, System.StringComparison.OrdinalIgnoreCase))
                {
                    return SystemShield.Name;
                }
                if (productId.Equals(DriveScrubber.ProductId, System.StringComparison.OrdinalIgnoreCase))
                {
                    return DriveScrubber.Name;
                }
                if (productId.Equals(SearchAndRecover.ProductId, System.StringComparison.OrdinalIgnoreCase))
                {
                    return SearchAndRecover.Name;
                }
                if (productId.Equals(PrivacyGuardian.ProductId, System.StringComparison.OrdinalIgnoreCase))
                {
                    return PrivacyGuardian.Name;
                }
                if (productId.Equals(MalwareKiller.ProductId, System.StringComparison.OrdinalIgnoreCase))
                {
                    return MalwareKiller.Name;
                }
                if (productId.Equals(SystemCheckup.ProductId, System.StringComparison.OrdinalIgnoreCase))
                {
                    return SystemCheckup.Name;
                }
                // Fallback for any ID that matched nothing, including an empty string. The result
                // is the same name as the first entry checked, so the name alone cannot tell an
                // unknown ID from that product's ID.
                return SMUD.Name;
            }

            /// <summary>
            /// Pairs an ID string with its display name; both fields stay public and settable after
            /// construction.
            /// </summary>
            public class ProductItem
            {
                public string ProductId;
                public string Name;

                public ProductItem(string id, string name)
                {
                    ProductId = id;
                    Name = name;
                }
            }
        }
    }
}
