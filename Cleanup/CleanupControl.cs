/*
 * A WPF control whose static methods look for installed software and export system state for a
 * cleanup tool. AuditSystem reads the uninstall entries of the current-user and local-machine
 * registry and returns an Audit of matched products. AuditFilePathToXML, AuditRegistryKey and
 * AuditActiveCoreRegistry each build an indented UTF-8 XML snapshot and return it as a string.
 * They all follow one pattern: a writer on a memory stream, a root element, a recursive writer for
 * the folder or key tree, then the stream's bytes decoded back into text. An instance reports
 * progress to its host through CleanupEvent, whose handlers RaiseCleanupEvent starts
 * asynchronously and EndAsyncEvent completes.
 */
using System;


using System.Linq;

using System.Linq.Expressions;

using System.Text;


using System.Windows;

using System.Windows.Controls;



using System.Windows.Input;





using Microsoft.Win32;

using System.IO;

using System.Windows.Markup;

using System.Xml;

using System.Security.Cryptography.X509Certificates;

using System.Diagnostics;

using System.Xml.Serialization;

using System.Reflection;

using System.Security.Principal;

using talnenia.InstallerCommon;
using Product = talnenia.InstallerCommon.InstallProduct;



namespace Cleanup

{
    /// <summary>
    /// Only the event members need an instance. Every audit and export method is static and can be
    /// called without creating the control.
    /// </summary>
    public class CleanupControl : Control

    {

        static CleanupControl()

        {

            // Overriding the default style key makes WPF look up a default style keyed by
            // CleanupControl's own type instead of inheriting Control's, so the control's look
            // comes from a style defined for this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CleanupControl), new FrameworkPropertyMetadata(typeof(CleanupControl)));

        }



        #region Events

        public delegate void CleanupEventCallback(string text);

        /// <summary>
        /// Subscribers receive a ControlEventArgs built from RaiseCleanupEvent's arguments.
        /// Handlers are called on thread-pool threads, never on the thread that raised the event.
        /// </summary>
        public event EventHandler<ControlEventArgs> CleanupEvent;

        /// <summary>
        /// Function to raise an event to the parent window
        /// </summary>
        /// <param name="DisplayString">String to display in the main install window</param>
        /// <param name="PercentDone">Amount of install that has been completed</param>
        /// <param name="DebugLevel">Level for event, use constants from InstallerCommon, LogLevelError..LogLevelOff</param>
        /// <param name="Display">True if the window should be updated</param>
        public void RaiseCleanupEvent(string DisplayString, int PercentDone = 0, int DebugLevel = 10, bool Display = false)
        {
            // With no subscribers nothing is queued, but the call still reaches the short sleep at
            // the end.
            if (CleanupEvent != null)
            {
                // A delegate with more than one target cannot be started with BeginInvoke, so each
                // subscriber is taken from the invocation list and started on its own.
                Delegate[] eventHandlerList = CleanupEvent.GetInvocationList();
                for (int i = 0; i < eventHandlerList.Count(); i++)
                {
                    var cb = (EventHandler<ControlEventArgs>)eventHandlerList[i];
                    // A new args object is built for every handler, so one handler changing its
                    // copy cannot affect what another handler sees.
                    var e = new ControlEventArgs(DisplayString, PercentDone, DebugLevel, Display);
                    // Handlers run on thread-pool threads and the caller does not wait for them. A
                    // handler that touches WPF elements has to marshal to their dispatcher itself.
                    // EndAsyncEvent must run EndInvoke to collect each result; the args go along
                    // as the state.
                    cb.BeginInvoke(this, e, new AsyncCallback(EndAsyncEvent), e);
                }

            }

            // Every call ends by blocking the calling thread for at least a millisecond, whether
            // or not anything was queued. The handlers started above may still be running when
            // this method returns.
            System.Threading.Thread.Sleep(1);

        }


