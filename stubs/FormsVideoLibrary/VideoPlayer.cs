// Stand-in for FormsVideoLibrary.VideoPlayer (the Xamarin.Forms video-player sample, not in this
// repository): nothing decodes video. Playing starts when a Source is set with AutoPlay on; while
// playing, Position follows the clock and UpdateStatus is raised every quarter second.
// Seek (or setting Position) moves the position, as the host's 'video position' command does.
using System;
using Xamarin.Forms;

namespace FormsVideoLibrary
{
    public enum VideoStatus
    {
        NotReady,
        Playing,
        Paused
    }

    public class VideoPlayer : View
    {
        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), true,
                propertyChanged: (b, o, n) => ((VideoPlayer)b).PlayIfReady());

        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer), null,
                propertyChanged: (b, o, n) => ((VideoPlayer)b).OnSourceChanged());

        private static readonly BindablePropertyKey StatusPropertyKey =
            BindableProperty.CreateReadOnly(nameof(Status), typeof(VideoStatus), typeof(VideoPlayer), VideoStatus.NotReady);

        public static readonly BindableProperty StatusProperty = StatusPropertyKey.BindableProperty;

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(TimeSpan), typeof(VideoPlayer), TimeSpan.Zero);

        public static readonly BindableProperty DurationProperty =
            BindableProperty.Create(nameof(Duration), typeof(TimeSpan), typeof(VideoPlayer), TimeSpan.FromMinutes(30));

        private static readonly TimeSpan TickInterval = TimeSpan.FromMilliseconds(250);

        private DateTime playStartedAt;
        private TimeSpan positionAtStart;
        private int session;

        public event EventHandler UpdateStatus;

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        public VideoSource Source
        {
            get { return (VideoSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public VideoStatus Status
        {
            get { return (VideoStatus)GetValue(StatusProperty); }
        }

        /// <summary>How far into the video playback is; while playing it follows the clock.</summary>
        public TimeSpan Position
        {
            get { return CurrentPosition(); }
            set { Seek(value); }
        }

        /// <summary>The video's length: 30 minutes unless set.</summary>
        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Here Play sets Status to Playing and runs its own clock, and Pause and Stop set Status
        /// too; in the Xamarin.Forms sample these methods only raise request events, and the
        /// platform renderer updates Status.
        /// </summary>
        public void Play()
        {
            if (Source == null)
            {
                return;
            }

            positionAtStart = CurrentPosition();
            playStartedAt = DateTime.UtcNow;
            SetValue(StatusPropertyKey, VideoStatus.Playing);
            StartTicking();
            Tick();
        }

        public void Pause()
        {
            positionAtStart = CurrentPosition();
            session++;
            SetValue(StatusPropertyKey, VideoStatus.Paused);
            Tick();
        }

        /// <summary>Stops playing and goes back to the start.</summary>
        public void Stop()
        {
            session++;
            positionAtStart = TimeSpan.Zero;
            SetValue(StatusPropertyKey, Source == null ? VideoStatus.NotReady : VideoStatus.Paused);
            SetValue(PositionProperty, TimeSpan.Zero);
        }

        /// <summary>Moves the position (kept within 0..Duration) and reports it at once.</summary>
        public void Seek(TimeSpan position)
        {
            positionAtStart = Clamp(position);
            playStartedAt = DateTime.UtcNow;
            Tick();
        }

        private void OnSourceChanged()
        {
            Stop();
            PlayIfReady();
        }

        private void PlayIfReady()
        {
            if (AutoPlay && Source != null && Status != VideoStatus.Playing)
            {
                Play();
            }
        }

        private TimeSpan CurrentPosition()
        {
            if (Status != VideoStatus.Playing)
            {
                return positionAtStart;
            }

            return Clamp(positionAtStart + (DateTime.UtcNow - playStartedAt));
        }

        private TimeSpan Clamp(TimeSpan position)
        {
            if (position < TimeSpan.Zero)
            {
                return TimeSpan.Zero;
            }

            return position > Duration ? Duration : position;
        }

        private void StartTicking()
        {
            int mySession = ++session;
            Device.StartTimer(TickInterval, () =>
            {
                if (mySession != session || Status != VideoStatus.Playing)
                {
                    return false;
                }

                Tick();
                return Status == VideoStatus.Playing;
            });
        }

        // Publishes the position, pauses at the end of the video, and raises UpdateStatus.
        private void Tick()
        {
            TimeSpan position = CurrentPosition();
            if (Status == VideoStatus.Playing && position >= Duration)
            {
                positionAtStart = Duration;
                session++;
                SetValue(StatusPropertyKey, VideoStatus.Paused);
            }

            SetValue(PositionProperty, position);
            UpdateStatus?.Invoke(this, EventArgs.Empty);
        }
    }
}
