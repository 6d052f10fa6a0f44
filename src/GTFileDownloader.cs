/*
 * Downloads one file over HTTP on a background thread and checks its MD5 before reporting success.
 * DonwloadFileToPath builds the FileInfos and a fresh cancellation source, then starts the thread.
 * Download streams the body into the file in chunks of up to 64 KiB and calls onWrite after each
 * chunk, with size_wrote as the running total. The finished file is then hashed: a match calls
 * onComplete, and a mismatch or an exception calls onError. An exception thrown while cancellation
 * is requested calls neither, and every callback runs on the download thread, not the caller's.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;

/// <summary>
/// 在自己的线程上下载文件, 报告写入进度, 校验md5
/// </summary>
public class GTFileDownloader
{
    public class FileInfos
    {
        public int size;
        public int size_wrote;
    }

    public delegate void FileCallback(FileInfos info);

    private static HttpClient s_http = new HttpClient();
    private static CancellationTokenSource s_cancel;

    public static void DonwloadFileToPath(string url, string path, int size, string md5, FileCallback onWrite, FileCallback onComplete, FileCallback onError)
    {
        FileInfos info = new FileInfos();
        info.size = size;
        info.size_wrote = 0;
        // Each call replaces the previous source, so Abort reaches only the most recently started
        // download.
        s_cancel = new CancellationTokenSource();
        CancellationToken cancel = s_cancel.Token;
        Thread thread = new Thread(() => Download(url, path, md5, info, cancel, onWrite, onComplete, onError));
        thread.IsBackground = true;
        thread.Start();
    }

    public static void Abort()
    {
        if (s_cancel != null)
        {
            s_cancel.Cancel();
        }
    }

    private static void Download(string url, string path, string md5, FileInfos info, CancellationToken cancel, FileCallback onWrite, FileCallback onComplete, FileCallback onError)
    {
        try
        {
            using (Stream input = s_http.GetStreamAsync(url, cancel).Result)
            using (FileStream output = File.Create(path))
            {
                byte[] buffer = new byte[64 * 1024];
                int read;
                while ((read = input.ReadAsync(buffer, 0, buffer.Length, cancel).Result) > 0)
                {
                    output.Write(buffer, 0, read);
                    info.size_wrote += read;
                    onWrite(info);
                }
            }
            string hash;
            using (FileStream file = File.OpenRead(path))
            {
                // ToHexString gives uppercase hex, and the OrdinalIgnoreCase compare below lets a
                // lowercase expected md5 still match.
                hash = Convert.ToHexString(MD5.HashData(file));
            }
            if (!string.Equals(hash, md5, StringComparison.OrdinalIgnoreCase))
            {
                GTDebug.LogError("md5 mismatch:" + url + ",md5=" + hash + ",expected=" + md5);
                onError(info);
                return;
            }
            onComplete(info);
        }
        catch (Exception e)
        {
            if (!cancel.IsCancellationRequested)
            {
                GTDebug.LogError("download failed:" + url + ",error=" + e.GetBaseException().Message);
                onError(info);
            }
        }
    }
}
