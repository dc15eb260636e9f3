using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of FenlatecHelpViewModel.
    /// </summary>
    public partial class FenlatecHelpView : UserControl
    {
        public FenlatecHelpView()
        {
            InitializeComponent();
        }
    }
}
