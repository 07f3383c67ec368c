// Stand-in for the Microsoft.Win32.TaskScheduler library, which drives the Windows Task Scheduler
// service (not on these machines). Only the members the product calls. The store is a folder on
// disk: a task is a file, a task folder is a folder. The environment variable TASKSCHEDULER_STORE
// names the store; it defaults to the Windows one, %SystemRoot%\System32\Tasks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public class TaskService : IDisposable
    {
        public TaskFolder RootFolder { get; }

        public TaskService()
        {
            string store = Environment.GetEnvironmentVariable("TASKSCHEDULER_STORE");
            if (string.IsNullOrEmpty(store))
            {
                store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "Tasks");
            }
            RootFolder = new TaskFolder(store, "\\");
        }

        /// <summary>The store holds no connection, so there is nothing to release.</summary>
        public void Dispose()
        {
        }
    }

    public class Task
    {
        public string Name { get; }

        internal Task(string name)
        {
            Name = name;
        }
    }

    public class TaskFolder
    {
        private readonly string directory;

        public string Path { get; }

        public string Name => Path == "\\" ? "\\" : Path.Substring(Path.LastIndexOf('\\') + 1);

        internal TaskFolder(string directory, string path)
        {
            this.directory = directory;
            Path = path;
        }

        public TaskCollection Tasks => new TaskCollection(directory);

        public TaskFolderCollection SubFolders => new TaskFolderCollection(this, directory);

        public void DeleteTask(string name, bool exceptionOnNotExists = true)
        {
            string file = System.IO.Path.Combine(directory, name);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            else if (exceptionOnNotExists)
            {
                throw new FileNotFoundException("The task does not exist.", name);
            }
        }

        /// <summary>
        /// The folder is named relative to this one, or by its full path from the root. As in the
        /// real service, only an empty folder can be deleted.
        /// </summary>
        public void DeleteFolder(string subFolderName, bool exceptionOnNotExists = true)
        {
            string relative = subFolderName.StartsWith("\\") ? subFolderName.Substring(Path.TrimEnd('\\').Length + 1) : subFolderName;
            string folder = System.IO.Path.Combine(directory, relative.Replace('\\', System.IO.Path.DirectorySeparatorChar));
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, false);
            }
            else if (exceptionOnNotExists)
            {
                throw new DirectoryNotFoundException("The task folder does not exist: " + subFolderName);
            }
        }

        internal string ChildPath(string name) => (Path == "\\" ? "\\" : Path + "\\") + name;
    }

    /// <summary>The tasks of a folder as the store holds them when read.</summary>
    public class TaskCollection : IEnumerable<Task>
    {
        private readonly string directory;

        internal TaskCollection(string directory)
        {
            this.directory = directory;
        }

        private string[] Names() => Directory.Exists(directory)
            ? Directory.GetFiles(directory).Select(System.IO.Path.GetFileName).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray()
            : new string[0];

        public int Count => Names().Length;

        public Task this[int index] => new Task(Names()[index]);

        public IEnumerator<Task> GetEnumerator() => Names().Select(n => new Task(n)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TaskFolderCollection : IEnumerable<TaskFolder>
    {
        private readonly TaskFolder parent;
        private readonly string directory;

        internal TaskFolderCollection(TaskFolder parent, string directory)
        {
            this.parent = parent;
            this.directory = directory;
        }

        public IEnumerator<TaskFolder> GetEnumerator()
        {
            string[] folders = Directory.Exists(directory) ? Directory.GetDirectories(directory) : new string[0];
            return folders.Select(d => new TaskFolder(d, parent.ChildPath(System.IO.Path.GetFileName(d)))).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
