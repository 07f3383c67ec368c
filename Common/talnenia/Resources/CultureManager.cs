using System.Globalization;
using System.Threading;

namespace talnenia.Resources
{
    public static class CultureManager
    {
        /// <summary>The language of the program's texts, for this thread and the ones started after.</summary>
        public static CultureInfo UICulture
        {
            get => Thread.CurrentThread.CurrentUICulture;
            set
            {
                Thread.CurrentThread.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
                Resources.Resources.Culture = value;
            }
        }
    }
}
