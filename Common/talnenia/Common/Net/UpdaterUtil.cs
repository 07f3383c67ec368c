using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace talnenia.Common.Net
{
    public static class UpdaterUtil
    {
        /// <summary>
        /// Downloads the URL to the path, through a temporary file so that a failed download leaves
        /// no partial file. With deleteOld, an earlier copy is deleted first, so that after a
        /// failure no file is there at all. Returns whether the download succeeded.
        /// </summary>
        public static bool DownloadFile(string url, string path, bool deleteOld = false)
        {
            string partial = path + ".part";
            try
            {
                if (deleteOld)
                {
                    CommonUtil.DeleteFile(path);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var client = new WebClient())
                {
                    client.DownloadFile(url, partial);
                }
                CommonUtil.DeleteFile(path);
                File.Move(partial, path);
                return true;
            }
            catch (Exception)
            {
                CommonUtil.DeleteFile(partial);
                return false;
            }
        }

        /// <summary>
        /// Downloads the file and keeps it only when its size and SHA256 (hex, any case) are the
        /// ones given.
        /// </summary>
        public static bool DownloadAndValidateFile(string url, string path, long size, string sha256)
        {
            if (!DownloadFile(url, path, true))
            {
                return false;
            }
            bool valid = new FileInfo(path).Length == size && string.Equals(Sha256Of(path), sha256, StringComparison.OrdinalIgnoreCase);
            if (!valid)
            {
                CommonUtil.DeleteFile(path);
            }
            return valid;
        }

        private static string Sha256Of(string path)
        {
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
            {
                return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }
    }
}
