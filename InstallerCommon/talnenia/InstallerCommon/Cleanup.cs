/*
 * Finds installed products by reading the Windows Uninstall registry entries, and turns folders
 * and registry keys into XML text for reports. AuditSystem returns an Audit whose DetectedProducts
 * come from two tests on each Uninstall entry: its key name against fixed product codes, and its
 * DisplayName against a list of names. It reads the current-user and local-machine hives and, on
 * 64-bit Windows, both registry views. Each XML method builds one indented UTF-8 document in
 * memory and hands a single XmlTextWriter to recursive helpers, which open and close nested
 * elements in strict order so the output mirrors the tree. Errors are caught, shown in message
 * boxes, and answered with an empty string or a partial result. Progress text reaches listeners
 * through CleanupEvent, which is raised asynchronously, one thread-pool call per listener.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using System.Diagnostics;
using System.Linq;

namespace talnenia.InstallerCommon
{
    /// <summary>
    /// Only the event and its raiser belong to an instance. Every audit and XML method is static
    /// and keeps no state between calls.
    /// </summary>
    public class Cleanup
    {


        /// <summary>
        /// Listeners receive the message, percent done, debug level and display flag on thread-pool
        /// threads, not on the raiser's thread. A handler that updates a window therefore needs to
        /// pass that work to the window's dispatcher.
        /// </summary>
        public event EventHandler<ControlEventArgs> CleanupEvent;



        /// <summary>
        /// Returns as soon as the listeners are started and never waits for them to finish. Each
        /// listener gets its own ControlEventArgs built from the same four values. The defaults
        /// give percent 0, debug level 10 and Display false.
        /// </summary>
        public void RaiseCleanupEvent(string DisplayString, int PercentDone = 0, int DebugLevel = 10, bool Display = false)
        {

            if (CleanupEvent != null)
            {

                foreach (EventHandler<ControlEventArgs> sh in CleanupEvent.GetInvocationList().Cast<EventHandler<ControlEventArgs>>())
                {

                    ControlEventArgs arg = new ControlEventArgs(DisplayString, PercentDone, DebugLevel, Display);

                    // BeginInvoke needs a delegate with a single target, so each listener from the
                    // invocation list is started on its own. A listener that throws or blocks then
                    // neither stops the others nor holds up the caller. The args go along as the
                    // state, for EndAsyncEvent.
                    sh.BeginInvoke(this, arg, new AsyncCallback(EndAsyncEvent), arg);

                }

            }

            // Pauses the calling thread for at least one millisecond after every raise, whether or
            // not any listener is attached. A loop that raises many messages therefore yields the
            // processor briefly between them.
            Thread.Sleep(1);

        }



        /// <summary>
        /// Runs on a thread-pool thread once a listener started by RaiseCleanupEvent has finished.
        /// EndInvoke completes that call and rethrows anything the listener threw, which is why it
        /// sits inside a try.
        /// </summary>
        private void EndAsyncEvent(IAsyncResult iar)
        {



            // The IAsyncResult from a delegate's BeginInvoke is a remoting AsyncResult. Its
            // AsyncDelegate gives back the listener that was called, and EndInvoke has to be
            // called on that same delegate.
            AsyncResult ar = (AsyncResult)iar;

            EventHandler<ControlEventArgs> invokedMethod = (EventHandler<ControlEventArgs>)ar.AsyncDelegate;

            try
            {

                invokedMethod.EndInvoke(iar);

            }

            catch (Exception ex)
            {

                // The failure is reported to every current listener as a new event at debug level
                // 3. A failure on an event of that level is not reported again, so a listener that
                // throws on every event does not start an endless chain of reports.
                if (((ControlEventArgs)ar.AsyncState).DebugLevel != 3)
                    RaiseCleanupEvent(string.Format("EndAsyncEvent Exception: {0}", ex), 0, 3);

            }



        }

        public static void Showbox(){

			MessageBox.Show("Test");

		}

		/// <summary>
		/// Returns an XML document listing the folder tree under pathToFolder, with each file's
		/// name, size, product version and signer. Any error, such as a missing folder or a denied
		/// subfolder, abandons the whole document. The message and stack trace are then shown in
		/// two message boxes, and an empty string is returned.
		/// </summary>
		public static string AuditFilePathToXML(string pathToFolder)
		{

			try{

			using (var memoryStream = new MemoryStream()){

				// UTF8Encoding(false) writes no byte order mark, so the decoded string starts with
				// the XML declaration rather than with an invisible BOM character.
				XmlTextWriter xml = new XmlTextWriter(memoryStream, new UTF8Encoding(false));

				xml.Formatting = Formatting.Indented;

				using (XmlTextWriter x = xml)
				{
					x.WriteStartDocument();
					x.WriteStartElement("FileData");

					// The root element has the same name, FileData, as the per-file elements
					// written inside the tree. A reader can only tell them apart by their depth.
					WriteFolderDataRecursivelyToXML(pathToFolder, x);

					x.WriteEndElement();
					x.WriteEndDocument();

					// Close flushes the buffered text into memoryStream before it is read. ToArray
					// still works on a MemoryStream after it has been closed.
					x.Close();

					return Encoding.UTF8.GetString(memoryStream.ToArray());

				}
			}

						}catch(Exception e){

				MessageBox.Show(e.Message);

				MessageBox.Show(e.StackTrace);

			}

			return "";

		}


		/// <summary>
		/// Writes one FolderData element for PathToFiles and keeps it open while every subfolder is
		/// written, depth first, and then its files, so children nest inside their parent. Example:
		/// folder A has no files of its own and holds subfolder B, which holds x.dll; the output is
		/// FolderData A containing FolderData A\B containing FileData x.dll. Exceptions from
		/// listing a folder propagate to AuditFilePathToXML.
		/// </summary>
		private static void WriteFolderDataRecursivelyToXML(string PathToFiles, XmlTextWriter x)
		{

			DirectoryInfo d = new DirectoryInfo(PathToFiles);

			x.WriteStartElement("FolderData");

			// The top folder is recorded with the path exactly as the caller passed it. Subfolders
			// carry the absolute FullName from GetDirectories.
			x.WriteAttributeString("Folder", PathToFiles);



			foreach (var subdir in d.GetDirectories())

				WriteFolderDataRecursivelyToXML(subdir.FullName, x);



			var files = d.GetFiles();

			// A folder with no files still has its element closed here, so each FolderData is
			// ended on both return paths.
			if (files.Length == 0)
			{

				x.WriteEndElement();

				return;

			}



			foreach (FileInfo file in files)
			{

                // ProductVersion is null for a file without a version resource, and the Version
                // attribute is then left out below.
                FileVersionInfo fi = FileVersionInfo.GetVersionInfo(file.FullName);
                string productVersion = fi.ProductVersion;

				X509Certificate certificate = null;

				// Reading the assembly name fails for files that are not .NET assemblies, and
				// reading the signature fails for unsigned files. The exception is ignored, and the
				// SignedBy attribute is simply left out. Neither loads the assembly, so no file
				// stays loaded or locked.
				try{

                    AssemblyName.GetAssemblyName(file.FullName);

					certificate = X509Certificate.CreateFromSignedFile(file.FullName);

				}catch{

				}

				x.WriteStartElement("FileData");

				x.WriteAttributeString("Name", file.Name);

				// Size is the file length in bytes, written as a plain integer.
				x.WriteAttributeString("Size", file.Length.ToString());

                if(productVersion != null)
				    x.WriteAttributeString("Version", productVersion);

                if (certificate != null)
					x.WriteAttributeString("SignedBy", certificate.Subject);

				x.WriteEndElement();

			}

			x.WriteEndElement();

		}



		/// <summary>
		/// Returns an XML document holding the key at regPath, taken relative to the hive root,
		/// with everything under it. The key is read once under the current user and once under the
		/// local machine. Both copies go under one RegistryData root, which stays empty if the path
		/// exists in neither hive. Errors are shown in message boxes and give an empty string.
		/// </summary>
		public static string AuditRegistryKey(string regPath)
		{

			try{

			using (var memoryStream = new MemoryStream()){

				XmlTextWriter xml = new XmlTextWriter(memoryStream, new UTF8Encoding(false));

                xml.Formatting = Formatting.Indented;

				using (XmlTextWriter x = xml)
				{

					RegistryKey rk = null;

					x.WriteStartDocument();
					x.WriteStartElement("RegistryData");

					rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

					// The requested path is read under the current user and under the local machine.
					// OpenSubKey returns null for a key that does not exist.
					// WriteKeyRecursivelyToXML writes nothing for null, so missing keys are just
					// absent from the report.
					WriteKeyRecursivelyToXML(rk.OpenSubKey(regPath), x);

					// The local-machine read uses the 32-bit view, while the current-user read
					// above uses the 64-bit view. On 64-bit Windows the 32-bit view redirects many
					// local-machine software keys to their 32-bit copies.
					rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

					WriteKeyRecursivelyToXML(rk.OpenSubKey(regPath), x);
					
					x.WriteEndElement();
					x.WriteEndDocument();

					x.Close();

					return Encoding.UTF8.GetString(memoryStream.ToArray());

				}
				}

			}catch(Exception e){

				MessageBox.Show(e.Message);

				MessageBox.Show(e.StackTrace);



			}

			return "";

		}


		/// <summary>
		/// Dumps a fixed list of keys, each from its own hive and view, into one RegistryData
		/// document in the order they are called here. A key that does not exist adds nothing, so
		/// the result may be a bare root. Any error gives an empty string after the message boxes.
		/// </summary>
		public static string AuditActiveCoreRegistry()
		{



			try{

			using (var memoryStream = new MemoryStream()){

				XmlTextWriter xml = new XmlTextWriter(memoryStream, new UTF8Encoding(false));

                xml.Formatting = Formatting.Indented;

				using (XmlTextWriter x = xml)
				{

					RegistryKey rk = null;

					x.WriteStartDocument();
					x.WriteStartElement("RegistryData");

					rk = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64);

					WriteKeyRecursivelyToXML(rk.OpenSubKey(@"P360.ABController.ABCOMServer"), x);

					rk = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry32);

					WriteKeyRecursivelyToXML(rk.OpenSubKey(@"CLSID\{1898CAC2-D9D7-4318-9187-AA9CC2721A4C}"), x);

					rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);

					WriteKeyRecursivelyToXML(rk.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Compatibility Assistant\Persisted"), x);

					rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

					WriteKeyRecursivelyToXML(rk.OpenSubKey(@"SOFTWARE\Classes\P360.ABController.ABCOMServer"), x);

					rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

					WriteKeyRecursivelyToXML(rk.OpenSubKey(@"SOFTWARE\Classes\CLSID\{1898CAC2-D9D7-4318-9187-AA9CC2721A4C}"), x);

					// These two reads reuse the 32-bit local-machine base key opened just above.
					WriteKeyRecursivelyToXML(rk.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{5E8CEF9E-8C14-4DEC-86E8-435E2A9194F2}"), x);

					WriteKeyRecursivelyToXML(rk.OpenSubKey(@"SOFTWARE\Phoenix360"), x);
					
					x.WriteEndElement();
					x.WriteEndDocument();

					x.Close();

					return Encoding.UTF8.GetString(memoryStream.ToArray());
				}
				}

			}catch(Exception e){

				MessageBox.Show(e.Message);

				MessageBox.Show(e.StackTrace);

			}

			return "";

		}

		/// <summary>
		/// Writes a RegistryKey element named by the key's full path, then one RegistryValue per
		/// value, then each subkey as a nested RegistryKey element. Exceptions, such as a subkey
		/// the process may not read, are not caught here. They end the whole document in the
		/// calling method.
		/// </summary>
		private static void WriteKeyRecursivelyToXML(RegistryKey basekey, XmlTextWriter x)
		{
			if (basekey == null)
				return;

			x.WriteStartElement("RegistryKey");

			x.WriteAttributeString("Key", basekey.Name);



			// The unnamed default value of a key, when it is set, appears in this list with an
			// empty name.
			foreach (var valueName in basekey.GetValueNames())
			{

				x.WriteStartElement("RegistryValue");

				x.WriteAttributeString("Name", valueName);

				// Binary data is written as hex bytes and a multi-string as its lines, not as the
				// name of the array type.
				object value = basekey.GetValue(valueName);

				// Examples: REG_BINARY bytes 0x01 and 0xAB become 01-AB, a multi-string of a and b
				// becomes a and b joined by a newline, and a DWORD of 5 becomes 5. GetValue
				// without options returns expandable strings with their environment variables
				// already expanded.
				x.WriteAttributeString("Value", value is byte[] bytes ? BitConverter.ToString(bytes) : value is string[] lines ? string.Join("\n", lines) : value.ToString());

				x.WriteEndElement();

			}



			// If a subkey vanishes between listing and opening, OpenSubKey returns null, and the
			// null check at the top turns that into no output.
			foreach (var subkeyName in basekey.GetSubKeyNames())

				WriteKeyRecursivelyToXML(basekey.OpenSubKey(subkeyName), x);



					// Closing the element only after the subkeys have been written is what nests
					// them inside their parent.
					x.WriteEndElement();

			// Every key handed in is opened for this call alone, by the caller or by the loop
			// above, so its handle is closed once the key is written.
			basekey.Close();

							}



		/// <summary>
		/// Walks every Uninstall entry of each chosen hive and view pair, adding an InstallProduct
		/// for each match. The DisplayName tests run first and the key-name tests after them, and
		/// the two are independent, so one entry can add two products. An entry without a
		/// DisplayName is skipped before the key-name tests, so a product code alone does not match
		/// it.
		/// </summary>
		private static Audit AuditRegistry()
		{
			Audit retVal = new Audit();
			// On 64-bit Windows three pairs are read: current user in the 32-bit view, and local
			// machine in the 32-bit and 64-bit views. On 32-bit Windows both hives are read in the
			// one view.
			RegistryHive[] hives = new RegistryHive[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine };
			RegistryView[] views = null;

			// A 32-bit system has only one registry view. Asking for both there would read the
			// same keys twice and report every product twice. For the same reason the current
			// user's Software key, which both views share, is read in the first view only.
			if (Environment.Is64BitOperatingSystem)
			{
                views = new RegistryView[]{

					RegistryView.Registry32,

					RegistryView.Registry64
                };



			}


			else

			{
                views = new RegistryView[]{

					RegistryView.Registry32
				};

            }


			//Registry locations to search
			//Each view checked (32-bit and 64-bit)
			foreach (RegistryHive hive in hives)

			{

				foreach (RegistryView view in views)

				{

					if (hive == RegistryHive.CurrentUser && view != views[0])
						continue;

					RegistryKey baseKey = null;

					RegistryKey regKey = null;

					try
					{

						// A hive or key that cannot be opened, for example for lack of rights,
						// skips only this hive and view pair.
						baseKey = RegistryKey.OpenBaseKey(hive, view); //Hive

						regKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");


					}

					catch (Exception)
					{

						continue;

					}



					// regKey is null when the hive has no Uninstall key, and that pair then adds
					// nothing.
					if (baseKey != null && regKey != null)
					{

						// The Uninstall key is closed once its entries are read.
						using (regKey)
						foreach (string subKeyName in regKey.GetSubKeyNames())

						{

							try
							{

								using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))
								{


									// The ?. turns a missing DisplayName into null rather than
									// throwing, and the null check that follows skips the entry.
									string dName = currentKey.GetValue("DisplayName")?.ToString();
									if (dName == null) //Display Name needed to determine product
									{

										continue;

									}

									// This is a case-sensitive substring test, so any DisplayName
									// containing the phrase counts. The product is renamed SCU
									// after InstallProduct has been built from the key.
									if (dName.Contains("System Checkup"))
									{
										InstallProduct sp = new InstallProduct(currentKey);
										sp.Name = "SCU";
										retVal.DetectedProducts.Add(sp);
									}

									else if (ConflictingProducts.Contains(dName))
									{
										// ConflictingProducts.Contains is LINQ's whole-string,
										// case-sensitive comparison. A DisplayName with extra
										// words, such as a version suffix, does not match.
										InstallProduct cp = new InstallProduct(currentKey);
										retVal.DetectedProducts.Add(cp);
									}

								}

								// Key names are matched by substring, so a product code is found
								// with or without surrounding braces. Only the first matching
								// branch runs. It reopens the entry, copies DisplayName,
								// DisplayVersion, UninstallString and InstallLocation, and adds
								// the product under a fixed name. A missing string value is stored
								// as null, and ProductVersion then receives null.
								if (subKeyName.Contains("5E8CEF9E-8C14-4DEC-86E8-435E2A9194F2"))

								{
									//Security Suite
									InstallProduct r = new InstallProduct("ActiveCore");
									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))
									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										r.UninstallString = currentKey.GetValue("UninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();
									}

									retVal.DetectedProducts.Add(r);
								}

								else if (subKeyName.Contains("0E7CDD4F-06C5-4609-9D0A-E056AEA54096"))
								{
									//Security Suite
									InstallProduct r = new InstallProduct("ActiveCore5");
									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))
									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										r.UninstallString = currentKey.GetValue("UninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();
									}

									retVal.DetectedProducts.Add(r);
								}

								else if (subKeyName.Contains("AE251E8F-2A54-49D8-84CC-914D86A0A207"))

								{
									//Security Suite
									InstallProduct r = new InstallProduct("P360");

									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))

									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										r.UninstallString = currentKey.GetValue("UninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();
									}

									retVal.DetectedProducts.Add(r);

								}

								else if (subKeyName.Contains("8F0CD7D1-42F3-4195-95CD-833578D45057"))

								{
									//Mozy.9.2
									InstallProduct r = new InstallProduct("MK");

									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))

									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										r.UninstallString = currentKey.GetValue("UninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();
									}

									retVal.DetectedProducts.Add(r);

								}

								else if (subKeyName.Contains("PrivacyGuardian"))

								{
									//Privacy Guardian
									InstallProduct r = new InstallProduct("PG");

									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))

									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										r.UninstallString = currentKey.GetValue("UninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();
									}
									retVal.DetectedProducts.Add(r);

								}

								else if (subKeyName.Contains("9C67F7FB-5E42-42CF-98FD-2D42514F127B"))

								{
									//Secure Me 10.8
									InstallProduct r = new InstallProduct("SM10.8");

									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))

									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										r.UninstallString = currentKey.GetValue("UninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();
									}

									retVal.DetectedProducts.Add(r);

								}

								else if (subKeyName.Contains("55FD1D5A-7AEF-4DA3-8FAF-A71B2A52FFC7"))

								{
									//Secure Me 12
									InstallProduct r = new InstallProduct("SM12");

									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))

									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										r.UninstallString = currentKey.GetValue("UninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();
									}

									retVal.DetectedProducts.Add(r);

								}

								else if (subKeyName.Contains("1E5E7177-5156-4541-B8D5-B0C7E9064329"))

								{
									//Secure Me 15.5 (15.5 is a misnomer, but its actual public release was during 15.0 BWV)
									InstallProduct r = new InstallProduct("SM15.5");

									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))

									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										r.UninstallString = currentKey.GetValue("UninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();
									}

									retVal.DetectedProducts.Add(r);

								}

								else if (subKeyName.Contains("49DCB5CB-235B-4A14-BD8E-1E9FC1B0311C"))

								{
									//Secure Me 16
									InstallProduct r = new InstallProduct("SM16");

									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))

									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										r.UninstallString = currentKey.GetValue("UninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();
									}

									retVal.DetectedProducts.Add(r);

								}

								else if (subKeyName.Contains("DD0DFA41-5139-45D0-986C-3C1A5C648CAA"))

								{
									//Secure Me 16.5
									InstallProduct r = new InstallProduct("SM16.5");

									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))

									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										r.UninstallString = currentKey.GetValue("UninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();
									}

									retVal.DetectedProducts.Add(r);

								}

								else if (subKeyName.Contains("165302AF-6F27-4BA2-A34F-329D4BE595AA"))

								{
									//Secure Me 17 Beta
									InstallProduct r = new InstallProduct("SM17Beta");

									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))

									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										r.UninstallString = currentKey.GetValue("UninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();
									}

									retVal.DetectedProducts.Add(r);

								}

								else if (subKeyName.Contains("BF979795-8FC8-4FB5-AC26-CC753CA140BE"))

								{
									//Secure Me 17.0
									InstallProduct r = new InstallProduct("SM17.0");

									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))

									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										r.UninstallString = currentKey.GetValue("UninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();
									}

									retVal.DetectedProducts.Add(r);

								}

								else if (subKeyName.Contains("95129D61-FF52-4FA8-A403-3E31FC5D9696"))

								{
									//Secure Me 17.1,17.4,17.7,17.10,18.1,18.4,19.0
									InstallProduct r = new InstallProduct("SM17.1-19.0");

									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))

									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										r.UninstallString = currentKey.GetValue("UninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();

										// This branch and the last one also read InstallLanguage,
										// which the other branches do not read.
										r.InstallLanguage = currentKey.GetValue("InstallLanguage")?.ToString();
									}

									retVal.DetectedProducts.Add(r);

								}

								else if (subKeyName.Contains("{D56C7EAB-BEE6-4D51-86CF-419FFC07FF11}_is1"))

								{
									//Secure Repair 5
									InstallProduct r = new InstallProduct("SR5");

									using (RegistryKey currentKey = regKey.OpenSubKey(subKeyName))

									{
										r.DisplayName = currentKey.GetValue("DisplayName")?.ToString();

										r.Version = new ProductVersion(currentKey.GetValue("DisplayVersion")?.ToString());

										// This branch stores QuietUninstallString in
										// UninstallString, so callers get the silent uninstall
										// command for this product, or null if the entry has none.
										r.UninstallString = currentKey.GetValue("QuietUninstallString")?.ToString();

										r.InstallLocation = currentKey.GetValue("InstallLocation")?.ToString();

										r.InstallLanguage = currentKey.GetValue("InstallLanguage")?.ToString();
									}

									retVal.DetectedProducts.Add(r);

								}

							}

							catch (Exception ex)

							{
								// An error in one entry shows two blocking message boxes, then the
								// loop moves on to the next entry, so one bad entry does not stop
								// the audit.
								MessageBox.Show(ex.Message);
								MessageBox.Show(ex.StackTrace);
							}

						}


						

					}


			

				}

			}
			// DetectedProducts follows the read order: hive first, then view, then the order
			// GetSubKeyNames returns.
			return retVal;


		}


		/// <summary>
		/// The public entry point for product detection; it returns the registry audit unchanged.
		/// </summary>
		public static Audit AuditSystem()
		{



			return AuditRegistry();





		}



        /// <summary>
        /// Holds the whole DisplayName values that mark an entry as a conflicting product. Because
        /// it is a public static field, changes made to it elsewhere apply to every later audit.
        /// </summary>
        public static string[] ConflictingProducts = new string[] {

            "Norton Utilities",

            "PC Optimizer",

            "System Booster",

            "Total Cleaner",

            "Webroot PC Optimizer"

        };
        public delegate void CleanupEventCallback(string text);
    }
}
