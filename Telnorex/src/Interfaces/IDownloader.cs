/*
 * Contract for platform code that downloads a given Animation.
 */
namespace Telnorex.Interfaces
{
    using Telnorex.Models;

    public interface IDownloader
    {
        void DownloadFromUrl(Animation animation);
    }
}
