using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of SupportViewModel.
    /// </summary>
    public partial class SupportView : UserControl
    {
        public SupportView()
        {
            InitializeComponent();
        }
    }
}