        /// <summary>
        /// Catches exceptions from any events that the parent program didn't handle
        /// </summary>
        /// <param name="iar"></param>
        private void EndAsyncEvent(IAsyncResult iar)
        {
            // BeginInvoke on a delegate returns this remoting AsyncResult type. Its AsyncDelegate
            // gives back the exact single-target delegate that was started, and EndInvoke has to
            // be called on that same delegate.
            var ar = (System.Runtime.Remoting.Messaging.AsyncResult)iar;
            var invokedMethod = (EventHandler<ControlEventArgs>)ar.AsyncDelegate;

            try
            {
                // EndInvoke rethrows on this thread-pool thread any exception the handler threw.
                // That is why it sits inside the try, and why an unhandled handler failure reaches
                // the catch below instead of being lost.
                invokedMethod.EndInvoke(iar);
            }
            catch (Exception ex)
            {
                // The handler failure is reported through the same event at debug level 3, so
                // subscribers see it like any other message. A failure on an event of that level
                // is not reported again, so a handler that throws on every event does not start an
                // endless chain of reports.
                if (((ControlEventArgs)ar.AsyncState).DebugLevel != 3)
                    RaiseCleanupEvent(string.Format("EndAsyncEvent Exception: {0}", ex), 0, 3);
            }
        }

        #endregion

        /// <summary>
        /// Shows a modal box with a fixed text and blocks the calling thread until the user closes
        /// it.
        /// </summary>
        public static void Showbox()
        {

            MessageBox.Show("Test");

        }
        /// <summary>
        /// Returns the folder tree under pathToFolder as XML text: a root element, then one nested
        /// FolderData element per folder, each holding its subfolders and then its files. For C:\A
        /// with subfolder B and file f.dll, the result holds FolderData C:\A, containing FolderData
        /// C:\A\B and then a FileData element for f.dll. A successful result always starts with the
        /// XML declaration and is never empty. An empty return therefore always means a failure
        /// that was already shown to the user.
        /// </summary>
        public static string AuditFilePathToXML(string pathToFolder)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // UTF8Encoding(false) writes no byte-order mark. Because of that, the decoded
                    // string starts with the XML declaration and not with an invisible U+FEFF
                    // character.
                    using (XmlTextWriter x = new XmlTextWriter(stream, new UTF8Encoding(false))
                    {
                        Formatting = Formatting.Indented
                    })
                    {
                        x.WriteStartDocument();

                        // The root element has the same name as the per-file elements written
                        // inside each folder. A reader has to tell them apart by nesting: the root
                        // is the only FileData element with FolderData children.
                        x.WriteStartElement("FileData");

                        WriteFolderDataRecursivelyToXML(pathToFolder, x);

                        x.WriteEndElement();
                        x.WriteEndDocument();
                        // Close flushes the writer's buffered output into the stream before the
                        // bytes are read. Reading ToArray first could miss the end of the
                        // document. ToArray still returns the buffer after the MemoryStream has
                        // been closed.
                        x.Close();

                        return Encoding.UTF8.GetString(stream.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing folder or a subfolder that cannot be listed, ends
                // the whole export. The message and then the stack trace are shown in two modal
                // boxes, one after the other, and no partial XML is returned.
                MessageBox.Show(ex.Message);
                MessageBox.Show(ex.StackTrace);
            }

            return "";
        }
        /// <summary>
        /// Walks the tree depth-first and writes each folder's subfolders before its own files, so
        /// a folder's element wraps its whole subtree. Exceptions from reading a folder are not
        /// caught here. They travel up through every level of the recursion to the caller's catch,
        /// which discards everything written so far.
        /// </summary>
        private static void WriteFolderDataRecursivelyToXML(string PathToFiles, XmlTextWriter x)
        {
            // For a path that does not exist, the DirectoryInfo is still created, and
            // GetDirectories below throws DirectoryNotFoundException.
            DirectoryInfo dir = new DirectoryInfo(PathToFiles);

            x.WriteStartElement("FolderData");
            x.WriteAttributeString("Folder", PathToFiles);

            // The recursion has no depth limit, so the nesting of the XML matches the depth of the
            // folder tree.
            foreach (var subdir in dir.GetDirectories())
            {
                WriteFolderDataRecursivelyToXML(subdir.FullName, x);
            }
            var files = dir.GetFiles();

            // A folder with no files is closed early here. The output is the same as falling
            // through to the final WriteEndElement, just with the file loop skipped.
            if (files.Length == 0)
            {
                x.WriteEndElement();

                return;
            }

            foreach (var file in files)
            {
                // ProductVersion is null for files without a version resource, such as plain text
                // files. In that case the Version attribute below is left out rather than written
                // empty.
                var version = FileVersionInfo.GetVersionInfo(file.FullName).ProductVersion;

                X509Certificate signedBy = null;
                try
                {
                    // Only a signed managed assembly yields a certificate. Other files throw when
                    // their assembly name or signature is read, and the catch drops the error, so
                    // SignedBy is omitted. Neither read loads the assembly or keeps the file.
                    AssemblyName.GetAssemblyName(file.FullName);
                    signedBy = X509Certificate.CreateFromSignedFile(file.FullName);
                }
                catch { }

                // Each file becomes one element: Name is the file name without its folder, and
                // Size is its length in bytes as a decimal number. Version and SignedBy appear
                // only when a value was found.
                x.WriteStartElement("FileData");
                x.WriteAttributeString("Name", file.Name);
                x.WriteAttributeString("Size", file.Length.ToString());
                if (version != null)
                    x.WriteAttributeString("Version", version);
                if (signedBy != null)
                    x.WriteAttributeString("SignedBy", signedBy.Subject);
                x.WriteEndElement();
            }

            // Closes the FolderData element opened at the start of this call. It pairs with the
            // early-return close above, so every folder gets exactly one end tag.
            x.WriteEndElement();
        }

