using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of SwitchAccountViewModel.
    /// </summary>
    public partial class SwitchAccountView : UserControl
    {
        public SwitchAccountView()
        {
            InitializeComponent();
        }
    }
}
