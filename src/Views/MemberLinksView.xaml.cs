using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of MemberLinksViewModel.
    /// </summary>
    public partial class MemberLinksView : UserControl
    {
        public MemberLinksView()
        {
            InitializeComponent();
        }
    }
}
