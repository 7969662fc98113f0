namespace Telnorex.Interfaces
{
    using System.Collections.Generic;

    /// <summary>
    /// Platform code lists and removes the folder holding downloaded animations.
    /// </summary>
    public interface IFolderManagerService
    {
        void DeleteAnimationFolder();

        /// <summary>
        /// Paths of the animation files in the folder.
        /// </summary>
        IEnumerable<string> GetAnimationsInFolder();
    }
}
