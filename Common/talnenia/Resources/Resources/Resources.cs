/*
 * Looks up the program's texts by name through one ResourceManager, built on first use, in the
 * culture held in Culture. A null Culture means the thread's current UI culture.
 */
using System.Globalization;
using System.Resources;

namespace talnenia.Resources.Resources
{
    /// <summary>The program's texts, from Resources.resx beside this file.</summary>
    public class Resources
    {
        private static ResourceManager resourceMan;

        /// <summary>
        /// The base name must match the embedded resource's full name. Otherwise every lookup
        /// throws MissingManifestResourceException.
        /// </summary>
        public static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("talnenia.Resources.Resources.Resources", typeof(Resources).Assembly));

        /// <summary>
        /// CultureManager sets this together with the thread's UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>The history line for a definitions update; {0} is the number of files applied.</summary>
        public static string History_Template_AVDefs_updated => ResourceManager.GetString("History_Template_AVDefs_updated", Culture);

        /// <summary>
        /// Each property returns null when its name is missing from the chosen culture and from
        /// every fallback down to the neutral resources.
        /// </summary>
        public static string Update => ResourceManager.GetString("Update", Culture);

        public static string AVDefsUpdating => ResourceManager.GetString("AVDefsUpdating", Culture);

        public static string AVDefsUpdatingDetails => ResourceManager.GetString("AVDefsUpdatingDetails", Culture);

        public static string AVDefsUpdateFailed => ResourceManager.GetString("AVDefsUpdateFailed", Culture);

        public static string AVDefsUpdateFailedDetails => ResourceManager.GetString("AVDefsUpdateFailedDetails", Culture);

        public static string Hide => ResourceManager.GetString("Hide", Culture);

        public static string Close => ResourceManager.GetString("Close", Culture);
    }
}
