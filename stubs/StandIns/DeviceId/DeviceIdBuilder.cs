// Stand-in for the DeviceId library (the served 6.x lacks the members the product calls). Only
// those members: each component reads one identifier of this machine, and the hash formatter
// hashes them, in the order of their names, with the algorithm it is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace DeviceId
{
    public class DeviceIdBuilder
    {
        private readonly Dictionary<string, Func<string>> components = new Dictionary<string, Func<string>>();
        private IDeviceIdFormatter formatter;

        private DeviceIdBuilder Add(string name, Func<string> value)
        {
            components[name] = value;
            return this;
        }

        public DeviceIdBuilder AddProcessorId() =>
            Add("ProcessorId", () => Wmi("Win32_Processor", "ProcessorId") ?? LinuxFile("/proc/cpuinfo", "model name"));

        public DeviceIdBuilder AddMotherboardSerialNumber() =>
            Add("MotherboardSerialNumber", () => Wmi("Win32_BaseBoard", "SerialNumber") ?? LinuxFile("/sys/class/dmi/id/board_serial", null));

        /// <summary>
        /// This stub reads the serial of the first disk WMI lists, unlike the DeviceId library,
        /// which takes the serial of the disk holding the system drive.
        /// </summary>
        public DeviceIdBuilder AddSystemDriveSerialNumber() =>
            Add("SystemDriveSerialNumber", () => Wmi("Win32_DiskDrive", "SerialNumber") ?? LinuxFile("/etc/machine-id", null));

        public DeviceIdBuilder AddSystemUUID() =>
            Add("SystemUUID", () => Wmi("Win32_ComputerSystemProduct", "UUID") ?? LinuxFile("/sys/class/dmi/id/product_uuid", null));

        public DeviceIdBuilder UseFormatter(IDeviceIdFormatter formatter)
        {
            this.formatter = formatter;
            return this;
        }

        public override string ToString()
        {
            var values = components.ToDictionary(c => c.Key, c => c.Value() ?? string.Empty);
            return formatter.GetDeviceId(values);
        }

        private static string Wmi(string wmiClass, string property)
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                {
                    foreach (var item in searcher.Get())
                    {
                        return item[property]?.ToString().Trim();
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        // The whole file, or the value of the first "key : value" line with that key.
        private static string LinuxFile(string path, string key)
        {
            try
            {
                if (key == null)
                {
                    return File.ReadAllText(path).Trim();
                }
                return File.ReadLines(path).Where(l => l.StartsWith(key)).Select(l => l.Substring(l.IndexOf(':') + 1).Trim()).FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }
    }

    public interface IDeviceIdFormatter
    {
        string GetDeviceId(IDictionary<string, string> components);
    }

    public interface IByteArrayEncoder
    {
        string Encode(byte[] bytes);
    }
}

namespace DeviceId.Formatters
{
    public class HashDeviceIdFormatter : IDeviceIdFormatter
    {
        private readonly Func<HashAlgorithm> hashAlgorithm;
        private readonly IByteArrayEncoder encoder;

        public HashDeviceIdFormatter(Func<HashAlgorithm> hashAlgorithm, IByteArrayEncoder encoder)
        {
            this.hashAlgorithm = hashAlgorithm;
            this.encoder = encoder;
        }

        public string GetDeviceId(IDictionary<string, string> components)
        {
            string joined = string.Join(",", components.OrderBy(c => c.Key, StringComparer.Ordinal).Select(c => c.Value));
            using (var algorithm = hashAlgorithm())
            {
                return encoder.Encode(algorithm.ComputeHash(Encoding.UTF8.GetBytes(joined)));
            }
        }
    }
}

namespace DeviceId.Encoders
{
    public class Base64ByteArrayEncoder : IByteArrayEncoder
    {
        public string Encode(byte[] bytes) => Convert.ToBase64String(bytes);
    }
}
