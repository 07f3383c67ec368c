/*
 * Builds a throwaway machine for the updater tests by redirecting the ProgramData, per-user config
 * and common program files folders into a unique temporary root, creating the engine folder and
 * hosting files on a local Backend. A test installs a fake engine at a given version, publishes
 * definition files and an index through Serve, Definitions and Index, then reads the engine
 * version or the user database back. Dispose stops the backend, clears the variables and SQLite
 * pools, then deletes the root.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using talnenia.Controller.SQLite;
using Tests.Helpers;

namespace Tests.SSDefs
{
    /// <summary>
    /// A machine for SSDefs's work: its data, the user's data and the AV engine's folder under a
    /// temporary folder, and the backend of the test's own.
    /// </summary>
    public sealed class SSDefsFixture : IDisposable
    {
        /// <summary>
        /// Prefix under which Definitions serves files and Index serves the definitions list.
        /// </summary>
        public const string FilesPath = "/__svc/avdefs/files/";
        /// <summary>
        /// A new Guid gives each fixture its own root, so no two instances share files.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ssdefs-" + Guid.NewGuid());
        public readonly Backend Backend = new Backend();

        public SSDefsFixture()
        {
            // Set in the constructor, so the paths are redirected before a test calls the code
            // under test.
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Root, "ProgramData"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "User"));
            Environment.SetEnvironmentVariable("CommonProgramFiles", Path.Combine(Root, "Common Files"));
            Directory.CreateDirectory(EngineFolder);
        }

        public string EngineFolder => Path.Combine(Root, "Common Files", "CommTouch", "Antivirus5");

        public void InstallEngine(ulong defsVersion)
        {
            // Writes a placeholder engine file and the version file that EngineVersion reads back.
            File.WriteAllText(Path.Combine(EngineFolder, "aivse000.dll"), "engine");
            File.WriteAllText(Path.Combine(EngineFolder, "defs.version"), defsVersion.ToString(CultureInfo.InvariantCulture));
        }

        public ulong EngineVersion => ulong.Parse(File.ReadAllText(Path.Combine(EngineFolder, "defs.version")));

        public void Serve(string path, string text)
        {
            // Writes under a lock on the Files dictionary; serving the same path again replaces
            // the earlier bytes.
            lock (Backend.Files)
            {
                Backend.Files[path] = Encoding.ASCII.GetBytes(text);
            }
        }

        /// <summary>Serves a definitions file that brings the engine to version; returns its index entry.</summary>
        public string Definitions(string id, string name, ulong version, string nextId, bool corrupt = false)
        {
            // For version 5 and name good.dat the content is "5\ndefinitions good.dat\n", 23 ASCII
            // bytes, which becomes the size in the entry.
            string content = version + "\ndefinitions " + name + "\n";
            byte[] bytes = Encoding.ASCII.GetBytes(content);
            string sha;
            using (var sha256 = SHA256.Create())
            {
                // BitConverter gives uppercase hex pairs joined by dashes; removing the dashes
                // leaves a 64-character digest.
                sha = BitConverter.ToString(sha256.ComputeHash(bytes)).Replace("-", "");
            }
            // 'tampered!!!' is as long as 'definitions', so a corrupt file still matches the
            // listed size and fails only on the hash.
            Serve(FilesPath + name, corrupt ? content.Replace("definitions", "tampered!!!") : content);
            string section = "def." + id;
            // Each key is prefixed with the 'def.<id>' section name, and nextId names the entry
            // that follows this one.
            return $"[{section}]\n{section}.name={name}\n{section}.nextId={nextId}\n{section}.SHA256={sha}\n{section}.size={bytes.Length}\n{section}.DefType=AV\n";
        }

        /// <summary>Serves the compact index, naming CurVersion, and the definitions list.</summary>
        public void Index(ulong curVersion, params string[] entries)
        {
            // The compact index names the current version and points CurDefsFile at the list
            // served on the next line.
            Serve("/__svc/avdefs/compact/ssdefs.ini", $"[defs]\nCurVersion={curVersion}\nCurDefsFile=http://svc.example{FilesPath}avdefs.ini\n");
            Serve(FilesPath + "avdefs.ini", string.Join("\n", entries));
        }

        public SqliteConnection UserDatabase()
        {
            // Opens the database at the path UserDBController reports; the caller owns the
            // connection and must dispose it.
            var connection = new SqliteConnection("Data Source=" + UserDBController.DatabasePath);
            connection.Open();
            return connection;
        }

        public void Dispose()
        {
            Backend.Dispose();
            foreach (var name in new[] { "ProgramData", "XDG_CONFIG_HOME", "CommonProgramFiles" })
            {
                Environment.SetEnvironmentVariable(name, null);
            }
            // Clears pooled SQLite connections so they let go of the database file before the
            // folder is deleted.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(Root, true);
        }
    }
}
