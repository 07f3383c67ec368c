/*
 * Launches the executable named by TalneniaFolderPaths when CommonUtil reports the app isn't
 * running, releasing the current mutex first, then sends the AVDisplaySS message with 5000.
 */
namespace WSC
{
    using talnenia.Common;
    using SMCommon;
    using System.IO;
    using System.Reflection;

    public class Program
    {
        public static void Main(string[] args)
        {
            if (!CommonUtil.IsAppRunning())
            {
                CommonUtil.CloseCurrentMutex();

                // Uses the executing assembly's folder rather than the working directory.
                string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                CommonUtil.ExecuteProcess(Path.Combine(directoryName, TalneniaFolderPaths.SystemMechanicExecutableName), string.Empty, false, 1, true);
            }

            // Sent on both paths, even when nothing was launched.
            MessengerClient.SendMessage(SMConstants.AVDisplaySS, 5000);
        }
    }
}
