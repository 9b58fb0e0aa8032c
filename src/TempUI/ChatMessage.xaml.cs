using System.Windows.Controls;

namespace pellevel.TempUI
{
    /// <summary>
    /// Interaction logic for ChatMessage.xaml: one chat bubble of SubOffer and Quick.
    /// </summary>
    public partial class ChatMessage : UserControl
    {
        /// <summary>
        /// The server's id of this message, kept so a poll does not add it twice.
        /// </summary>
        public int id;
        public ChatMessage()
        {
            InitializeComponent();
        }
    }
}
