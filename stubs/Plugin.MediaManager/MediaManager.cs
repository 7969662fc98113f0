// Stand-in for the Plugin.MediaManager package, which no registry serves: one shared player that tracks what it plays and reports its status changes.
using System;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;

namespace Plugin.MediaManager.Abstractions.Enums
{
    public enum MediaPlayerStatus
    {
        Stopped,
        Playing
    }

    public enum VideoAspectMode
    {
        None,
        AspectFit,
        AspectFill
    }
}

namespace Plugin.MediaManager.Abstractions
{
    public class StatusChangedEventArgs : EventArgs
    {
        public StatusChangedEventArgs(MediaPlayerStatus status)
        {
            Status = status;
        }

        public MediaPlayerStatus Status { get; }
    }

    public delegate void StatusChangedEventHandler(object sender, StatusChangedEventArgs e);

    public interface IPlaybackController
    {
        void ToggleRepeat();
    }

    public interface IMediaQueue
    {
        /// <summary>
        /// Whether playback starts again at the end (switched by ToggleRepeat).
        /// </summary>
        bool Repeat { get; }
    }

    public interface IMediaManager
    {
        IPlaybackController PlaybackController { get; }

        IMediaQueue MediaQueue { get; }

        MediaPlayerStatus Status { get; }

        /// <summary>
        /// The media being played, null when stopped.
        /// </summary>
        string CurrentSource { get; }

        event StatusChangedEventHandler StatusChanged;

        void Play(string source);

        void Stop();
    }
}

namespace Plugin.MediaManager
{
    public static class CrossMediaManager
    {
        public static IMediaManager Current { get; } = new MediaManagerImplementation();
    }

    internal class MediaManagerImplementation : IMediaManager, IPlaybackController, IMediaQueue
    {
        public IPlaybackController PlaybackController
        {
            get { return this; }
        }

        public IMediaQueue MediaQueue
        {
            get { return this; }
        }

        public MediaPlayerStatus Status { get; private set; }

        public string CurrentSource { get; private set; }

        /// <summary>
        /// Whether playback starts again at the end.
        /// </summary>
        public bool Repeat { get; private set; }

        public event StatusChangedEventHandler StatusChanged;

        public void ToggleRepeat()
        {
            Repeat = !Repeat;
        }

        /// <summary>
        /// The stub only records the source and raises StatusChanged with Playing; it plays
        /// nothing, unlike the real player, which loads and plays the media.
        /// </summary>
        public void Play(string source)
        {
            CurrentSource = source;
            SetStatus(MediaPlayerStatus.Playing);
        }

        public void Stop()
        {
            CurrentSource = null;
            SetStatus(MediaPlayerStatus.Stopped);
        }

        private void SetStatus(MediaPlayerStatus status)
        {
            Status = status;
            StatusChanged?.Invoke(this, new StatusChangedEventArgs(status));
        }
    }
}