        /// <summary>
        /// Writes the key's values first and then recurses into its subkeys. A null key writes
        /// nothing, so paths that do not exist simply drop out of the output. The default value
        /// appears with an empty Name, binary data as hex bytes and a multi-string as its lines.
        /// Every key handed in is opened for this call alone, so it is closed once written.
        /// </summary>
        private static void WriteKeyRecursivelyToXML(RegistryKey basekey, XmlTextWriter x)
        {
            if (basekey == null)
                return;

            x.WriteStartElement("RegistryKey");
            x.WriteAttributeString("Key", basekey.Name);

            var names = basekey.GetValueNames();

            foreach (var name in names)
            {
                x.WriteStartElement("RegistryValue");
                x.WriteAttributeString("Name", name);
                var value = basekey.GetValue(name);
                // Binary data is written as hyphen-separated uppercase hex, so the bytes 0x01 0x0A
                // become 01-0A. A multi-string with the lines a and b becomes a, a newline, then
                // b. Any other type, such as a DWORD, is written through ToString, which gives a
                // plain decimal number.
                x.WriteAttributeString("Value", value is byte[] bytes ? BitConverter.ToString(bytes) : value is string[] lines ? string.Join("\n", lines) : value.ToString());
                x.WriteEndElement();
            }

            var keys = basekey.GetSubKeyNames();

            foreach (var key in keys)
            {
                // Each child key is opened here and closed at the end of the recursive call. A
                // subkey that opens as null, for example one removed since the names were listed,
                // is skipped by the null check at the top.
                WriteKeyRecursivelyToXML(basekey.OpenSubKey(key), x);
            }

            x.WriteEndElement();
            // The key is closed only after its element and all its children are written, because
            // the children were opened through it.
            basekey.Close();
        }

