// Stand-in for MediaManager.Forms.VideoView (Plugin.MediaManager, not served here): shows the
// player of CrossMediaManager.Current. It draws nothing; it reports the player's State, Position
// and Duration, raising PropertyChanged whenever the player's state or position changes.
using System;
using MediaManager.Player;
using Xamarin.Forms;

namespace MediaManager.Forms
{
    public class VideoView : View
    {
        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoView), true);

        public static readonly BindableProperty ShowControlsProperty =
            BindableProperty.Create(nameof(ShowControls), typeof(bool), typeof(VideoView), true);

        public VideoView()
        {
            CrossMediaManager.Current.StateChanged += (s, e) => OnPropertyChanged(nameof(State));
            CrossMediaManager.Current.PositionChanged += (s, e) => OnPropertyChanged(nameof(Position));
        }

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        public bool ShowControls
        {
            get { return (bool)GetValue(ShowControlsProperty); }
            set { SetValue(ShowControlsProperty, value); }
        }

        public MediaPlayerState State
        {
            get { return CrossMediaManager.Current.State; }
        }

        public TimeSpan Position
        {
            get { return CrossMediaManager.Current.Position; }
        }

        public TimeSpan Duration
        {
            get { return CrossMediaManager.Current.Duration; }
        }
    }
}
