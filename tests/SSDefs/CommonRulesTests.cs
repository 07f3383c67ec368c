/*
 * Tests the updater's shared helpers: INI parsing, download with size and hash checks, plain
 * download, the licensing check when offline, registry and app-data settings, and the debug switch
 * with the log it controls. xUnit builds a new instance for each test, so each test gets its own
 * SSDefsFixture, with data folders redirected under a fresh temporary root and a local backend,
 * and Dispose tears them down afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Win32;
using talnenia.Common;
using talnenia.Common.Net;
using talnenia.Controller.Entitlement;
using talnenia.Infrastructure;
using Tests.Helpers;
using Xunit;

namespace Tests.SSDefs
{
    public class CommonRulesTests : IDisposable
    {
        /// <summary>
        /// Built with the test instance, so the environment variables point at the temporary root
        /// before any test body runs.
        /// </summary>
        private readonly SSDefsFixture machine = new SSDefsFixture();

        public void Dispose() => machine.Dispose();

        [Fact]
        public void IniFileReader_reads_sections_and_keys_without_regard_to_case()
        {
            string ini = Path.Combine(machine.Root, "test.ini");
            // The file has a comment line, a key and value padded with spaces, and a key with an
            // empty value, so one file shows how comments, trimming and empty values are read.
            File.WriteAllText(ini, "; comment\n[Defs]\n CurVersion = 42 \nempty=\n[latest]\nversion=1.2\n");
            var reader = new IniFileReader(ini);

            // Lowercase 'defs' and 'curversion' find '[Defs]' and 'CurVersion', and the spaces
            // around '42' are trimmed off.
            Assert.Equal("42", reader.GetEntryValue("defs", "curversion"));
            // A key with nothing after '=' gives an empty string, not null, unlike the missing
            // keys below.
            Assert.Equal("", reader.GetEntryValue("defs", "empty"));
            Assert.Equal("1.2", reader.GetEntryValue("latest", "version"));
            // 'version' exists only in '[latest]', so a lookup is limited to the named section.
            Assert.Null(reader.GetEntryValue("defs", "version"));
            Assert.Null(reader.GetEntryValue("missing", "CurVersion"));
        }

        [Fact]
        public void DownloadAndValidateFile_keeps_no_file_of_the_wrong_size_or_a_failed_download()
        {
            string file = Path.Combine(machine.Root, "def.dat");
            string url = "http://svc.example" + SSDefsFixture.FilesPath;
            string entry = machine.Definitions("1", "good.dat", 5, "");
            // Reads the SHA256 and size back out of the index entry, the values the updater would
            // take from the index.
            string sha = entry.Split('\n').First(l => l.Contains(".SHA256=")).Split('=')[1];
            long size = long.Parse(entry.Split('\n').First(l => l.Contains(".size=")).Split('=')[1]);

            // The hash is passed in lowercase and still matches the uppercase digest, so the
            // comparison ignores case.
            Assert.True(UpdaterUtil.DownloadAndValidateFile(url + "good.dat", file, size, sha.ToLowerInvariant()));
            Assert.True(File.Exists(file));

            // A size one byte too large fails, and the file the previous call kept is deleted.
            Assert.False(UpdaterUtil.DownloadAndValidateFile(url + "good.dat", file, size + 1, sha));
            Assert.False(File.Exists(file));

            // An earlier file is deleted even when the download itself fails, unlike
            // DownloadFile's default below.
            File.WriteAllText(file, "old");
            Assert.False(UpdaterUtil.DownloadAndValidateFile(url + "missing.dat", file, size, sha));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void DownloadFile_leaves_an_earlier_copy_unless_told_to_delete_it()
        {
            string file = Path.Combine(machine.Root, "index.ini");
            string missing = "http://svc.example/__svc/missing.ini";
            File.WriteAllText(file, "old");

            // By default a failed download leaves the earlier copy untouched; passing true deletes
            // it.
            Assert.False(UpdaterUtil.DownloadFile(missing, file));
            Assert.Equal("old", File.ReadAllText(file));
            Assert.False(UpdaterUtil.DownloadFile(missing, file, true));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void The_subscription_is_expired_when_the_licensing_service_cannot_be_reached()
        {
            // Sends all web requests to a loopback port taken from Backend.FreePort, so the
            // licensing service cannot be reached.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Backend.FreePort());

            EntitlementController.Initialize(false);

            // An unreachable service counts as expired, and full definitions are then switched
            // off.
            Assert.True(EntitlementController.IsServiceExpired);
            Assert.False(EntitlementController.SystemShield.UseFullDefs);
        }

        [Fact]
        public void Settings_are_read_from_and_written_to_the_product_key()
        {
            // Opens or creates the key in the 64-bit view of the current user's hive, under the
            // value name the setting reads.
            using (var user = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64).CreateSubKey(@"Software\talnenia technologies"))
            {
                // DWord 1 reads as true and 0 as false; the flip between the two asserts shows the
                // value is read again on each access.
                user.SetValue("SSShowProgrsssDuringAVUpdatesIsChecked", 1, RegistryValueKind.DWord);
                Assert.True(Settings.UserData.SSShowProgressDuringAVUpdatesIsChecked);
                user.SetValue("SSShowProgrsssDuringAVUpdatesIsChecked", 0, RegistryValueKind.DWord);
                Assert.False(Settings.UserData.SSShowProgressDuringAVUpdatesIsChecked);
            }
            var when = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Local);
            // Round trip of a local-kind DateTime through the app-data settings.
            Settings.AppData.AVDefsUpdateTime = when;
            Assert.Equal(when, Settings.AppData.AVDefsUpdateTime);
        }

        [Fact]
        public void The_command_line_debug_switch_turns_on_the_log()
        {
            var commands = new AppCommandLine();
            commands.Validate(new[] { "AVDefs" });
            Assert.False(commands.IsDebugLog);
            commands.Validate(new[] { "AVDefs", "/Debug" });
            Assert.True(commands.IsDebugLog);

            // Logging checks the static Controller.IsDebugLog at each call: while it is off,
            // nothing is written and the log file is not even created.
            talnenia.Controller.Controller.IsDebugLog = false;
            Logging.Log("quiet", Category.Info, Priority.Low);
            Assert.False(File.Exists(Logging.LogFile));
            talnenia.Controller.Controller.IsDebugLog = commands.IsDebugLog;
            // Written as '[Category] [Priority] message' followed by the exception's type and
            // message.
            Logging.Log("failed: ", new InvalidOperationException("boom"), Category.Exception, Priority.Medium, false);
            // Resets the static flag so later tests start with logging off.
            talnenia.Controller.Controller.IsDebugLog = false;
            string log = File.ReadAllText(Logging.LogFile);
            Assert.Contains("[Exception] [Medium] failed: System.InvalidOperationException: boom", log);
            Assert.DoesNotContain("quiet", log);
        }
    }
}
