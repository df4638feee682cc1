using System;
using System.IO;

namespace Assets._CrimeStories._Scripts.Google
{
    public interface IBytesDownloadable
    {
        void DownloadFileByBytes(string fileURL, Action<byte[]> onSuccess, Action<Exception> onFailure, Action<long, long> onProgress = null, Action onCanceled = null);
    }

    public interface IStreamDownloadable
    {
        /// <summary>
        /// AssetBundleManager waits until onSuccess or onFailure is called. It reads onProgress as
        /// (current, max) and divides current by max.
        /// </summary>
        void DownloadFileByStream(string fileURL, Action<Stream> onSuccess, Action<Exception> onFailure, Action<long, long> onProgress = null, Action onCanceled = null);
    }
}
