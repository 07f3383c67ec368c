/*
 * Tests the AV definitions update against SSDefsFixture, whose calls set the installed engine's
 * version and serve an index and a definitions list through the Backend helper. Each entry of a
 * list names a key, a file, the version that file brings the engine to and the next key, so a
 * chain runs from the engine's version toward "Current", the full definitions. The tests follow
 * which files are fetched and applied, and check the engine's final version, the update time in
 * the registry and the history row in the user database.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;
using talnenia.Controller.SQLite;
using talnenia.SSDefs;
using Xunit;

namespace Tests.SSDefs
{
    public class AVDownloaderTests : IDisposable
    {
        /// <summary>
        /// A new fixture for each test, since xUnit builds the class anew each time; Dispose tears
        /// it down.
        /// </summary>
        private readonly SSDefsFixture machine = new SSDefsFixture();

        public void Dispose() => machine.Dispose();

        /// <summary>
        /// Paths in the order the backend received them.
        /// </summary>
        private string[] Requested() => machine.Backend.Requests.Select(r => r.Path).ToArray();

        private string[] DownloadedDefinitions() =>
            Directory.GetFiles(Path.Combine(machine.Root, "ProgramData"), "*.dat", SearchOption.AllDirectories);

        [Fact]
        public void UpdateDefs_follows_the_incremental_chain_to_CurVersion_and_records_the_update()
        {
            machine.InstallEngine(100);
            // Trace: the engine at 100 takes entry "100", whose inc_100.dat brings it to 101;
            // entry "101" gives inc_101.dat and 102, which equals CurVersion, so "Current" is
            // never reached.
            machine.Index(102,
                machine.Definitions("100", "inc_100.dat", 101, "101"),
                machine.Definitions("101", "inc_101.dat", 102, "Current"),
                machine.Definitions("Current", "full.dat", 102, ""));
            // One second earlier, so a stored time cut to whole seconds still compares as not
            // before.
            DateTime before = DateTime.Now.AddSeconds(-1);

            Assert.True(new AVDownloader().UpdateDefs());

            Assert.Equal(102UL, machine.EngineVersion);
            Assert.DoesNotContain(SSDefsFixture.FilesPath + "full.dat", Requested());
            // No downloaded .dat file is left under ProgramData once it has been applied.
            Assert.Empty(DownloadedDefinitions());
            // The 64-bit view is named, so a 32-bit test process is not redirected to the
            // WOW6432Node copy.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"Software\talnenia technologies"))
            {
                Assert.True(DateTime.Parse((string)key.GetValue("AVDefsUpdateTime")) >= before);
            }
            using (var db = machine.UserDatabase())
            using (var query = new SqliteCommand("SELECT ToolId, Template, Count, Action, Status FROM History", db))
            using (var row = query.ExecuteReader())
            {
                Assert.True(row.Read());
                Assert.Equal(7L, row.GetInt64(0));
                Assert.Equal("AV definitions updated: {0} file(s) applied", row.GetString(1));
                // Count is stored as text: two files were applied.
                Assert.Equal("2", row.GetString(2));
                Assert.Equal("Update", row.GetString(3));
                Assert.Equal("Update", row.GetString(4));
                Assert.False(row.Read());
            }
        }

        [Fact]
        public void A_chain_that_leaves_the_engine_behind_ends_with_the_full_definitions()
        {
            machine.InstallEngine(100);
            // After inc_100.dat the engine is at 101, short of CurVersion 103, so full.dat is
            // fetched and brings it to 103.
            machine.Index(103,
                machine.Definitions("100", "inc_100.dat", 101, "Current"),
                machine.Definitions("Current", "full.dat", 103, ""));

            Assert.True(new AVDownloader().UpdateDefs());

            Assert.Equal(103UL, machine.EngineVersion);
            Assert.Contains(SSDefsFixture.FilesPath + "full.dat", Requested());
            Assert.Empty(DownloadedDefinitions());
        }

        [Fact]
        public void A_file_with_the_wrong_hash_never_reaches_the_engine()
        {
            machine.InstallEngine(100);
            // Applied, the tampered file would bring the engine to 150 and end the update there.
            machine.Index(102,
                machine.Definitions("100", "inc_100.dat", 101, "101"),
                machine.Definitions("101", "inc_101.dat", 150, "Current", corrupt: true),
                machine.Definitions("Current", "full.dat", 102, ""));

            Assert.True(new AVDownloader().UpdateDefs());

            Assert.Equal(102UL, machine.EngineVersion);
            Assert.Empty(DownloadedDefinitions());
        }

        [Fact]
        public void Only_the_files_that_validate_are_applied_and_counted()
        {
            machine.InstallEngine(100);
            // The rejected first file leaves the engine at 100; one valid file then brings it to
            // 102, and only that file is counted.
            machine.Index(102,
                machine.Definitions("100", "inc_100.dat", 150, "101", corrupt: true),
                machine.Definitions("101", "inc_101.dat", 102, "Current"),
                machine.Definitions("Current", "full.dat", 102, ""));

            Assert.True(new AVDownloader().UpdateDefs());

            Assert.Equal(102UL, machine.EngineVersion);
            using (var db = machine.UserDatabase())
            using (var query = new SqliteCommand("SELECT Count FROM History", db))
            {
                Assert.Equal("1", query.ExecuteScalar());
            }
        }

        [Fact]
        public void UpdateDefs_fails_and_records_nothing_when_no_definitions_can_be_had()
        {
            machine.InstallEngine(100);
            // No index at all.
            Assert.False(new AVDownloader().UpdateDefs());
            // An index whose definitions list is missing.
            machine.Serve("/__svc/avdefs/compact/ssdefs.ini", $"[defs]\nCurVersion=101\nCurDefsFile=http://svc.example{SSDefsFixture.FilesPath}avdefs.ini\n");
            Assert.False(new AVDownloader().UpdateDefs());
            // A definitions list whose files all fail validation, the full definitions too.
            machine.Index(101,
                machine.Definitions("100", "inc_100.dat", 101, "Current", corrupt: true),
                machine.Definitions("Current", "full.dat", 101, "", corrupt: true));
            Assert.False(new AVDownloader().UpdateDefs());

            Assert.Equal(100UL, machine.EngineVersion);
            // No database file exists, so none of the three attempts wrote a history row.
            Assert.False(File.Exists(UserDBController.DatabasePath));
        }

        [Fact]
        public void UpdateDefs_fails_when_the_engine_is_not_installed()
        {
            machine.Index(102, machine.Definitions("Current", "full.dat", 102, ""));

            Assert.False(new AVDownloader().UpdateDefs());

            // The installed check comes before any download: full.dat is never requested and no
            // version file is written.
            Assert.False(File.Exists(Path.Combine(machine.EngineFolder, "defs.version")));
            Assert.DoesNotContain(SSDefsFixture.FilesPath + "full.dat", Requested());
        }

        [Fact]
        public void An_engine_already_at_CurVersion_downloads_no_definitions()
        {
            machine.InstallEngine(102);
            machine.Index(102, machine.Definitions("Current", "full.dat", 102, ""));

            Assert.True(new AVDownloader().UpdateDefs());

            // Only the index is fetched; with the engine already at 102 neither the definitions
            // list nor any file is requested.
            Assert.Equal(new[] { "/__svc/avdefs/compact/ssdefs.ini" }, Requested());
        }
    }
}
