namespace Telnorex.Interfaces
{
    /// <summary>
    /// Platform code removes the folder holding downloaded animations.
    /// </summary>
    public interface IFolderManagerService
    {
        void DeleteAnimationFolder();
    }
}
