// Stand-in for the Plugin.DownloadManager package, which no registry serves: HTTP downloads to files under the user's home folder, each with a status that moves as it runs.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Plugin.DownloadManager.Abstractions;

namespace Plugin.DownloadManager.Abstractions
{
    public enum DownloadFileStatus
    {
        INITIALIZED,
        PAUSED,
        PENDING,
        RUNNING,
        COMPLETED,
        FAILED,
        CANCELED
    }

    /// <summary>
    /// One file to download; raises PropertyChanged when its status changes.
    /// </summary>
    public interface IDownloadFile : INotifyPropertyChanged
    {
        /// <summary>
        /// Unlike the package's IDownloadFile, no byte counts or request headers are exposed here.
        /// </summary>
        string Url { get; }

        DownloadFileStatus Status { get; }

        /// <summary>
        /// Where the file is written.
        /// </summary>
        string DestinationPathName { get; }
    }

    public interface IDownloadManager
    {
        IDownloadFile CreateDownloadFile(string url);

        void Start(IDownloadFile file, bool mobileNetworkAllowed);

        void Abort(IDownloadFile file);
    }
}

namespace Plugin.DownloadManager
{
    public static class CrossDownloadManager
    {
        public static IDownloadManager Current { get; } = new DownloadManagerImplementation();
    }

    internal class DownloadFile : IDownloadFile
    {
        private DownloadFileStatus _status = DownloadFileStatus.INITIALIZED;

        public DownloadFile(string url)
        {
            Url = url;
            var name = Path.GetFileName(new Uri(url).AbsolutePath);
            var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            DestinationPathName = Path.Combine(home, ".telnorex", "downloads",
                string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString("N") : name);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Url { get; }

        public string DestinationPathName { get; }

        public DownloadFileStatus Status
        {
            get { return _status; }
            internal set
            {
                _status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }

        internal CancellationTokenSource Cancellation { get; set; }
    }

    /// <summary>
    /// Downloads in the background with one shared HttpClient. The machine has no mobile network,
    /// so mobileNetworkAllowed changes nothing.
    /// </summary>
    internal class DownloadManagerImplementation : IDownloadManager
    {
        private static readonly HttpClient Client = new HttpClient();

        public IDownloadFile CreateDownloadFile(string url)
        {
            return new DownloadFile(url);
        }

        public void Start(IDownloadFile file, bool mobileNetworkAllowed)
        {
            var download = (DownloadFile)file;
            var cancellation = new CancellationTokenSource();
            download.Cancellation = cancellation;
            download.Status = DownloadFileStatus.PENDING;
            Task.Run(() => Download(download, cancellation.Token));
        }

        public void Abort(IDownloadFile file)
        {
            var download = (DownloadFile)file;
            download.Cancellation?.Cancel();
            download.Status = DownloadFileStatus.CANCELED;
        }

        private static async Task Download(DownloadFile file, CancellationToken token)
        {
            var partial = file.DestinationPathName + ".part";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file.DestinationPathName));
                using (var response = await Client.GetAsync(file.Url, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    response.EnsureSuccessStatusCode();
                    if (token.IsCancellationRequested)
                        return;
                    file.Status = DownloadFileStatus.RUNNING;
                    using (var output = File.Create(partial))
                    {
                        await response.Content.CopyToAsync(output, token);
                    }
                }
                File.Move(partial, file.DestinationPathName, true);
                if (!token.IsCancellationRequested)
                    file.Status = DownloadFileStatus.COMPLETED;
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Abort already set CANCELED.
            }
            catch (Exception)
            {
                if (!token.IsCancellationRequested)
                    file.Status = DownloadFileStatus.FAILED;
            }
            finally
            {
                if (File.Exists(partial))
                    File.Delete(partial);
            }
        }
    }
}
