using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telnorex.Interfaces;

namespace Telnorex.Droid.Services
{
    /// <summary>
    /// The folder of the downloaded mascot clips, beside the database in the app's personal
    /// folder.
    /// </summary>
    public class FolderManagerService : IFolderManagerService
    {
        public static string AnimationFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Telnorex", "Animations");

        /// <summary>
        /// Empty while nothing has been downloaded.
        /// </summary>
        public IEnumerable<string> GetAnimationsInFolder()
        {
            if (!Directory.Exists(AnimationFolder))
                return Enumerable.Empty<string>();
            return Directory.GetFiles(AnimationFolder);
        }

        public void DeleteAnimationFolder()
        {
            if (Directory.Exists(AnimationFolder))
                Directory.Delete(AnimationFolder, true);
        }
    }
}
