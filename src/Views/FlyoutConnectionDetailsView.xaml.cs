/*
 * A WPF user control whose code-behind only loads its XAML-defined content on construction.
 */
using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// The view of FlyoutConnectionDetailsViewModel.
    /// </summary>
    public partial class FlyoutConnectionDetailsView : UserControl
    {
        public FlyoutConnectionDetailsView()
        {
            // Builds the controls declared in the markup; without it the view would show nothing.
            InitializeComponent();
        }
    }
}
