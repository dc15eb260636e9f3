using PelvaTec.Entity.Enums;

namespace PelvaTec.App.Models
{
    /// <summary>
    /// Pairs a SettingsTab with a Type; ViewModelType stays null until assigned.
    /// </summary>
    public class NavigateToRequest
    {
        public SettingsTab SelectedSettingsTab { get; set; }

        public System.Type ViewModelType { get; set; }
    }
}
