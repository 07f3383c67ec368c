/*
 * Removes scheduled tasks through the TaskScheduler managed wrapper. DeleteSCUTasks deletes
 * root-folder tasks whose names contain a fixed marker. DeleteTasks first collects matching root
 * tasks and then deletes them. It then empties two named subfolders and removes the folders,
 * swallowing errors at each step.
 */
using System;
using Microsoft.Win32.TaskScheduler;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace talnenia.InstallerCommon
{
    public class TaskSchedulerEx
    {
        public static void DeleteSCUTasks()
        {
            // The using covers the whole loop, so the service is disposed once the scan ends.
            using (TaskService ts = new TaskService())
            for (int i = 0; i < ts.RootFolder.Tasks.Count; i++)
            {
                if (ts.RootFolder.Tasks[i].Name.Contains("talnenia System Checkup"))
                {
                    ts.RootFolder.DeleteTask(ts.RootFolder.Tasks[i].Name, true);
                    // Deleting shrinks the collection and shifts the next task into slot i, so i
                    // steps back to test that slot again.
                    i--;
                }
            }
        }

        public static void DeleteTasks()
        {
            TaskService ts = new TaskService();
            List<string> extraTasks = new List<string>();
            List<string> folderToDelete = new List<string>();

            // Names are only gathered here and are deleted in the next loop, so the collection
            // being scanned is not changed during the scan. The empty catch passes over a task
            // whose name cannot be read.
            for (int i = 0; i < ts.RootFolder.Tasks.Count; i++)
            {
                try
                {
                    if (ts.RootFolder.Tasks[i].Name.Contains("SystemMechanic") || ts.RootFolder.Tasks[i].Name.Contains("Live Boost Process"))
                    {
                        extraTasks.Add(ts.RootFolder.Tasks[i].Name);
                        continue;
                    }
                }
                catch { }
            }

            for (int i = 0; i < extraTasks.Count; i++)
            {
                try
                {
                    ts.RootFolder.DeleteTask(extraTasks[i], true);
                }
                catch { }
            }

            TaskFolderCollection folderCollection = ts.RootFolder.SubFolders;
            foreach (TaskFolder folder in folderCollection)
            {
                try
                {
                    if (folder.Name == "Phoenix360" || folder.Name == "talnenia")
                    {
                        // Tasks[skipped] is read again on each pass, because every delete shrinks the
                        // collection. A task that cannot be deleted is stepped over, so the loop
                        // ends.
                        int skipped = 0;
                        while (folder.Tasks.Count > skipped)
                        {
                            try
                            {
                                folder.DeleteTask(folder.Tasks[skipped].Name, true);
                            }
                            catch { skipped++; }
                        }
                        // The path is recorded even when some tasks were skipped; any error from
                        // deleting the folder later is swallowed.
                        folderToDelete.Add(folder.Path);

                    }
                }
                catch { }
            }

            // Folders are removed only after the SubFolders enumeration has finished, so that
            // collection is not changed while it is walked.
            foreach (string s in folderToDelete)
            {
                try
                {
                    ts.RootFolder.DeleteFolder(s, true);
                }
                catch { }
            }
            ts.Dispose();
        }
    }
}
