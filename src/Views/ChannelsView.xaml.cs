using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of ChannelsViewModel.
    /// </summary>
    public partial class ChannelsView : UserControl
    {
        public ChannelsView()
        {
            InitializeComponent();
        }
    }
}
