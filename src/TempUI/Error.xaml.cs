using System.Windows;

namespace pellevel.TempUI
{
    /// <summary>
    /// Interaction logic for Error.xaml: the message dialog of every screen. Callers set tblMessage,
    /// and img to Success.png on success.
    /// </summary>
    public partial class Error : Window
    {
        public Error()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
