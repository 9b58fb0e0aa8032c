using System.Windows;
using System.Windows.Controls;

namespace pellevel
{
    /// <summary>
    /// Interaction logic for FileT.xaml: one chosen file in the upload list of SubOffer and Quick.
    /// </summary>
    public partial class FileT : UserControl
    {
        /// <summary>
        /// Full path of the file, as kept in Misc.currentFiles.
        /// </summary>
        public string filename;
        public FileT()
        {
            InitializeComponent();
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            Misc.RemoveFromFiles(filename);
            (Parent as StackPanel).Children.Remove(this);
        }
    }
}
