using System.Windows;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of ShellViewModel.
    /// </summary>
    public partial class ShellView : Window
    {
        public ShellView()
        {
            InitializeComponent();
        }
    }
}
