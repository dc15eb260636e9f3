using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of PasswordManagerAddOnViewModel.
    /// </summary>
    public partial class PasswordManagerAddOnView : UserControl
    {
        public PasswordManagerAddOnView()
        {
            InitializeComponent();
        }
    }
}
