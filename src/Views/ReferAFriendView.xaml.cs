using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of ReferAFriendViewModel.
    /// </summary>
    public partial class ReferAFriendView : UserControl
    {
        public ReferAFriendView()
        {
            InitializeComponent();
        }
    }
}
