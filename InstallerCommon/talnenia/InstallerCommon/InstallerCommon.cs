/*
 * Models the results of scanning installed software. Audit gathers InstallProduct entries, each of
 * which can be built from a registry key of uninstall-style values, and ProductVersion parses the
 * dotted version string found there. Version parts that are missing or not numbers are kept as -1,
 * and ToString writes parts only up to the first such gap.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;

namespace talnenia.InstallerCommon
{
    using Microsoft.Win32;

    public class Audit
    {
        public List<InstallProduct> DetectedProducts;

        public Audit()
        {
            DetectedProducts = new List<InstallProduct>();
        }
    }

    public class ProductVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Release { get; set; }
        public int Build { get; set; }

        public ProductVersion(string versionString)
        {
            // -1 marks a part that was absent or failed to parse; a null string leaves all four at
            // -1.
            Major = Minor = Release = Build = -1;
            if (versionString == null)
            {
                return;
            }

            // Each of the first four pieces is parsed on its own, so a bad piece does not stop
            // later ones. For example, "5.x.7" gives Major 5, Minor -1, Release 7 and Build -1.
            // Pieces past the fourth are ignored.
            var Pieces = versionString.Split('.');

            int result = 0;
            if ((Pieces.Length >= 1) && (int.TryParse(Pieces[0], out result)))
            {
                Major = result;
            }
            if ((Pieces.Length >= 2) && (int.TryParse(Pieces[1], out result)))
            {
                Minor = result;
            }
            if ((Pieces.Length >= 3) && (int.TryParse(Pieces[2], out result)))
            {
                Release = result;
            }
            if ((Pieces.Length >= 4) && (int.TryParse(Pieces[3], out result)))
            {
                Build = result;
            }
        }

        /// <summary>
        /// Stops at the first -1, so the "5.x.7" example prints as "5", and a version with all
        /// parts at -1 prints as an empty string.
        /// </summary>
        public override string ToString()
        {
            var Result = "";
            if (Major == -1)
            {
                return Result;
            }
            Result += Major.ToString();
            if (Minor == -1)
            {
                return Result;
            }
            Result += "." + Minor;
            if (Release == -1)
            {
                return Result;
            }
            Result += "." + Release;
            if (Build == -1)
            {
                return Result;
            }
            Result += "." + Build;
            return Result;
        }
    }

    public class RegistryAudit
    {
        public string Description { get; set; }

        public string Status { get; set; }
    }

    public class InstallProduct
    {
        public string Name;
        public string DisplayName;
        public ProductVersion Version;
        public string RegistryXML;
        public string UninstallString;
        public string InstallLocation;
        public string InstallLanguage;
        public string SMPF;

        /// <summary>
        /// Leaves Version null, unlike the registry constructor, so code reading Version must allow
        /// for both.
        /// </summary>
        public InstallProduct(string name)
        {
            Name = name;
            DisplayName = name;
            Version = null;
            UninstallString = null;
            InstallLocation = null;
            SMPF = null;
        }

        /// <summary>
        /// Registry values that are absent come back as null and stay null through ?.; Version is
        /// still created, with -1 parts when DisplayVersion is missing. Neither constructor sets
        /// RegistryXML or InstallLanguage.
        /// </summary>
        public InstallProduct(RegistryKey rkey)
        {
            Name = rkey.GetValue("DisplayName")?.ToString();
            DisplayName = Name;
            Version = new ProductVersion(rkey.GetValue("DisplayVersion")?.ToString());
            UninstallString = rkey.GetValue("UninstallString")?.ToString();
            InstallLocation = rkey.GetValue("InstallLocation")?.ToString();
            SMPF = rkey.GetValue("SMPF")?.ToString();
        }
    }
}
