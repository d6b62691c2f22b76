// Stand-in for Plugin.MediaManager (not served here): a player that decodes nothing. Play starts
// the clock; while playing, Position follows it and PositionChanged is raised every quarter second.
// Seek moves the position, as the host's 'video position' command does.
using System;
using System.Threading.Tasks;
using MediaManager.Library;
using MediaManager.Player;
using Xamarin.Forms;

namespace MediaManager
{
    public static class CrossMediaManager
    {
        public static IMediaManager Current { get; } = new MediaManagerImplementation();
    }

    public interface IMediaExtractor
    {
        Task<IMediaItem> CreateMediaItem(string url);
    }

    public interface IMediaManager
    {
        event EventHandler StateChanged;

        event EventHandler PositionChanged;

        bool ClearQueueOnPlay { get; set; }

        IMediaExtractor Extractor { get; }

        /// <summary>The item last given to Play, or null.</summary>
        IMediaItem CurrentItem { get; }

        MediaPlayerState State { get; }

        TimeSpan Position { get; }

        /// <summary>The video's length: 30 minutes unless set.</summary>
        TimeSpan Duration { get; set; }

        Task<IMediaItem> Play(IMediaItem mediaItem);

        Task<IMediaItem> Play(string uri);

        Task Stop();

        /// <summary>Moves the position (kept within 0..Duration) and reports it at once.</summary>
        Task Seek(TimeSpan position);
    }

    public class MediaManagerImplementation : IMediaManager, IMediaExtractor
    {
        private static readonly TimeSpan TickInterval = TimeSpan.FromMilliseconds(250);

        private DateTime playStartedAt;
        private TimeSpan positionAtStart;
        private int session;

        public event EventHandler StateChanged;

        public event EventHandler PositionChanged;

        public bool ClearQueueOnPlay { get; set; }

        public IMediaExtractor Extractor
        {
            get { return this; }
        }

        public IMediaItem CurrentItem { get; private set; }

        public MediaPlayerState State { get; private set; } = MediaPlayerState.Stopped;

        public TimeSpan Position
        {
            get
            {
                if (State != MediaPlayerState.Playing)
                {
                    return positionAtStart;
                }

                return Clamp(positionAtStart + (DateTime.UtcNow - playStartedAt));
            }
        }

        public TimeSpan Duration { get; set; } = TimeSpan.FromMinutes(30);

        /// <summary>
        /// This only wraps the url in an item; the plugin's extractor also reads the item's
        /// metadata.
        /// </summary>
        public Task<IMediaItem> CreateMediaItem(string url)
        {
            return Task.FromResult<IMediaItem>(new MediaItem { MediaUri = url });
        }

        /// <summary>
        /// The player goes straight to Playing with no Loading or Buffering step and nothing
        /// decoded; the plugin loads the item first and passes through those states.
        /// </summary>
        public Task<IMediaItem> Play(IMediaItem mediaItem)
        {
            CurrentItem = mediaItem;
            positionAtStart = TimeSpan.Zero;
            playStartedAt = DateTime.UtcNow;
            SetState(MediaPlayerState.Playing);

            int mySession = ++session;
            Device.StartTimer(TickInterval, () =>
            {
                if (mySession != session || State != MediaPlayerState.Playing)
                {
                    return false;
                }

                Tick();
                return State == MediaPlayerState.Playing;
            });

            return Task.FromResult(mediaItem);
        }

        public Task<IMediaItem> Play(string uri)
        {
            return Play(new MediaItem { MediaUri = uri });
        }

        public Task Stop()
        {
            session++;
            positionAtStart = TimeSpan.Zero;
            SetState(MediaPlayerState.Stopped);
            PositionChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task Seek(TimeSpan position)
        {
            positionAtStart = Clamp(position);
            playStartedAt = DateTime.UtcNow;
            Tick();
            return Task.CompletedTask;
        }

        private TimeSpan Clamp(TimeSpan position)
        {
            if (position < TimeSpan.Zero)
            {
                return TimeSpan.Zero;
            }

            return position > Duration ? Duration : position;
        }

        private void SetState(MediaPlayerState state)
        {
            State = state;
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        // Pauses at the end of the video and raises PositionChanged.
        private void Tick()
        {
            if (State == MediaPlayerState.Playing && Position >= Duration)
            {
                positionAtStart = Duration;
                session++;
                SetState(MediaPlayerState.Paused);
            }

            PositionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace MediaManager.Library
{
    public enum MediaType
    {
        Default,
        Audio,
        Video,
        Hls,
        Dash
    }

    public interface IMediaItem
    {
        string MediaUri { get; set; }

        MediaType MediaType { get; set; }
    }

    public class MediaItem : IMediaItem
    {
        public string MediaUri { get; set; }

        public MediaType MediaType { get; set; }
    }
}

namespace MediaManager.Player
{
    public enum MediaPlayerState
    {
        Stopped,
        Loading,
        Buffering,
        Playing,
        Paused,
        Failed
    }
}
