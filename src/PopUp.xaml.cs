using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace pellevel
{
    /// <summary>
    /// Interaction logic for PopUp.xaml
    /// </summary>
    public partial class PopUp : Window
    {
        /// <summary>
        /// Auto-close timer. Its interval and handler are set in Window_Loaded.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        public PopUp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This hides Window.Show with new, so only calls made through a PopUp-typed reference
        /// start the timer and play the sound.
        /// </summary>
        public new void Show()
        {
            base.Show();
            timer.Start();
            // The sound file is looked up in the current working directory, which may differ from
            // the executable's folder.
            System.Media.SoundPlayer simpleSound = new System.Media.SoundPlayer(Environment.CurrentDirectory + "\\beep.wav");
            simpleSound.Play();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stop the timer.
            timer.Stop();
            // Close this window.
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This method is being called after the layout cycle has 
            // completed, so we're sure to get the correct window size.
            this.Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.ApplicationIdle,
                new Action(() =>
                {
                    // Get the size of the screen's working area
                    System.Drawing.Rectangle desktopWorkingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                    // Transform the coordinates of the working area to device-independent
                    // coordinates.
                    PresentationSource source = PresentationSource.FromVisual(this);
                    // Converting device pixels to WPF units keeps the bottom-right placement
                    // correct at any DPI.
                    Matrix m = source.CompositionTarget.TransformFromDevice;
                    Point desktopWorkingAreaPoint =
                        m.Transform(new Point(desktopWorkingArea.Right, desktopWorkingArea.Bottom));
                    // Calculate the window position.
                    this.Left = desktopWorkingAreaPoint.X - this.ActualWidth;
                    this.Top = desktopWorkingAreaPoint.Y - this.ActualHeight;
                }));
            // timer_Tick closes the window four seconds after Show.
            timer.Interval = TimeSpan.FromSeconds(4);
            timer.Tick += timer_Tick;
        }
    }
}
