using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of SplashViewModel.
    /// </summary>
    public partial class SplashView : UserControl
    {
        public SplashView()
        {
            InitializeComponent();
        }
    }
}
