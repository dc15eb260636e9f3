using System.Windows;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of MessageBoxViewModel.
    /// </summary>
    public partial class MessageBoxView : Window
    {
        public MessageBoxView()
        {
            InitializeComponent();
        }
    }
}
