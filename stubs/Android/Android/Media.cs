// Stand-in for Android.Media.MediaPlayer (Mono.Android): holds its data source, reads the clip's length and picture size from the MP4 header, and raises Prepared, VideoSizeChanged, Info and Completion on the main looper as playback runs in real time.
using System;
using System.IO;
using System.Text;
using System.Threading;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Media
{
    public enum MediaInfo
    {
        Unknown = 1,
        VideoRenderingStart = 3,
    }

    public class MediaPlayer
    {
        private enum State
        {
            Idle,
            Initialized,
            Preparing,
            Prepared,
            Started,
            Stopped,
            Completed,
            Released,
        }

        private State _state = State.Idle;
        private int _generation;
        private Timer _completionTimer;
        private DateTime _startedAt;
        private int _startPosition;
        private object _output;

        public event EventHandler Prepared;

        public event EventHandler Completion;

        public event EventHandler<VideoSizeChangedEventArgs> VideoSizeChanged;

        public event EventHandler<InfoEventArgs> Info;

        /// <summary>
        /// The file or URL given to SetDataSource.
        /// </summary>
        public string DataSource { get; private set; }

        public bool IsPlaying => _state == State.Started;

        /// <summary>
        /// Length of the clip in milliseconds, known once prepared.
        /// </summary>
        public int Duration { get; private set; }

        public int VideoWidth { get; private set; }

        public int VideoHeight { get; private set; }

        public int CurrentPosition => _state == State.Started
            ? Math.Min(Duration, _startPosition + (int)(DateTime.UtcNow - _startedAt).TotalMilliseconds)
            : _startPosition;

        public void SetDataSource(string path)
        {
            if (_state != State.Idle)
                throw new InvalidOperationException("setDataSource called in state " + _state);
            DataSource = path;
            _state = State.Initialized;
        }

        public void PrepareAsync()
        {
            if (_state != State.Initialized && _state != State.Stopped)
                throw new InvalidOperationException("prepareAsync called in state " + _state);
            _state = State.Preparing;
            var generation = _generation;
            var path = DataSource;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Only the MP4 header of a local file is read and no frame is decoded, so a
                // network URL fails here, whereas Android streams it.
                var header = Mp4Header.Read(path);
                Looper.MainLooper.Post(() =>
                {
                    if (generation != _generation || _state != State.Preparing)
                        return;
                    if (header == null)
                    {
                        // An unreadable or unparsed file only logs and returns to Idle with no
                        // Prepared event, while Android moves to its Error state and calls the
                        // OnErrorListener, which this stub lacks.
                        Log.Error("MediaPlayer", "error (1, -1004): cannot read " + path);
                        _state = State.Idle;
                        return;
                    }
                    Duration = header.DurationMs;
                    VideoWidth = header.Width;
                    VideoHeight = header.Height;
                    _startPosition = 0;
                    _state = State.Prepared;
                    VideoSizeChanged?.Invoke(this, new VideoSizeChangedEventArgs(VideoWidth, VideoHeight));
                    Prepared?.Invoke(this, EventArgs.Empty);
                });
            });
        }

        public void Start()
        {
            if (_state != State.Prepared && _state != State.Completed && _state != State.Started)
                throw new InvalidOperationException("start called in state " + _state);
            if (_state == State.Completed)
                _startPosition = 0;
            _state = State.Started;
            _startedAt = DateTime.UtcNow;
            ScheduleCompletion();
            if (_output != null)
            {
                var generation = _generation;
                Looper.MainLooper.Post(() =>
                {
                    if (generation == _generation && _state == State.Started)
                        Info?.Invoke(this, new InfoEventArgs(MediaInfo.VideoRenderingStart));
                });
            }
        }

        public void SeekTo(int msec)
        {
            // The seek takes effect at once, clamped to 0..Duration, while Android seeks
            // asynchronously and reports it through OnSeekComplete, which this stub never raises.
            _startPosition = Math.Max(0, Math.Min(msec, Duration));
            _startedAt = DateTime.UtcNow;
            if (_state == State.Started)
                ScheduleCompletion();
        }

        public void Stop()
        {
            if (_state == State.Idle || _state == State.Released)
                return;
            CancelCompletion();
            _state = State.Stopped;
        }

        public void Reset()
        {
            CancelCompletion();
            _generation++;
            DataSource = null;
            _startPosition = 0;
            _state = State.Idle;
        }

        public void Release()
        {
            CancelCompletion();
            _generation++;
            SetOutput(null);
            _state = State.Released;
        }

        public void SetSurface(Surface surface)
        {
            SetOutput(surface?.SurfaceTexture);
        }

        public void SetDisplay(ISurfaceHolder holder)
        {
            SetOutput(holder);
        }

        private void SetOutput(object output)
        {
            if (_output is SurfaceTexture oldTexture && oldTexture.Player == this)
                oldTexture.Player = null;
            if (_output is Widget.VideoView.SurfaceHolder oldHolder && oldHolder.Player == this)
                oldHolder.Player = null;
            _output = output;
            if (output is SurfaceTexture texture)
                texture.Player = this;
            if (output is Widget.VideoView.SurfaceHolder holder)
                holder.Player = this;
        }

        private void ScheduleCompletion()
        {
            CancelCompletion();
            var generation = _generation;
            var remaining = Math.Max(0, Duration - _startPosition);
            _completionTimer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (generation != _generation || _state != State.Started)
                    return;
                _startPosition = Duration;
                _state = State.Completed;
                Completion?.Invoke(this, EventArgs.Empty);
            }), null, remaining, Timeout.Infinite);
        }

        private void CancelCompletion()
        {
            _completionTimer?.Dispose();
            _completionTimer = null;
            if (_state == State.Started)
                _startPosition = CurrentPosition;
        }

        public class VideoSizeChangedEventArgs : EventArgs
        {
            public VideoSizeChangedEventArgs(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }

            public int Height { get; }
        }

        public class InfoEventArgs : EventArgs
        {
            public InfoEventArgs(MediaInfo what)
            {
                What = what;
            }

            public MediaInfo What { get; }
        }

        /// <summary>
        /// Reads the movie header (mvhd: duration) and the first video track header (tkhd: width
        /// and height) of an MP4/QuickTime file.
        /// </summary>
        private class Mp4Header
        {
            public int DurationMs { get; private set; }

            public int Width { get; private set; }

            public int Height { get; private set; }

            public static Mp4Header Read(string path)
            {
                try
                {
                    var bytes = File.ReadAllBytes(path);
                    var header = new Mp4Header();
                    return header.Walk(bytes, 0, bytes.Length) && header.DurationMs > 0 ? header : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            private bool Walk(byte[] b, int start, int end)
            {
                var found = false;
                var pos = start;
                while (pos + 8 <= end)
                {
                    long size = ReadUInt32(b, pos);
                    var type = Encoding.ASCII.GetString(b, pos + 4, 4);
                    var header = 8;
                    if (size == 1)
                    {
                        size = (long)ReadUInt32(b, pos + 8) << 32 | ReadUInt32(b, pos + 12);
                        header = 16;
                    }
                    else if (size == 0)
                    {
                        size = end - pos;
                    }
                    if (size < header || pos + size > end)
                        break;
                    var body = pos + header;
                    switch (type)
                    {
                        case "moov":
                        case "trak":
                            found |= Walk(b, body, (int)(pos + size));
                            break;
                        case "mvhd":
                            var v1 = b[body] == 1;
                            var timescale = ReadUInt32(b, body + (v1 ? 20 : 12));
                            var duration = v1 ? (long)ReadUInt32(b, body + 24) << 32 | ReadUInt32(b, body + 28) : ReadUInt32(b, body + 16);
                            if (timescale > 0)
                                DurationMs = (int)(duration * 1000 / timescale);
                            found = true;
                            break;
                        case "tkhd":
                            var width = (int)(ReadUInt32(b, (int)(pos + size) - 8) >> 16);
                            var height = (int)(ReadUInt32(b, (int)(pos + size) - 4) >> 16);
                            if (Width == 0 && width > 0 && height > 0)
                            {
                                Width = width;
                                Height = height;
                            }
                            break;
                    }
                    pos += (int)size;
                }
                return found;
            }

            private static uint ReadUInt32(byte[] b, int offset)
            {
                return (uint)(b[offset] << 24 | b[offset + 1] << 16 | b[offset + 2] << 8 | b[offset + 3]);
            }
        }
    }
}