        /// <summary>
        /// Exports the key at regPath under the current user, then under the machine's 32-bit
        /// view. An absent key is skipped.
        /// </summary>
        public static string AuditRegistryKey(string regPath)
        {
            // regPath is relative to the root of each hive; "Software\X" exports
            // HKEY_CURRENT_USER\Software\X and then the same path in the local machine's 32-bit
            // view. Each key found becomes its own top-level RegistryKey element. The root can
            // therefore hold zero, one or two of them, and zero still gives a valid document with
            // an empty RegistryData element.
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (XmlTextWriter x = new XmlTextWriter(stream, new UTF8Encoding(false))
                    {
                        Formatting = Formatting.Indented
                    })
                    {
                        x.WriteStartDocument();

                        x.WriteStartElement("RegistryData");

                        var currentUser = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

                        WriteKeyRecursivelyToXML(
                            currentUser.OpenSubKey(regPath),
                            x);

                        // On a 64-bit system the 32-bit view of the local machine hive is the
                        // redirected part used by 32-bit programs. A key that exists only in the
                        // 64-bit view is not found here.
                        var localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                        WriteKeyRecursivelyToXML(
                            localMachine32.OpenSubKey(regPath),
                            x);

                        x.WriteEndElement();
                        x.WriteEndDocument();
                        x.Close();

                        return Encoding.UTF8.GetString(stream.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                MessageBox.Show(ex.StackTrace);
            }

            return "";
        }


        /// <summary>
        /// Exports a fixed list of seven keys from three hives, in the order of the calls below,
        /// into one RegistryData document. Each absent key drops out, so a machine with none of
        /// them yields only the declaration and an empty root. Failures are handled as in the other
        /// exports: two message boxes, then an empty string.
        /// </summary>
        public static string AuditActiveCoreRegistry()
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (XmlTextWriter x = new XmlTextWriter(stream, new UTF8Encoding(false))
                    {
                        Formatting = Formatting.Indented
                    })
                    {
                        x.WriteStartDocument();

                        x.WriteStartElement("RegistryData");

                        // The classes root is read in the 64-bit view for the first key and in the
                        // 32-bit view for the second, so each key is looked up only in the view
                        // given here.
                        var classesRoot64 = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64);

                        WriteKeyRecursivelyToXML(
                            classesRoot64.OpenSubKey(@"P360.ABController.ABCOMServer"),
                            x);

                        var classesRoot32 = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);

                        WriteKeyRecursivelyToXML(
                            classesRoot32.OpenSubKey(@"CLSID\{1898CAC2-D9D7-4318-9187-AA9CC2721A4C}"),
                            x);

                        var currentUser = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

                        WriteKeyRecursivelyToXML(
                            currentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Compatibility Assistant\Persisted"),
                            x);

                        var localMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

                        WriteKeyRecursivelyToXML(
                            localMachine64.OpenSubKey(@"SOFTWARE\Classes\P360.ABController.ABCOMServer"),
                            x);

                        // This single 32-bit local-machine base key serves the last three lookups.
                        // Only the subkeys opened from it are closed, by the recursive writer.
                        var localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                        WriteKeyRecursivelyToXML(
                            localMachine32.OpenSubKey(@"SOFTWARE\Classes\CLSID\{1898CAC2-D9D7-4318-9187-AA9CC2721A4C}"),
                            x);

                        WriteKeyRecursivelyToXML(
                            localMachine32.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{5E8CEF9E-8C14-4DEC-86E8-435E2A9194F2}"),
                            x);
                        WriteKeyRecursivelyToXML(
                            localMachine32.OpenSubKey(@"SOFTWARE\Phoenix360"),
                            x);

                        x.WriteEndElement();
                        x.WriteEndDocument();
                        x.Close();

                        return Encoding.UTF8.GetString(stream.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while writing ends the whole export, even if some keys were already
                // written. None of that partial output is returned.
                MessageBox.Show(ex.Message);
                MessageBox.Show(ex.StackTrace);
            }

            return "";
        }

