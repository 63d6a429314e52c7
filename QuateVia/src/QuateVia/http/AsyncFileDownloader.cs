using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;

namespace QuateVia.http
{
    /// <summary>
    /// A file to fetch: where from, where to, its expected size (0 or less: not checked) and
    /// its MD5 as hex (null: not checked).
    /// </summary>
    public class FileDownload
    {
        public string url;
        public string destinationFilePath;
        public int byteSize;
        public string md5;

        public FileDownload(string url, string destinationFilePath, int byteSize, string md5)
        {
            this.url = url;
            this.destinationFilePath = destinationFilePath;
            this.byteSize = byteSize;
            this.md5 = md5;
        }
    }

    /// <summary>
    /// Downloads files one after another on a thread of its own and writes each to its
    /// destination. The first failure ends the run.
    /// </summary>
    public class AsyncFileDownloader
    {
        public enum ErrorType
        {
            /// <summary>A failure is only reported through the callback.</summary>
            OnlyReturnError,
            /// <summary>A failure also logs the file that failed.</summary>
            LogFileName
        }

        public delegate void DownloadFilesCallback(bool result, int downloaded, int totalCount);

        private readonly ErrorType errorType;
        private readonly BoolDelegate downloadUpdate;

        /// <param name="downloadUpdate">Told after each file whether it came (may be null)</param>
        public AsyncFileDownloader(ErrorType errorType, BoolDelegate downloadUpdate)
        {
            this.errorType = errorType;
            this.downloadUpdate = downloadUpdate;
        }

        /// <summary>
        /// Starts the downloads and returns. A url that is not absolute is taken relative to
        /// baseURL. The callback runs on the download thread.
        /// </summary>
        public void DownloadFilesAsync(string baseURL, List<FileDownload> files, DownloadFilesCallback callback)
        {
            List<FileDownload> list = new List<FileDownload>(files);
            Thread thread = new Thread(() => DownloadAll(baseURL, list, callback));
            thread.IsBackground = true;
            thread.Name = "File downloads";
            thread.Start();
        }

        private void DownloadAll(string baseURL, List<FileDownload> files, DownloadFilesCallback callback)
        {
            int downloaded = 0;
            foreach (FileDownload file in files)
            {
                bool ok = Download(baseURL, file);
                if (downloadUpdate != null)
                    downloadUpdate(ok);
                if (!ok)
                {
                    callback(false, downloaded, files.Count);
                    return;
                }
                downloaded++;
            }
            callback(true, downloaded, files.Count);
        }

        private bool Download(string baseURL, FileDownload file)
        {
            string url = file.url;
            if (baseURL != null && !url.Contains("://"))
                url = baseURL.TrimEnd('/') + "/" + url.TrimStart('/');

            HTTPRequest request = new HTTPRequest("get", url, null, Path.GetFileName(file.destinationFilePath));
            request.Send(60f + System.Math.Max(0, file.byteSize) * 0.001f, false);

            string error = null;
            if (request.exception != null)
                error = request.exception.Message;
            else if (request.response.status != 200)
                error = "status " + request.response.status;
            else if (file.byteSize > 0 && request.response.bytes.Length != file.byteSize)
                error = "size " + request.response.bytes.Length + " instead of " + file.byteSize;
            else if (file.md5 != null && !string.Equals(file.md5, Md5Hex(request.response.bytes), System.StringComparison.OrdinalIgnoreCase))
                error = "MD5 mismatch";

            if (error != null)
            {
                if (errorType == ErrorType.LogFileName)
                    Debug.LogWarning("Download of " + url + " to " + file.destinationFilePath + " failed: " + error);
                return false;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file.destinationFilePath)));
                File.WriteAllBytes(file.destinationFilePath, request.response.bytes);
                return true;
            }
            catch (IOException e)
            {
                if (errorType == ErrorType.LogFileName)
                    Debug.LogWarning("Could not write " + file.destinationFilePath + ": " + e.Message);
                return false;
            }
        }

        /// <summary>The MD5 of the bytes as hex digits.</summary>
        private static string Md5Hex(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                return System.BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "");
            }
        }
    }
}
