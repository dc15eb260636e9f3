namespace PelvaTec.Entity.Models
{
    /// <summary>
    /// One program in the split-tunnelling list. Saved in the user settings (SelectedApps) and
    /// handed to the VPN as AtomModel.SelectedAppsForSplit.
    /// </summary>
    public class ApplicationListModel
    {
        /// <summary>
        /// Name shown to the user (the program's DisplayName).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Full path of the program's executable.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Ticked in the picker; every saved entry is a ticked one.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
