using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using SMCommon;

namespace talnenia.Common
{
    public static class CommonUtil
    {
        /// <summary>The named mutex that the running main program holds.</summary>
        public const string AppMutexName = "talnenia.SystemMechanic.Running";

        private static Mutex currentMutex;

        /// <summary>
        /// Takes the main program's mutex when it is free and returns false; returns true when
        /// the program already holds it.
        /// </summary>
        public static bool IsAppRunning()
        {
            bool createdNew;
            var mutex = new Mutex(true, AppMutexName, out createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return true;
            }
            currentMutex = mutex;
            return false;
        }

        /// <summary>Gives back the mutex that IsAppRunning took, so the program started next can take it.</summary>
        public static void CloseCurrentMutex()
        {
            if (currentMutex != null)
            {
                currentMutex.ReleaseMutex();
                currentMutex.Dispose();
                currentMutex = null;
            }
        }

        /// <summary>
        /// Starts the program and, when asked, waits for it up to waitMinutes. Returns its exit code,
        /// 0 when not waited for, and -1 when it could not start or did not end in time.
        /// </summary>
        public static int ExecuteProcess(string executable, string arguments, bool waitForExit, int waitMinutes, bool showWindow = false)
        {
            try
            {
                var startInfo = new ProcessStartInfo(executable, arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = !showWindow,
                    WindowStyle = showWindow ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden
                };
                using (var process = Process.Start(startInfo))
                {
                    if (!waitForExit)
                    {
                        return 0;
                    }
                    return process.WaitForExit(waitMinutes * 60 * 1000) ? process.ExitCode : -1;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }
    
        [DllImport("shell32.dll")]
        private static extern int SHQueryUserNotificationState(out int state);

        // QUNS_BUSY, QUNS_RUNNING_D3D_FULL_SCREEN and QUNS_PRESENTATION_MODE.
        private static readonly int[] FullScreenStates = { 2, 3, 4 };

        /// <summary>
        /// Asks the Windows shell whether a full-screen program or a presentation is running;
        /// false where the shell cannot be asked.
        /// </summary>
        public static bool IsFullScreen()
        {
            try
            {
                return SHQueryUserNotificationState(out int state) == 0 && Array.IndexOf(FullScreenStates, state) >= 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Deletes the file, read-only or not; a missing file is no error.</summary>
        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
        }

        /// <summary>Sends the message to the main program over its messenger pipe.</summary>
        public static void ResponseToPipeRequest(string message)
        {
            MessengerClient.SendMessage(message, 5000);
        }
    }
}
