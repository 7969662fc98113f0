/*
 * Keeps one download from the CrossDownloadManager plugin in the public File field.
 * InitializeDownload creates it from a URL, StartDownloading and AbortDownloading act on it, and
 * IsDownloading reports its status.
 */
using Telnorex.Commons;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using System;
using Xamarin.Forms;

namespace Telnorex.Services
{
    public class DownloaderService
    {
        public IDownloadFile File;
        
        public DownloaderService()
        {
        }

        public void InitializeDownload(string url)
        {
            // Replaces File without aborting any earlier download, which then can no longer be
            // reached through this service.
            File = CrossDownloadManager.Current.CreateDownloadFile(url);
        }

        public void StartDownloading(bool mobileNetworkAllowed)
        {
            CrossDownloadManager.Current.Start(File, mobileNetworkAllowed);
        }

        public void AbortDownloading()
        {
            CrossDownloadManager.Current.Abort(File);
        }

        public bool IsDownloading()
        {
            // A null File, before any InitializeDownload, counts as not downloading.
            if (File == null)
                return false;
            switch (File.Status)
            {
                case DownloadFileStatus.INITIALIZED:
                case DownloadFileStatus.PAUSED:
                case DownloadFileStatus.PENDING:
                case DownloadFileStatus.RUNNING:
                    return true;
                case DownloadFileStatus.COMPLETED:
                case DownloadFileStatus.FAILED:
                case DownloadFileStatus.CANCELED:
                    return false;
                default:
                    // A status outside the seven listed ones throws instead of being treated as
                    // running or finished.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
