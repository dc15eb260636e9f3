using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of RateSessionViewModel.
    /// </summary>
    public partial class RateSessionView : UserControl
    {
        public RateSessionView()
        {
            InitializeComponent();
        }
    }
}
