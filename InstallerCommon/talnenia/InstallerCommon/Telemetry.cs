/*
 * Reports an uninstall to a web service and holds the HTTP and process helpers used to do it.
 * RecordUninstallEvent serializes a serial number and one MAC address to JSON, encrypts the text
 * through LockBoxFactory and hands it to CommLayer. CommLayer runs the request on a worker thread,
 * waits for it, and returns an empty string on failure after running two netsh network resets.
 * GetMachineID keeps a hardware-derived device ID in the registry, stored both DPAPI-protected and
 * as plain text.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Net;
using System.Threading;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.Cryptography;
using Microsoft.Win32;
using talnenia.EntitlementDefinitions;

namespace talnenia.InstallerCommon
{
    public class Telemetry
    {
        public delegate void TelemetryControlLogEventHandler(string DisplayString);
        /// <summary>
        /// Optional log sink; when it is null there is no subscriber and AppendToLog does nothing.
        /// </summary>
        public static TelemetryControlLogEventHandler RaiseLogEvent;

        private static object TelemetryObject { get; set; }
        private static Type InstallerType { get; set; }
        private static Type InstallerResult { get; set; }

        static void AppendToLog(string data)
        {
            RaiseLogEvent?.Invoke(data);
        }

        static string PostToURL(string url, string data, string contentType)
        {
            return CommLayer.PostRequest(url, data, contentType);
        }

        /// <summary>
        /// Takes the first interface whose status is Up, in the order the system lists them, and
        /// returns its address as hex digits without separators. With no interface up, the result
        /// is an empty string.
        /// </summary>
        private static string GetMacAddress()
        {
            string macAddresses = string.Empty;

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Up)
                {
                    macAddresses += nic.GetPhysicalAddress().ToString();
                    break;
                }
            }

            return macAddresses;
        }

        public static string EncryptString(string requestStr)
        {
            return LockBoxFactory.EncryptStringToString(requestStr);
        }

        public class CommLayer
        {
            /// <summary>
            /// The lambda writes the captured response, which is read only after Join. The call is
            /// therefore synchronous, and it gives an empty string if the thread cannot start or
            /// the request fails.
            /// </summary>
            public static string PostRequest(string url, string data, string contentType)
            {
                string response = "";

                try
                {
                    Thread thread = new Thread(() =>
                    {
                        response = SendRequest(url, data, contentType);
                    });
                    thread.Start();
                    // Join has no timeout. The web request itself is limited to 3 seconds, but a
                    // failure triggers the netsh runs, which may wait up to 5 minutes each.
                    thread.Join();
                }
                catch (Exception) { }

                return response;
            }

            /// <summary>Make web request and put data to the specified URL.</summary>
            private static string SendRequest(string url, string data, string contentType)
            {
                string response = "";
                HttpWebRequest request = null;

                try
                {
                    // SecurityProtocol and Expect100Continue are process-wide ServicePointManager
                    // settings, so every later request in the process uses them too.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    ServicePointManager.Expect100Continue = false;

                    request = (HttpWebRequest)WebRequest.Create(url);
                    request.ContentType = contentType;
                    request.Timeout = 3000;

                    request.KeepAlive = false;
                    request.ProtocolVersion = HttpVersion.Version11;

                    request.AllowAutoRedirect = true;
                    // At most one redirect is followed. A second one makes GetResponse throw,
                    // which RetrieveFromURL turns into an empty string.
                    request.MaximumAutomaticRedirections = 1;

                    bool succeeded = false;
                    // Non-empty data makes the request a POST carrying that body; otherwise the
                    // default GET method is kept with a zero content length.
                    if (!string.IsNullOrEmpty(data))
                    {
                        request.Method = "POST";
                        succeeded = WriteToURL(request, data);
                    }
                    else
                    {
                        succeeded = true;
                        request.ContentLength = 0;
                    }

                    if (succeeded)
                    {
                        response = RetrieveFromURL(request);
                    }
                }
                catch (Exception)
                {
                    ExecuteNetSocketFix();
                }

                finally
                {
                    if (request != null)
                    {
                        request.Abort();
                    }
                }

                return response;
            }

            private static bool WriteToURL(WebRequest request, string data)
            {
                Stream stream = null;

                try
                {
                    // ASCII encoding turns each character outside that range into '?', so the body
                    // length equals the character count. ContentLength must be set before
                    // GetRequestStream is called.
                    byte[] bytes = Encoding.ASCII.GetBytes(data);

                    // setup the outgoing request stream
                    request.ContentLength = bytes.Length;
                    stream = request.GetRequestStream();
                    stream.Write(bytes, 0, bytes.Length);
                    return true;
                }
                catch (Exception)
                {
                    ExecuteNetSocketFix();
                }

                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }

                return false;
            }

            private static string RetrieveFromURL(WebRequest request)
            {
                WebResponse response = null;
                Stream stream = null;
                StreamReader streamReader = null;
                var responseString = "";

                try
                {
                    // GetResponse throws for HTTP error statuses as well as for network failures,
                    // so those cases also end as an empty string.
                    response = request.GetResponse();
                    stream = response.GetResponseStream();
                    streamReader = new StreamReader(stream);
                    responseString = streamReader.ReadToEnd();
                }
                catch (Exception) { }
                finally
                {
                    if (streamReader != null)
                    {
                        streamReader.Close();
                    }
                    if (response != null)
                    {
                        response.Close();
                    }
                }

                return responseString;
            }

            /// <summary>
            /// Runs two netsh resets in turn, each hidden and waited on for up to 5 minutes; the
            /// second passes a log file path as its last argument.
            /// </summary>
            private static void ExecuteNetSocketFix()
            {
                // ExecuteProcess runs only a program whose file is there, so netsh is named by its path.
                ExecuteProcess(Path.Combine(Environment.SystemDirectory, "netsh.exe"), "winsock reset", true, 5, ProcessWindowStyle.Hidden);
                ExecuteProcess(Path.Combine(Environment.SystemDirectory, "netsh.exe"), "int ip reset c:\\resetlog.txt", true, 5, ProcessWindowStyle.Hidden);
            }

            // Execute a command
            public static int ExecuteProcess(string executable, string arguments, bool aWaitForExit, int waitMinutes = 5,
                ProcessWindowStyle aWindowStyle = ProcessWindowStyle.Hidden)
            {
                var ExitCode = 0;

                if (!File.Exists(executable))
                {
                    return 0;
                }
                try
                {
                    var processStartInfo = new ProcessStartInfo(executable);
                    processStartInfo.Arguments = arguments;
                    processStartInfo.CreateNoWindow = true;
                    processStartInfo.UseShellExecute = false;
                    processStartInfo.RedirectStandardError = false;
                    processStartInfo.RedirectStandardOutput = false;
                    processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    processStartInfo.Verb = "runas";

                    using (var process = Process.Start(processStartInfo))
                    if (aWaitForExit)
                    {
                        // 5 minutes becomes 5 * 60 * 1000 = 300000 ms. If the process is still
                        // running when the wait ends, reading ExitCode throws, the catch swallows
                        // it and the earlier 0 is returned.
                        process.WaitForExit(waitMinutes * 60 * 1000); // milliseconds
                        ExitCode = process.ExitCode;
                    }
                    else
                    {
                        ExitCode = 0;
                    }
                }
                catch (Exception)
                {
                }
                return ExitCode;
            }
        }

        private static string GetMachineID()
        {
            string deviceId = null;

            // The 64-bit view is used whatever the process's bitness. CreateSubKey opens or
            // creates the key and needs write access to HKLM. A failure there is outside the try
            // blocks and leaves the method.
            using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey subKey = localKey.CreateSubKey(@"Software\talnenia technologies", RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                byte[] protected_data = null;
                try
                {
                    // The key's default value holds the protected bytes. If that value is not a
                    // byte array, the cast throws and the catch leads to a new ID being built.
                    protected_data = (byte[])subKey.GetValue(null);
                    if (protected_data != null && protected_data.Length > 0)
                    {
                        // LocalMachine scope lets any account on this machine decrypt the value.
                        // Bytes copied from another machine fail here, which also leads to a new
                        // ID.
                        byte[] data = ProtectedData.Unprotect(protected_data, null, DataProtectionScope.LocalMachine);
                        deviceId = Encoding.UTF8.GetString(data, 0, data.Length);
                        if (!object.Equals(deviceId, subKey.GetValue("mid")))
                        {
                            subKey.SetValue("mid", deviceId, RegistryValueKind.String);
                        }
                    }
                }
                catch { }

                if (string.IsNullOrEmpty(deviceId))
                {
                    // Hashes the processor ID, motherboard serial, system drive serial and system
                    // UUID with SHA-256 and Base64-encodes the hash, so the same hardware yields
                    // the same string.
                    deviceId = new DeviceId.DeviceIdBuilder()
                        .AddProcessorId()
                        .AddMotherboardSerialNumber()
                        .AddSystemDriveSerialNumber()
                        .AddSystemUUID()
                        .UseFormatter(new DeviceId.Formatters.HashDeviceIdFormatter(() => SHA256.Create(), new DeviceId.Encoders.Base64ByteArrayEncoder()))
                        .ToString();

                    // Write failures are ignored; the new ID is still returned, and the next call
                    // builds it again.
                    try
                    {
                        byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(deviceId), null, DataProtectionScope.LocalMachine);
                        subKey.SetValue(null, data, RegistryValueKind.Binary);
                        subKey.SetValue("mid", deviceId, RegistryValueKind.String);
                    }
                    catch { }
                }
            }

            return deviceId;
        }

        internal class UninstallDecrement
        {
            public string SerialNumber
            {
                get;
                set;
            }
            public string MACAddress
            {
                get;
                set;
            }
        }

        /// <summary>
        /// The reply string is discarded and the method returns nothing, so callers cannot learn
        /// whether the event was recorded.
        /// </summary>
        public static void RecordUninstallEvent(string serialNumber)
        {
            string url = @"http://svc.example/__svc/sbv/Uninstall.ashx";

            UninstallDecrement requestJSON = new UninstallDecrement()
            {
                SerialNumber = serialNumber,
                MACAddress = GetMacAddress()
            };

            string requestObj = JsonConvert.SerializeObject(requestJSON);

            // The body posted is the encrypted form of the JSON, sent under the JSON content type.
            string requestStr = EncryptString(requestObj);
            string contentType = "application/json";
            PostToURL(url, requestStr, contentType);
        }
    }
}
