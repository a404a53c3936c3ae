// Stand-in for Vlc.DotNet.Core's media player, which no registry here serves. VLC is a media
// renderer: this player plays nothing. It keeps the state, rate, position and volume that the
// video window sets and reads, and has the events that the window listens to.
using System;
using Vlc.DotNet.Core.Interops.Signatures;

namespace Vlc.DotNet.Core.Interops.Signatures
{
    public enum MediaStates
    {
        NothingSpecial,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
        Ended,
        Error
    }
}

namespace Vlc.DotNet.Core
{
    public class VlcMediaPlayerPositionChangedEventArgs : EventArgs
    {
        public float NewPosition { get; set; }
    }

    public class VlcMediaPlayerTimeChangedEventArgs : EventArgs
    {
        public long NewTime { get; set; }
    }

    public class VlcMediaPlayerLengthChangedEventArgs : EventArgs
    {
        public long NewLength { get; set; }
    }

    public class VlcMediaPlayerEndReachedEventArgs : EventArgs
    {
    }

    public class VlcAudio
    {
        public int Volume { get; set; } = 100;
    }

    public class VlcMediaPlayer
    {
        private Uri media;

        public event EventHandler<VlcMediaPlayerPositionChangedEventArgs> PositionChanged;
        public event EventHandler<VlcMediaPlayerTimeChangedEventArgs> TimeChanged;
        public event EventHandler<VlcMediaPlayerLengthChangedEventArgs> LengthChanged;
        /// <summary>
        /// TimeChanged, LengthChanged and EndReached are never raised in this stub, unlike the real
        /// player, which raises them while media plays.
        /// </summary>
        public event EventHandler<VlcMediaPlayerEndReachedEventArgs> EndReached;

        public MediaStates State { get; private set; } = MediaStates.NothingSpecial;
        public float Rate { get; set; } = 1;
        public VlcAudio Audio { get; } = new VlcAudio();

        private float position;
        public float Position
        {
            get { return position; }
            set
            {
                position = value;
                PositionChanged?.Invoke(this, new VlcMediaPlayerPositionChangedEventArgs { NewPosition = value });
            }
        }

        /// <summary>
        /// The options are ignored here, while the real player passes them on with the media.
        /// </summary>
        public void Play(Uri uri, params string[] options)
        {
            media = uri;
            position = 0;
            Play();
        }

        public void Play()
        {
            State = media == null ? MediaStates.NothingSpecial : MediaStates.Playing;
        }

        public void Pause()
        {
            if (State == MediaStates.Playing)
            {
                State = MediaStates.Paused;
            }
        }

        public void ResetMedia()
        {
            media = null;
            position = 0;
            State = MediaStates.NothingSpecial;
        }
    }
}
