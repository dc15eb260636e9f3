// Stand-in for MahApps.Metro's HamburgerMenu (not served by NuGet here): a list of menu items that
// raises ItemClick with the clicked item, as the dashboard's Change(ItemClickEventArgs) expects.
// Uses WPF, so it runs on Windows only.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class HamburgerMenu : ListBox
    {
        /// <summary>Raised when an item is clicked, also when it is already the selected one.</summary>
        public event ItemClickEventHandler ItemClick;

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (e.OriginalSource is DependencyObject source && ContainerFromElement(source) is ListBoxItem container)
            {
                ItemClick?.Invoke(this, new ItemClickEventArgs(ItemContainerGenerator.ItemFromContainer(container)));
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.Enter && SelectedItem != null)
            {
                ItemClick?.Invoke(this, new ItemClickEventArgs(SelectedItem));
            }
        }
    }
}
