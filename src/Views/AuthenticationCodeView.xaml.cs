using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of AuthenticationCodeViewModel.
    /// </summary>
    public partial class AuthenticationCodeView : UserControl
    {
        public AuthenticationCodeView()
        {
            InitializeComponent();
        }
    }
}
