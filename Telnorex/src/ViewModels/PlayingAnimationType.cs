/*
 * Animation playback stages, from Normal through the begin, loop and end stages of a notification
 * animation.
 */
namespace Telnorex.ViewModels
{
    public enum PlayingAnimationType
    {
        Normal,
        LastBeforeTransition,
        LastBeforeBeginNotification,
        BeginNotification,
        NotificationLoop,
        LastBeforeEndNotification,
        EndNotification,
        AfterEndNotification
    }
}
