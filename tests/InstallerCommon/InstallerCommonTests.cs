/*
 * Tests pieces of the installer library one at a time: brand names, hash strings, version parsing,
 * reading an uninstall registry key, delivery of the cleanup event to its listeners, and removal
 * of scheduled tasks. The hash and registry tests work on a temporary file and a per-run key under
 * the current user, deleted at the end. The task tests point TASKSCHEDULER_STORE at a fresh
 * temporary folder for each test, build the tasks there as files, call the deletion method and
 * then list what is left.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using talnenia.InstallerCommon;
using Xunit;

namespace Tests.InstallerCommon
{
    public class BrandTests
    {
        [Fact]
        public void ProductName_comes_from_the_product_id_whatever_its_case()
        {
            // ProductName is not set here; it is looked up from ProductID alone.
            var brand = new Brand { ProductID = "88a8c50e-b46f-4067-b6d0-771dc3ccd0be" };
            Assert.Equal("System Mechanic Pro", brand.ProductName);
        }

        [Fact]
        public void An_unknown_product_id_falls_back_to_the_SMUD_name()
        {
            // An ID that matches no product gives the SMUD product's name.
            Assert.Equal(Brand.Products.SMUD.Name, Brand.Products.GetProductName("not-a-product"));
        }
    }

    public class HashingTests
    {
        [Theory]
        [InlineData("MD5", "900150983CD24FB0D6963F7D28E17F72")]
        [InlineData("SHA1", "A9993E364706816ABA3E25717850C26C9CD0D89D")]
        [InlineData("SHA256", "BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD")]
        public void HashOfBytes_gives_uppercase_hex(string style, string expected)
        {
            // Each expected value is the digest of the three ASCII bytes "abc" for that style, as
            // uppercase hex with no separators, e.g. 32 digits for the 16-byte MD5.
            Assert.Equal(expected, Hashing.HashOfBytes(Encoding.ASCII.GetBytes("abc"), style));
        }

        [Fact]
        public void HashOfFile_hashes_the_file_and_reports_a_missing_one()
        {
            // GetTempFileName creates the file empty, so after the write it holds exactly the
            // bytes "abc".
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Hashing.HashOfFile(file, "SHA1"));
            // Another handle that grants only FileShare.Read is open, so HashOfFile must open the
            // file for reading alone and share it with that handle, or this second hash fails.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Hashing.HashOfFile(file, "SHA1"));
            }
            File.Delete(file);
            // With the file gone, the one-argument overload returns the text "IOException" instead
            // of throwing.
            Assert.Equal("IOException", Hashing.HashOfFile(file));
        }

        [Fact]
        public void An_unknown_hash_style_gives_Exception()
        {
            // A style it does not know gives the text "Exception", not a hash and not a throw.
            Assert.Equal("Exception", Hashing.HashOfBytes(new byte[] { 1 }, "CRC"));
        }
    }

    public class ProductTests
    {
        [Theory]
        [InlineData("10.5.1.7", "10.5.1.7")]
        [InlineData("7.5", "7.5")]
        [InlineData("1.x.3", "1")]
        [InlineData(null, "")]
        public void ProductVersion_prints_up_to_the_first_missing_part(string text, string printed)
        {
            // "1.x.3" prints "1": "x" is not a number, so printing stops there although "3" would
            // parse; null prints an empty string.
            Assert.Equal(printed, new ProductVersion(text).ToString());
        }

        [Fact]
        public void InstallProduct_is_read_from_an_uninstall_key()
        {
            // A fresh GUID in the path keeps runs from reading each other's values.
            string path = @"Software\talnenia tests\Uninstall\" + Guid.NewGuid();
            using (var key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue("DisplayName", "Total Cleaner");
                key.SetValue("DisplayVersion", "3.2");
                key.SetValue("UninstallString", "uninst.exe /S");
                key.SetValue("InstallLocation", @"C:\TC");

                var product = new InstallProduct(key);

                Assert.Equal("Total Cleaner", product.Name);
                // Both names come from DisplayName, the only name value written to the key.
                Assert.Equal("Total Cleaner", product.DisplayName);
                Assert.Equal(3, product.Version.Major);
                Assert.Equal(2, product.Version.Minor);
                // "3.2" has no third part, and a missing part reads as -1.
                Assert.Equal(-1, product.Version.Release);
                Assert.Equal("uninst.exe /S", product.UninstallString);
                Assert.Equal(@"C:\TC", product.InstallLocation);
                // No value for SMPF was written, and it stays null.
                Assert.Null(product.SMPF);
            }
            Registry.CurrentUser.DeleteSubKeyTree(path);
        }
    }

    public class CleanupEventTests
    {
        /// <summary>
        /// Waiting up to five seconds lets the event arrive from another thread; a timeout fails
        /// the test with that message.
        /// </summary>
        private static ControlEventArgs Next(BlockingCollection<ControlEventArgs> events)
        {
            Assert.True(events.TryTake(out var e, 5000), "no event arrived");
            return e;
        }

        [Fact]
        public void Every_listener_gets_its_own_event_args()
        {
            var cleanup = new Cleanup();
            var first = new BlockingCollection<ControlEventArgs>();
            var second = new BlockingCollection<ControlEventArgs>();
            cleanup.CleanupEvent += (s, e) => first.Add(e);
            cleanup.CleanupEvent += (s, e) => second.Add(e);

            cleanup.RaiseCleanupEvent("Removing files", 40, 7, true);

            var a = Next(first);
            var b = Next(second);
            // Each listener gets its own args object carrying the same values.
            Assert.NotSame(a, b);
            Assert.Equal("Removing files", a.Text);
            Assert.Equal(40, a.Percent);
            Assert.Equal(7, a.DebugLevel);
            Assert.True(a.Display);
            Assert.Equal(a.Text, b.Text);
        }

        [Fact]
        public void A_listener_that_throws_is_reported_at_debug_level_3_once()
        {
            var cleanup = new Cleanup();
            var seen = new BlockingCollection<ControlEventArgs>();
            cleanup.CleanupEvent += (s, e) => seen.Add(e);
            // This listener throws on every call, the report of its own failure included.
            cleanup.CleanupEvent += (s, e) => throw new InvalidOperationException("listener failed");

            cleanup.RaiseCleanupEvent("step");

            // The first listener gets two events, the step and the failure report, in no set
            // order, so the report is picked out by its debug level of 3.
            var events = new[] { Next(seen), Next(seen) };
            var report = events.Single(e => e.DebugLevel == 3);
            Assert.Contains("EndAsyncEvent Exception", report.Text);
            Assert.Contains("listener failed", report.Text);
            Assert.Equal(0, report.Percent);
            // The listener fails on the report too; that failure is not reported again.
            Assert.False(seen.TryTake(out _, 500));
        }
    }

    public class TaskSchedulerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds the class anew for each test, so each test gets its own empty store.
        /// </summary>
        private readonly string store = Path.Combine(Path.GetTempPath(), "tasks-" + Guid.NewGuid());

        public TaskSchedulerTests()
        {
            Directory.CreateDirectory(store);
            // The task service reads this variable each time one is built, so the code under test
            // works on this folder.
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STORE", store);
        }

        public void Dispose()
        {
            // Unset first, so task services built later go back to the default store.
            Environment.SetEnvironmentVariable("TASKSCHEDULER_STORE", null);
            Directory.Delete(store, true);
        }

        private void Task(params string[] path)
        {
            // The last part is the task's file name and any earlier parts are folders, e.g.
            // ("Other", "X") writes the file X inside store/Other.
            string file = Path.Combine(new[] { store }.Concat(path).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<Task/>");
        }

        /// <summary>
        /// Lists every file and folder left, relative to the store with '/' separators and sorted
        /// ordinally, so a folder shows up as an entry of its own.
        /// </summary>
        private string[] Left() => Directory.GetFileSystemEntries(store, "*", SearchOption.AllDirectories)
            .Select(p => p.Substring(store.Length + 1).Replace('\\', '/')).OrderBy(p => p, StringComparer.Ordinal).ToArray();

        [Fact]
        public void DeleteSCUTasks_removes_only_the_checkup_tasks_of_the_root()
        {
            Task("talnenia System Checkup Daily");
            Task("talnenia System Checkup Weekly");
            Task("Backup");
            Task("Other", "talnenia System Checkup Daily");

            TaskSchedulerEx.DeleteSCUTasks();

            // Only the two checkup tasks of the root go; the same name under Other and the
            // unrelated Backup stay.
            Assert.Equal(new[] { "Backup", "Other", "Other/talnenia System Checkup Daily" }, Left());
        }

        [Fact]
        public void DeleteTasks_removes_the_product_tasks_and_folders()
        {
            Task("SystemMechanic Scan");
            Task("Live Boost Process");
            Task("Backup");
            Task("talnenia", "Updater");
            Task("talnenia", "Scan");
            Task("Phoenix360", "Agent");
            Task("Vendor", "SystemMechanic Copy");

            TaskSchedulerEx.DeleteTasks();

            // The two product tasks of the root and the talnenia and Phoenix360 folders with their
            // tasks are gone; a task with a product-like name inside another folder stays.
            Assert.Equal(new[] { "Backup", "Vendor", "Vendor/SystemMechanic Copy" }, Left());
        }
    }
}
