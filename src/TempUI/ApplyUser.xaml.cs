/*
 * A confirmation window that submits user through its SetUser method when OK is pressed, and
 * closes on cancel. Whatever the outcome, OK ends with the window closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using pellevel.TempUI;

namespace pellevel.TempUI
{
    public partial class ApplyUser : Window
    {
        public User user = new User();
        public ApplyUser()
        {
            InitializeComponent();
        }
        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            btnNo.Visibility = System.Windows.Visibility.Hidden;
            btnOk.Visibility = System.Windows.Visibility.Hidden;
            // Both buttons are hidden and tblWait is shown before the await, so OK cannot be
            // pressed twice while SetUser runs.
            tblWait.Visibility = System.Windows.Visibility.Visible;
            try
            {
                await user.SetUser();
            }
            catch (Exception ex)
            {
                TempUI.Error error = new TempUI.Error { tblMessage = { Text = ex.Message } };
                error.ShowDialog();
            }

            // Any exception's message is shown first; then done decides between closing quietly
            // and a generic error.
            if (user.done)
            {
                this.Close();
            }
            else
            {
                TempUI.Error error = new TempUI.Error();
                error.tblMessage.Text = "خطا در ارسال اطلاعات!";
                error.ShowDialog();
            }
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnNo_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
