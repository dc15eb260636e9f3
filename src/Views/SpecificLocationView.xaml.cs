using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of SpecificLocationViewModel.
    /// </summary>
    public partial class SpecificLocationView : UserControl
    {
        public SpecificLocationView()
        {
            InitializeComponent();
        }
    }
}
