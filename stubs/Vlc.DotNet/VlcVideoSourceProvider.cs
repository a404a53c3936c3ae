// Stand-in for Vlc.DotNet.Wpf's video source provider, which no registry here serves. It makes
// the stand-in player and gives no picture: VideoSource stays empty.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Threading;
using Vlc.DotNet.Core;

namespace Vlc.DotNet.Wpf
{
    public class VlcVideoSourceProvider : INotifyPropertyChanged, IDisposable
    {
        public VlcVideoSourceProvider(Dispatcher dispatcher)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public VlcMediaPlayer MediaPlayer { get; private set; }

        public ImageSource VideoSource { get; private set; }

        public void CreatePlayer(DirectoryInfo vlcLibDirectory, params string[] options)
        {
            MediaPlayer = new VlcMediaPlayer();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MediaPlayer)));
        }

        public void Dispose()
        {
            MediaPlayer?.ResetMedia();
            MediaPlayer = null;
        }
    }
}
