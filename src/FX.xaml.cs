using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace RJ_Academic_Situation
{
    /// <summary>
    /// The effect of an award, over the main window (or over the score window while Glory is
    /// open): the assessment's picture, its name and the points. It is kept in App.Dic["Fx"].
    /// Once it shows, it hands back to the main window, which refreshes its counters, floats the
    /// points, plays the sound and closes the effect.
    /// </summary>
    public partial class FX : Window
    {
        private MainWindow mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
        private GifImage gif;
        private string score;

        /// <summary>
        /// The praise effect, prepared when the score window opens: it loads the gif at url and
        /// waits hidden until lazyLoad gives the award.
        /// </summary>
        public FX(string url)
        {
            InitializeComponent();
            gif = new GifImage(url);
            grid1.Children.Insert(0, gif);
            mainWindow.gifImage = gif;
        }

        /// <summary>
        /// The needs-improvement card (type 2), without the gif; it shows at once.
        /// </summary>
        public FX(int type, string img, string question, string score)
        {
            InitializeComponent();
            this.score = score;
            Fill(badImg, badQuestion, badScore, img, question, score);
            bad.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the prepared effect for the award the teacher picked, and hands back.
        /// </summary>
        public void lazyLoad(string img, string question, string score)
        {
            Fill(goodImg, goodQuestion, goodScore, img, question, "+" + score);
            good.Visibility = Visibility.Visible;
            Visibility = Visibility.Visible;
            gif.StartAnimate();
            mainWindow.assessment_score = Convert.ToInt32(score);
            mainWindow.startAnimation();
            mainWindow.startVoice();
            mainWindow.startCloseFX();
        }

        /// <summary>
        /// The picture saved under the program's folder at the assessment's path, its name and
        /// the points.
        /// </summary>
        private void Fill(Image image, TextBlock questionText, TextBlock scoreText, string img, string question, string score)
        {
            BitmapImage picture = new BitmapImage();
            picture.BeginInit();
            picture.CacheOption = BitmapCacheOption.OnLoad;
            picture.UriSource = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, img.Substring(1)));
            picture.EndInit();
            image.Source = picture;
            questionText.Text = question;
            scoreText.Text = score;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (gif != null)
            {
                // The praise effect stays hidden until lazyLoad.
                Visibility = Visibility.Hidden;
                return;
            }
            mainWindow.assessment_score = Convert.ToInt32(score);
            mainWindow.startAnimation();
            mainWindow.startCloseFX();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            gif?.StopAnimate();
            // A closed effect no longer stands in App.Dic, so the next award starts a new one.
            App.Dic.Remove(new KeyValuePair<string, object>("Fx", this));
        }
    }
}