        /// <summary>
        /// Builds an Audit by going through every subkey of the Uninstall key for each hive and
        /// view pair, and adding a product for each recognised entry. On a 64-bit OS this makes
        /// three passes: current user in the 32-bit view, then local machine in the 32-bit view,
        /// then local machine in the 64-bit view. A 32-bit OS makes two passes. Products are added
        /// in the order the passes run and the subkeys are listed.
        /// </summary>
        private static Audit AuditRegistry()
        {
            var audit = new Audit();

            // The order of this array decides that current-user entries come before local-machine
            // entries in DetectedProducts.
            var hives = new RegistryHive[]
            {
                RegistryHive.CurrentUser,
                RegistryHive.LocalMachine
            };

            RegistryView[] registryViews = null;

            // A 32-bit OS has only the 32-bit view. On a 64-bit OS both views are scanned, 32-bit
            // first, except for the current user's Software key: both views share it, so it is
            // read in the first view only.
            if (Environment.Is64BitOperatingSystem)
            {
                registryViews = new RegistryView[]
                {
                    RegistryView.Registry32,
                    RegistryView.Registry64
                };
            }
            else
            {
                registryViews = new RegistryView[]
                {
                    RegistryView.Registry32
                };
            }

            foreach (var hive in hives)
            {
                foreach (var regView in registryViews)
                {
                    // registryViews[0] is the 32-bit view in both branches above, so the current
                    // user is always read in that view alone.
                    if (hive == RegistryHive.CurrentUser && regView != registryViews[0])
                        continue;

                    RegistryKey uninstallKey = null;
                    RegistryKey baseKey = null;
                    try
                    {
                        // If opening fails for one hive and view pair, only that pair is skipped
                        // and the other passes still run. An absent Uninstall key gives null and
                        // is skipped by the check below.
                        baseKey = RegistryKey.OpenBaseKey(hive, regView);
                        uninstallKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    if (baseKey != null && uninstallKey != null)
                    {

                        // Each uninstall subkey is matched twice and independently: first by its
                        // DisplayName text, then by its key name. One entry can therefore add two
                        // products if it matches both. The Uninstall key is closed once they are read.
                        var names = uninstallKey.GetSubKeyNames();
                        // The using wraps the whole loop, so the Uninstall key is disposed after
                        // the last subkey, and also if an exception escapes the loop.
                        using (uninstallKey)
                        foreach (var name in names)
                        {
                            try
                            {
                                using (var key = uninstallKey.OpenSubKey(name))
                                {
                                    // The entry stays open only for the display-name checks. The
                                    // key-name checks further down reopen it, because this using
                                    // has already closed it by then.
                                    var displayName = key.GetValue("DisplayName")?.ToString();
                                    // An entry without a DisplayName value is skipped entirely.
                                    // This continue also skips the key-name matching below, so
                                    // such an entry is never recognised by its key name either.
                                    if (displayName == null)
                                        continue;
                                    // Contains is an ordinal, case-sensitive substring test. The
                                    // else-if chain adds at most one product per entry from the
                                    // display name: the first fragment that matches wins, even if
                                    // a later one would match too.
                                    if (displayName.Contains("Norton Utilities"))
                                    {
                                        // This branch passes the display name itself as the
                                        // product's identifier and does not assign DisplayName
                                        // afterwards, unlike the branches that follow.
                                        var product = new Product(displayName);
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();

                                        audit.DetectedProducts.Add(product);
                                    }
                                    else if (displayName.Contains("System Checkup"))
                                    {
                                        // This branch uses a fixed identifier and stores the
                                        // display name separately. Every entry matched here gets
                                        // the same identifier, whatever its version.
                                        var product = new Product("SCU");
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();

                                        audit.DetectedProducts.Add(product);
                                    }
                                    else if (displayName.Contains("PC Optimizer"))
                                    {
                                        var product = new Product(displayName);
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();

                                        audit.DetectedProducts.Add(product);
                                    }
                                    else if (displayName.Contains("System Booster"))
                                    {
                                        var product = new Product(displayName);
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();

                                        audit.DetectedProducts.Add(product);
                                    }
                                    else if (displayName.Contains("Total Cleaner"))
                                    {
                                        var product = new Product(displayName);
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();

                                        audit.DetectedProducts.Add(product);
                                    }
                                }

                                // Key names are matched by substring too, so a subkey named with
                                // braces around the identifier, or with text after it, still
                                // matches. As a second independent chain, at most one product per
                                // entry comes from the key name.
                                if (name.Contains("5E8CEF9E-8C14-4DEC-86E8-435E2A9194F2"))
                                {
                                    var product = new Product("ActiveCore");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                                else if (name.Contains("0E7CDD4F-06C5-4609-9D0A-E056AEA54096"))
                                {
                                    var product = new Product("ActiveCore5");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                                else if (name.Contains("AE251E8F-2A54-49D8-84CC-914D86A0A207"))
                                {
                                    var product = new Product("P360");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                                else if (name.Contains("8F0CD7D1-42F3-4195-95CD-833578D45057"))
                                {
                                    var product = new Product("MK");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                                else if (name.Contains("PrivacyGuardian"))
                                {
                                    var product = new Product("PG");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                                else if (name.Contains("9C67F7FB-5E42-42CF-98FD-2D42514F127B"))
                                {
                                    var product = new Product("SM10.8");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                                else if (name.Contains("55FD1D5A-7AEF-4DA3-8FAF-A71B2A52FFC7"))
                                {
                                    var product = new Product("SM12");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                                else if (name.Contains("1E5E7177-5156-4541-B8D5-B0C7E9064329"))
                                {
                                    var product = new Product("SM15.5");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                                else if (name.Contains("49DCB5CB-235B-4A14-BD8E-1E9FC1B0311C"))
                                {
                                    var product = new Product("SM16");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                                else if (name.Contains("DD0DFA41-5139-45D0-986C-3C1A5C648CAA"))
                                {
                                    var product = new Product("SM16.5");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                                else if (name.Contains("165302AF-6F27-4BA2-A34F-329D4BE595AA"))
                                {
                                    var product = new Product("SM17Beta");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                                else if (name.Contains("BF979795-8FC8-4FB5-AC26-CC753CA140BE"))
                                {
                                    var product = new Product("SM17.0");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                                else if (name.Contains("95129D61-FF52-4FA8-A403-3E31FC5D9696"))
                                {
                                    // Only this branch and the next one also record the
                                    // InstallLanguage value. In every other product it is left
                                    // unset.
                                    var product = new Product("SM17.1-19.0");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("UninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                        product.InstallLanguage = key.GetValue("InstallLanguage")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                                else if (name.Contains("{D56C7EAB-BEE6-4D51-86CF-419FFC07FF11}_is1"))
                                {
                                    var product = new Product("SR5");
                                    using (var key = uninstallKey.OpenSubKey(name))
                                    {
                                        product.DisplayName = key.GetValue("DisplayName")?.ToString();
                                        product.Version = new ProductVersion(key.GetValue("DisplayVersion")?.ToString());
                                        product.UninstallString = key.GetValue("QuietUninstallString")?.ToString();
                                        product.InstallLocation = key.GetValue("InstallLocation")?.ToString();
                                        product.InstallLanguage = key.GetValue("InstallLanguage")?.ToString();
                                    }

                                    audit.DetectedProducts.Add(product);
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                                MessageBox.Show(ex.StackTrace);
                            }

                        }
                    }
                }
            }

            // Duplicates are not removed. An entry present in both local-machine views adds its
            // product once per view, and a single entry can add one product by display name and
            // another by key name.
            return audit;
        }

        /// <summary>
        /// The only public entry point for product detection. It runs the registry scan alone; the
        /// folder and key exports are separate calls that callers make themselves.
        /// </summary>
        public static Audit AuditSystem()
        {
            return AuditRegistry();
        }
    }

}
