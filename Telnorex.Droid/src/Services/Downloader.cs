using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Interfaces;
using Telnorex.Services;
using Xamarin.Forms;

namespace Telnorex.Droid.Services
{
    /// <summary>
    /// Downloads a mascot clip into the animation folder and stores it, so the playlists find it.
    /// It returns once the clip is stored; callers run it off the main thread.
    /// </summary>
    public class Downloader : IDownloader
    {
        private static readonly HttpClient Client = new HttpClient();

        public void DownloadFromUrl(Animation animation)
        {
            try
            {
                var name = animation.Path.Split('/').Last();
                Directory.CreateDirectory(FolderManagerService.AnimationFolder);
                var filePath = Path.Combine(FolderManagerService.AnimationFolder, name);

                var bytes = Client.GetByteArrayAsync(animation.Path).GetAwaiter().GetResult();
                File.WriteAllBytes(filePath, bytes);

                new DatabaseManagerService().AddAnimationToDatabase(new AnimationEntity
                {
                    Type = animation.Type,
                    Name = name,
                    FilePath = animation.Path,
                    AndroidFilePath = filePath,
                    Title = animation.Title
                });
            }
            catch (Exception e)
            {
                DependencyService.Get<ILogService>().WriteLog(e.ToString());
            }
        }
    }
}
