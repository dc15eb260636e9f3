using System.Windows.Controls;

namespace NotificationCenter.Controls.Views
{
    /// <summary>
    /// The view of DummyViewModel.
    /// </summary>
    public partial class DummyView : UserControl
    {
        public DummyView()
        {
            InitializeComponent();
        }
    }
}
