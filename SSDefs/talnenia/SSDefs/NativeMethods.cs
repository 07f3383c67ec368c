using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using talnenia.Common;

namespace talnenia.SSDefs
{
    internal class NativeMethods
    {
        const string MsiDll = "Msi.dll";

        [DllImport(MsiDll, CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern uint MsiOpenPackageW(string szPackagePath, out MsiHandle product);

        [DllImport(MsiDll, CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern uint MsiGetProductInfoW(string Product, string Attribute, StringBuilder value, ref int length);

        [DllImport(MsiDll, ExactSpelling = true)]
        public static extern uint MsiCloseHandle(IntPtr hAny);

        [DllImport(MsiDll, CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern uint MsiGetProductPropertyW(MsiHandle hProduct, string szProperty, StringBuilder value, ref int length);

        [DllImport(MsiDll, ExactSpelling = true)]
        public static extern int MsiSetInternalUI(int value, IntPtr hwnd);

        /// <summary>
        /// Returns 0 and the value on success. Otherwise it returns the Windows Installer error
        /// code with value null, or 1 if the call threw. A value of 1024 characters or more does
        /// not fit the buffer and gives an error.
        /// </summary>
        public static uint MsiGetProductInfo(string Product, string Attribute, out String value)
        {
            uint ret = 1;
            StringBuilder valueBuffer = new StringBuilder(1024);  //1024 = length of value
            int valueLength = valueBuffer.Capacity;
            value = null;

            try

            {
                ret = MsiGetProductInfoW(Product, Attribute, valueBuffer, ref valueLength);
                if (ret == 0)

                {
                    // On success the length comes back as the characters written without the
                    // terminating null, so this trims the builder to the value.
                    valueBuffer.Length = valueLength;
                    value = valueBuffer.ToString();
                    return 0;
                }
            }
            catch
            {
            }

            return ret;
        }

        public static uint MsiGetProductProperty(string package, string szProperty, out string value)
        {
            MsiHandle product;  //package is the .msi file name in the Updater folder

            uint ret = 1;
            StringBuilder valueBuffer = new StringBuilder(1024);  //1024 = length of value
            int valueLength = valueBuffer.Capacity;
            value = null;

            // If the package cannot be opened, the result is 1, not the open call's error code.
            if (MsiOpenPackageW(Path.Combine(TalneniaFolderPaths.AppDataFolder, "Updater", package), out product) == 0)
            {
                try  //Access Msi.dll to get package property  
                {
                    ret = MsiGetProductPropertyW(product, szProperty, valueBuffer, ref valueLength);
                    if (ret == 0)
                    {
                        valueBuffer.Length = valueLength;
                        value = valueBuffer.ToString();
                        return 0;
                    }
                }
                catch
                {
                }
                finally
                {
                    // Closes the package handle on every path once it was opened.
                    product.Dispose();
                }
            }

            return ret;
        }

    }
}
