using System;
using talnenia.InstallerCommon;

namespace InstallerCommonExample
{
    /// <summary>
    /// Usage: InstallerCommonExample.exe PRODUCT-ID FILE VERSION
    /// Prints the product's name, the file's SHA256 and the version as the installer reads it.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var brand = new Brand { ProductID = args[0] };
            Console.WriteLine("Product: " + brand.ProductName);
            Console.WriteLine("SHA256:  " + Hashing.HashOfFile(args[1], "SHA256"));
            Console.WriteLine("Version: " + new ProductVersion(args[2]));
        }
    }
}
