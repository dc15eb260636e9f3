using System.Windows.Controls;
using System.Windows.Navigation;
using PelvaTec.App.ViewModels;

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

        /// <summary>
        /// A finished FAQ load hides the view model's loading panel.
        /// </summary>
        private void OnLoadCompleted(object sender, NavigationEventArgs e)
        {
            ((SupportViewModel)DataContext).IsSuccessful = true;
        }
    }
}
