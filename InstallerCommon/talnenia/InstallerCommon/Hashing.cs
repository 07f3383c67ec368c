/*
 * Computes an MD5, SHA1 or SHA256 digest of a file's contents or of a byte array and returns it as
 * an uppercase hex string. Both methods choose the algorithm by an exact, case-sensitive HashStyle
 * name, defaulting to MD5. On a caught failure they return an exception name instead of throwing,
 * and that name can never be mistaken for a digest because it contains non-hex letters.
 */
namespace talnenia.InstallerCommon
{
    using System;
    using System.IO;
    using System.Text;
    using System.Security.Cryptography;

    public class Hashing
    {
        // Hash an input file and return the hash
        public static string HashOfFile(string Filename, string HashStyle = "MD5")
        {
            try
            {
                // FileNotFoundException and DirectoryNotFoundException derive from IOException, so
                // a missing file or folder returns "IOException" rather than throwing.
                using (FileStream fs = new FileStream(Filename, FileMode.Open, FileAccess.Read))
                {
                    using (var bs = new BufferedStream(fs))
                    {
                        // Declaring this as dynamic lets the three algorithm types share one
                        // variable and one ComputeHash call. A HashStyle outside the three cases
                        // leaves it null, so the ComputeHash call throws, and neither catch here
                        // handles that.
                        dynamic hasher = null;
                        switch (HashStyle)
                        {
                            case "SHA1":
                                hasher = new SHA1Managed();
                                break;
                            case "SHA256":
                                hasher = new SHA256Managed();
                                break;
                            case "MD5":
                                hasher = MD5.Create();
                                break;
                        }

                        var stringBuilder = new StringBuilder();
                        // ComputeHash reads the buffered stream through to its end.
                        foreach (byte t in hasher.ComputeHash(bs))
                        {
                            // Uppercase hex, two characters per byte: MD5 gives 32 characters,
                            // SHA1 gives 40 and SHA256 gives 64.
                            stringBuilder.AppendFormat("{0:X2}", t);
                        }

                        hasher.Clear();
                        hasher.Dispose();
                        return stringBuilder.ToString();
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                return "UnauthorizedAccessException";
            }
            catch (IOException)
            {
                return "IOException";
            }
        }

        // Hash a byte array
        // Returns an HEX string of the Hash
        public static string HashOfBytes(byte[] data, string HashStyle = "MD5")
        {
            try
            {
                // A HashStyle outside the three cases, or a null data array, makes ComputeHash
                // throw, and the broad catch turns that into "Exception".
                dynamic hasher = null;
                switch (HashStyle)
                {
                    case "SHA1":
                        hasher = new SHA1Managed();
                        break;
                    case "SHA256":
                        hasher = new SHA256Managed();
                        break;
                    case "MD5":
                        hasher = MD5.Create();
                        break;
                }

                var sb = new StringBuilder();
                foreach (byte t in hasher.ComputeHash(data))
                {
                    sb.AppendFormat("{0:X2}", t);
                }
                hasher.Clear();
                hasher.Dispose();
                return sb.ToString();
            }
            catch (Exception)
            {
                return "Exception";
            }
        }
    }
}
